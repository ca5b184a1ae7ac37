/*
 * Backs the screen for creating and editing an item. The constructor opens a blank item with a
 * money discount and fills the lookup lists from the database: categories, dictionary entries and
 * the enabled taxes. If that load fails, every list becomes empty. LoadItem and SearchByCode can
 * swap in a stored item and tick the taxes linked to it, while the image commands and UpdateImage
 * write resized copies of a chosen picture into a folder chosen from the item count. SaveCommand
 * checks the input, turns a percent discount into money, asks CodehasExist about the code, then
 * inserts or updates the item and rewrites its tax rows from the ticked Taxes. Each database step
 * opens its own connection from App.dbFactory.
 */
using Microsoft.Win32;
using SymeVik.Helper;
using SymeVik.Languages;
using SymeVik.Model;
using Prism.Commands;
using Prism.Mvvm;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace SymeVik.ViewModels
{
    public class ItemCreateViewModel : BindableBase
    {
        /// <summary>
        /// Subfolder under the app data path that holds item pictures, with one numbered bucket
        /// folder inside it per 200 items.
        /// </summary>
        private string _imageFolder = "Product";

        public Item Item { get; set; }

        public List<Category> Categories { get; set; }

        public List<Dictionary> Sizes { get; set; }

        public List<Dictionary> Colors { get; set; }

        public List<Dictionary> Brands { get; set; }

        public List<Contacts> Suppliers { get; set; }

        public List<Tax> Taxes { get; set; }

        public List<Store> Stores { get; set; }

        /// <summary>
        /// Tells SaveCommand whether Item.Discount holds a percent or a money amount; it returns to
        /// Money once a save has converted it.
        /// </summary>
        public DiscountType DiscountType { get; set; }

        public ItemCreateViewModel()
        {
            Item = new Item();
            // On any failure every list is reset to empty, even ones already loaded, so the view
            // never binds to null lists.
            try
            {
                using (IDbConnection db = App.dbFactory.Open())
                {
                    Categories = db.Select<Category>(c => c.StoreId == App.loginInfo.StoreId);
                    // One query reads all the store's dictionary entries, which are then split in
                    // memory by type; entries of any other type are dropped.
                    var dict = db.Select<Dictionary>(c => c.StoreId == App.loginInfo.StoreId);
                    Sizes = dict.Where(c => c.DictionaryType == DictionaryType.Size).ToList();
                    Colors = dict.Where(c => c.DictionaryType == DictionaryType.Color).ToList();
                    Brands = dict.Where(c => c.DictionaryType == DictionaryType.Brand).ToList();
                    Suppliers = db.Select<Contacts>(c => c.ContactsType == ContactsType.Supplier);
                    Stores = db.Select<Store>();
                    Taxes = db.Select<Tax>(t => t.Enable == true);
                }
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
                LogHelper.WriteLog(this.GetType(), ex.Message);
                Categories = new List<Category>();
                Sizes = new List<Dictionary>();
                Colors = new List<Dictionary>();
                Brands = new List<Dictionary>();
                Suppliers = new List<Contacts>();
                Stores = new List<Store>();
                Taxes = new List<Tax>();
            }
            DiscountType = DiscountType.Money;
        }

        private DelegateCommand<object> _ChooseImageCommand;
        public DelegateCommand<object> ChooseImageCommand
        {
            get
            {
                // The command is built on first read and cached in the field, so every binding
                // gets the same instance; the other commands follow the same pattern.
                return _ChooseImageCommand ?? (_ChooseImageCommand = new DelegateCommand<object>((x) =>
                {
                    var ofd = new OpenFileDialog() { Multiselect = false };
                    ofd.Filter = "All image files|*.bmp;*.jpg;*.jpeg;*.png;*.gif";

                    if (ofd.ShowDialog() == true)
                    {
                        var folder = "0";
                        using (IDbConnection db = App.dbFactory.Open())
                        {
                            // Pictures are bucketed by the item count divided by 200 with integer
                            // division, e.g. 450 items gives folder "2" and 199 gives "0"; the
                            // count is taken before the new item is saved.
                            folder = (db.Count<Item>() / 200).ToString();
                        }
                        string path = Path.Combine(App._appDataPath, _imageFolder, folder);

                        string result;
                        // Two copies come from the same file: one sized with 1024 and 768 and one
                        // with 300 and 300. An empty result leaves the earlier ImageUrl or Thumb
                        // as it was.
                        result = ImageHelper.ResizeImage(ofd.FileName, path, 1024, 768, folder: false);
                        if (!string.IsNullOrEmpty(result))
                        {
                            Item.ImageUrl = result;
                        }
                        result = ImageHelper.ResizeImage(ofd.FileName, path, 300, 300, folder: true);
                        if (!string.IsNullOrEmpty(result))
                        {
                            Item.Thumb = result;
                        }
                        // Notifies the view about the whole Item so it re-reads the picture
                        // fields.
                        RaisePropertyChanged("Item");
                    }
                }));
            }
        }

        private DelegateCommand<object> _RemoveImageCommand;
        public DelegateCommand<object> RemoveImageCommand
        {
            get
            {
                return _RemoveImageCommand ?? (_RemoveImageCommand = new DelegateCommand<object>((x) =>
                {
                    // With Thumb empty, the next save first takes the default thumb of a new Item
                    // and, if that is empty too, draws a picture from the item name.
                    Item.ImageUrl = null;
                    Item.Thumb = null;
                    RaisePropertyChanged("Item");
                }));
            }
        }

        /// <summary>
        /// Search an item by its item code when the enter key is pressed
        /// </summary>
        private DelegateCommand<object> _ItemCodeOnEnterCommand;
        public DelegateCommand<object> ItemCodeOnEnterCommand
        {
            get
            {
                return _ItemCodeOnEnterCommand ?? (_ItemCodeOnEnterCommand = new DelegateCommand<object>((x) =>
                {
                    // A null item or an empty code does nothing, so pressing enter in an empty box
                    // triggers no search.
                    if (Item == null || string.IsNullOrEmpty(Item.Code))
                        return;
                    SearchByCode(Item.Code);
                }));
            }
        }

        private DelegateCommand<object> _GenerateCodeCommand;
        public DelegateCommand<object> GenerateCodeCommand
        {
            get
            {
                return _GenerateCodeCommand ?? (_GenerateCodeCommand = new DelegateCommand<object>((x) =>
                {
                    // The generated code is not checked here; a clash with a stored code is only
                    // caught by CodehasExist at save.
                    Item.Code = OrderHelper.GenerateCode(3);
                    RaisePropertyChanged("Item");
                }));
            }
        }

        private DelegateCommand<object> _SaveCommand;
        public DelegateCommand<object> SaveCommand
        {
            get
            {
                return _SaveCommand ?? (_SaveCommand = new DelegateCommand<object>((x) =>
                {
                    try
                    {
                        // Checks throw so that the single catch below shows the localized message
                        // and logs it; nothing is written to the database before these pass.
                        if (string.IsNullOrEmpty(Item.Code))
                        {
                            throw new Exception(Language.TheCodeIsRequired);
                        }

                        if (string.IsNullOrEmpty(Item.Name))
                        {
                            throw new Exception(Language.TheNameIsRequired);
                        }

                        if (Item.CategoryId == 0)
                        {
                            throw new Exception(Language.PleaseSelectACategoryFirst);
                        }

                        // Converts the entered percentage into a money amount, e.g. price 50 and
                        // 10 percent stores 5. The type then turns to money, so saving again after
                        // a refused save does not convert the amount a second time.
                        if (DiscountType == DiscountType.Percent)
                        {
                            Item.Discount = Item.RetailPrice * Item.Discount / 100;
                            DiscountType = DiscountType.Money;
                            RaisePropertyChanged("DiscountType");
                            RaisePropertyChanged("Item");
                        }

                        // An empty thumb takes the default a new Item carries; if that is still
                        // empty, a picture is generated from the name further down.
                        if (string.IsNullOrEmpty(Item.Thumb))
                        {
                            Item.Thumb = new Item().Thumb;
                        }

                        // CodehasExist shows its own message, so the save simply stops here; it
                        // also returns true when the check itself fails.
                        if (CodehasExist())
                            return;

                        using (IDbConnection db = App.dbFactory.Open())
                        {
                            if (string.IsNullOrEmpty(Item.Thumb))
                            {
                                var folder = "0";
                                // Same 200-items-per-folder bucketing as the image commands use.
                                folder = (db.Count<Item>() / 200).ToString();
                                string path = Path.Combine(App._appDataPath, _imageFolder, folder);
                                // CreateItemPicture does not make the folder itself.
                                Directory.CreateDirectory(path);
                                Item.Thumb = ImageHelper.CreateItemPicture(path, Item.Name);
                            }
                            // ItemId 0 marks a new item; the identity returned by the insert is
                            // stored back so the tax rows and any later save refer to the new row.
                            // An existing item has its old tax rows deleted, so the ticked set
                            // replaces them.
                            if (Item.ItemId == 0)
                            {
                                Item.StoreId = App.loginInfo.StoreId;
                                Item.ItemId = Convert.ToInt32(db.Insert(Item, selectIdentity: true));
                            }
                            else
                            {
                                db.Update(Item);
                                db.Delete<ItemTax>(t => t.ItemId == Item.ItemId);
                            }

                            // Each tax row copies the name, type and rate the tax has at save
                            // time.
                            var taxes = Taxes.Where(t => t.Checked);
                            foreach (var tax in taxes)
                            {
                                db.Insert(new ItemTax()
                                {
                                    ItemId = Item.ItemId,
                                    Name = tax.Name,
                                    TaxType = tax.TaxType,
                                    TaxId = tax.TaxId,
                                    Rate = tax.Rate,
                                });
                            }
                        }

                        App.ToastMessage(Language.SuccessfullySubmitted, MessageType.Success);
                        // On success the menu page is loaded; this view model's item and lists are
                        // not reset.
                        App.LoadPage(null, "Menu");
                    }
                    catch (Exception ex)
                    {
                        // Both validation messages and database errors end up here, shown as a
                        // toast and logged.
                        App.ToastMessage(ex.Message, MessageType.Error);
                        LogHelper.WriteLog(GetType(), ex.Message);
                    }
                }));
            }
        }

        /// <summary>
        /// Does the same two resizes as ChooseImageCommand, but for a file name supplied by the
        /// caller and without a dialog.
        /// </summary>
        public void UpdateImage(string filename)
        {
            var folder = "0";
            using (IDbConnection db = App.dbFactory.Open())
            {
                folder = (db.Count<Item>() / 200).ToString();
            }
            string path = Path.Combine(App._appDataPath, _imageFolder, folder);

            string result;
            result = ImageHelper.ResizeImage(filename, path, 1024, 768, folder: false);
            if (!string.IsNullOrEmpty(result))
            {
                Item.ImageUrl = result;
            }
            result = ImageHelper.ResizeImage(filename, path, 300, 300, folder: true);
            if (!string.IsNullOrEmpty(result))
            {
                Item.Thumb = result;
            }
            RaisePropertyChanged("Item");
        }

        /// <summary>
        /// Loads the item with its references, so Item.Taxes is filled, and ticks the matching
        /// entries in Taxes. An unknown id gives a blank item. With duplicate, ItemId becomes 0 so
        /// the next save inserts a copy, but the code is kept, so CodehasExist refuses the save
        /// until the code is changed.
        /// </summary>
        internal void LoadItem(int id, bool duplicate = false)
        {

            try
            {
                using (IDbConnection db = App.dbFactory.Open())
                {
                    Item = db.LoadSingleById<Item>(id);
                    if (Item == null)
                    {
                        Item = new Item();
                    }
                    else
                    {
                        if (Item.Taxes != null && Item.Taxes.Any())
                        {
                            foreach (var tax in Item.Taxes)
                            {
                                var t = Taxes.FirstOrDefault(x => x.TaxId == tax.TaxId);
                                if (t != null)
                                { t.Checked = true; }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // If loading throws, the previous Item stays in place, and the duplicate reset
                // below still applies to it.
                App.ToastMessage(ex.Message, MessageType.Error);
            }
            if (duplicate)
            {
                Item.ItemId = 0;
            }
            RaisePropertyChanged("Taxes");
            RaisePropertyChanged("Item");
        }

        /// <summary>
        /// Switches the form to a stored item that has the typed code, so entering a known code
        /// edits that item instead of creating a second one. Nothing changes when there is no match
        /// or the match is the item already shown.
        /// </summary>
        private void SearchByCode(string code)
        {
            try
            {
                using (IDbConnection db = App.dbFactory.Open())
                {
                    // LoadSelect also loads references, which is what fills item.Taxes for the
                    // ticking below.
                    var item = db.LoadSelect<Item>(p => p.Code == code).FirstOrDefault();
                    if (item == null || item.ItemId == Item.ItemId)
                        return;
                    Item = item;
                    // Ticks left from the previous item are cleared; the new list also makes the
                    // view redraw the ticks.
                    Taxes = Taxes.Select(t => { t.Checked = false; return t; }).ToList();

                    if (Item.Taxes != null && Item.Taxes.Any())
                    {
                        foreach (var tax in Item.Taxes)
                        {
                            var t = Taxes.FirstOrDefault(x => x.TaxId == tax.TaxId);
                            if (t != null)
                            { t.Checked = true; }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
            }
            RaisePropertyChanged("Taxes");
            RaisePropertyChanged("Item");
        }

        /// <summary>
        /// Returns true, after showing a message, when another item already uses the code; it also
        /// returns true when the query fails, so a failed check blocks the save. A blank code
        /// returns false.
        /// </summary>
        public bool CodehasExist()
        {
            if (string.IsNullOrWhiteSpace(Item.Code)) return false;
            try
            {
                using (IDbConnection db = App.dbFactory.Open())
                {
                    var result = db.Single<Item>(i => i.Code == Item.Code);
                    // Comparing ids lets an item keep its own code on update: editing item 7
                    // passes when the stored match is item 7 itself.
                    if (result != null && result.ItemId != Item.ItemId)
                    {
                        throw new Exception(Language.TheCodeYouEnteredHasExist);
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
            }
            return true;
        }
    }
}
