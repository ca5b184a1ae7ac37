/*
 * Loads the choice lists for an inventory print filter dialog from the database and puts an "All"
 * entry with id 0 at the front of each list. Categories and dictionary rows are limited to the
 * logged-in store; suppliers are not. The chosen filters sit in plain properties that never raise
 * change notifications, so the view only sees values as they are when it reads them.
 */
using Prism.Mvvm;
using SymeVik.Model;
using ServiceStack.OrmLite;
using System.Collections.Generic;
using System.Linq;

namespace SymeVik.ViewModels
{
    public class InventoryPrintSetupWindowViewModel : BindableBase
    {
        public List<Category> Categories { get; set; }
        public List<Contacts> Suppliers { get; set; }
        public List<Dictionary> Sizes { get; set; }
        public List<Dictionary> Colors { get; set; }
        public List<Dictionary> Brands { get; set; }

        /// <summary>
        /// Category and Supplier hold ids, where 0 matches the prepended All entry; Size, Color and
        /// Brand below hold whole Dictionary objects instead.
        /// </summary>
        public int Category { get; set; }
        public int Supplier { get; set; }
        public Dictionary Size { get; set; }
        public Dictionary Color { get; set; }
        public Dictionary Brand { get; set; }

        public string SortBy { get; set; }
        public bool RemoveOutStockItems { get; set; }
        public InventoryPrintSetupWindowViewModel()
        {
            try
            {
                using (var cn = App.dbFactory.Open())
                {
                    this.Categories = cn.Select<Category>(c => c.StoreId == App.loginInfo.StoreId);
                    this.Suppliers = cn.Select<Contacts>(c => c.ContactsType == ContactsType.Supplier);
                    // One query fetches every dictionary row for the store, and the next lines
                    // split it by DictionaryType in memory instead of making three queries.
                    var lstDictionaries = cn.Select<Dictionary>(c => c.StoreId == App.loginInfo.StoreId);
                    this.Sizes = lstDictionaries.Where(c => c.DictionaryType == DictionaryType.Size).ToList();
                    this.Colors = lstDictionaries.Where(c => c.DictionaryType == DictionaryType.Color).ToList();
                    this.Brands = lstDictionaries.Where(c => c.DictionaryType == DictionaryType.Brand).ToList();
                }
            }
            catch
            {
                // Any failure, even after some lists were filled, replaces every list with an
                // empty one, so the Insert calls below never run on null.
                this.Categories = new List<Category>();
                this.Suppliers = new List<Contacts>();
                this.Sizes = new List<Dictionary>();
                this.Colors = new List<Dictionary>();
                this.Brands = new List<Dictionary>();
            }
            //insert All item
            Categories.Insert(0, new Category { Name = Languages.Language.All, CategoryId = 0 });
            // The All text goes into FirstName, so a supplier list that displays FirstName shows
            // it like any other contact.
            Suppliers.Insert(0, new Contacts { FirstName = Languages.Language.All, ContactsId = 0 });
            Sizes.Insert(0, new Dictionary { Name = Languages.Language.All, DictionaryId = 0, DictionaryType = DictionaryType.Size});
            Colors.Insert(0, new Dictionary { Name = Languages.Language.All, DictionaryId = 0, DictionaryType = DictionaryType.Color });
            Brands.Insert(0, new Dictionary { Name = Languages.Language.All, DictionaryId = 0, DictionaryType = DictionaryType.Brand });

        }
    }
}
