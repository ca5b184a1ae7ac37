/*
 * Searches the signed-in store's items by name or code and returns up to 20 as ItemSuggestion
 * rows, highest OrderTotal first. Blank input and any failure give an empty list, never null or an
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
    /// Offers the store's items whose name or code contains the typed text.
    /// </summary>
    public class ItemSuggestionProvider : ISuggestionProvider
    {
        readonly int _limit = 20;

        public IEnumerable GetSuggestions(string filter)
        {
            if (string.IsNullOrWhiteSpace(filter))
            {
                return new List<ItemSuggestion>();
            }

            try
            {
                using (IDbConnection db = App.dbFactory.Open())
                {
                    var q = db.From<Item>().Where(i => i.StoreId == App.loginInfo.StoreId);
                    // Contains becomes a LIKE '%text%' test, matching the text anywhere in name or
                    // code.
                    q.And(i => i.Name.Contains(filter) || i.Code.Contains(filter));
                    q.OrderByDescending(i => i.OrderTotal).Take(_limit);

                    return db.Select(q).Select(i => new ItemSuggestion
                    {
                        Id = i.ItemId,
                        Code = i.Code,
                        Name = i.Name
                    }).ToList();
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged; the stack trace is dropped and the caller just sees
                // no suggestions.
                LogHelper.WriteLog(this.GetType(), ex.Message);
                return new List<ItemSuggestion>();
            }
        }
    }
}
