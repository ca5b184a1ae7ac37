/*
 * Stock level states, stored as integer codes through EnumAsInt rather than names.
 */
using ServiceStack.DataAnnotations;

namespace Retail.POS.Models
{
    [EnumAsInt]
    public enum StockStatus
    {
        Enough = 1,
        Low = 2,
        Out = 3
    }
}
