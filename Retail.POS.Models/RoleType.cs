/*
 * Staff roles, which EnumAsInt stores as their integer values rather than as names.
 */
using ServiceStack.DataAnnotations;

namespace Retail.POS.Models
{
    [EnumAsInt]
    public enum RoleType
    {
        Waiter = 1,
        Cashier = 4,
        Manager = 6,
        Admin = 8,
        Super = 10,
    }
}
