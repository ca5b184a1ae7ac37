/*
 * Tax kinds, stored as integers through EnumAsInt rather than as names.
 */
using ServiceStack.DataAnnotations;

namespace Retail.POS.Models
{
    [EnumAsInt]
    public enum TaxType
    {
        Fixed = 1,
        Percentage = 2
    }
}
