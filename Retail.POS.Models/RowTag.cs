/*
 * Row kinds, stored as integers through EnumAsInt rather than as names.
 */
using ServiceStack.DataAnnotations;

namespace Retail.POS.Models
{
    [EnumAsInt]
    public enum RowTag
    {
        Nomal = 0,
        Subtotal = 1,
        Tax = 2,
        Total = 3,
        OnlyLine = 9
    }
}
