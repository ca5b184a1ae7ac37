/*
 * Searches the signed-in store's customer contacts for the typed text and returns up to 20 as
 * CustomerSuggestion rows. Blank input and any failure give an empty list, never null or an
 * exception.
 */
using SymeVik.Helper;
using SymeVik.Model;
using SymeVik.UserControls;
using ServiceStack.OrmLite;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SymeVik.Providers
{
    /// <summary>
    /// Offers the store's customers whose name, company, phone or e-mail contains the typed text.
    /// </summary>
    public class CustomerSuggestionProvider : ISuggestionProvider
    {
        readonly int _limit = 20;

        public IEnumerable GetSuggestions(string filter)
        {
            // Blank or whitespace-only text returns at once without opening a connection.
            if (string.IsNullOrWhiteSpace(filter))
            {
                return new List<CustomerSuggestion>();
            }

            try
            {
                using (IDbConnection db = App.dbFactory.Open())
                {
                    var q = db.From<Contacts>().Where(c => c.StoreId == App.loginInfo.StoreId && c.ContactsType == ContactsType.Customer);
                    // Contains becomes a LIKE '%text%' test, so matches can fall anywhere in each
                    // field; case handling depends on the database.
                    q.And(c => c.FirstName.Contains(filter) || c.LastName.Contains(filter) || c.Company.Contains(filter)
                        || c.Phone.Contains(filter) || c.EmailAddress.Contains(filter));
                    // Sorted before the limit, so the 20 kept are the first by first name.
                    q.OrderBy(c => c.FirstName).Take(_limit);

                    return db.Select(q).Select(c => new CustomerSuggestion
                    {
                        Id = c.ContactsId,
                        Name = c.FirstName,
                        EmailAddress = c.EmailAddress
                    }).ToList();
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(this.GetType(), ex.Message);
                return new List<CustomerSuggestion>();
            }
        }
    }
}
