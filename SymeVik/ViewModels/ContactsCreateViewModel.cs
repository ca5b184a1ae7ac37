/*
 * Creates or updates one contact record from a form bound to the Contacts property. LoadItem swaps
 * in a stored contact for editing, or a placeholder if none is found. SubmitCommand checks the
 * fields, makes the email lower case, rejects an email already used by another contact through
 * EmailHasExist, then inserts or updates through OrmLite and goes back to the menu. Each failure
 * is shown as a toast. Submit failures are also logged.
 */
using SymeVik.Helper;
using SymeVik.Languages;
using SymeVik.Model;
using Prism.Commands;
using Prism.Mvvm;
using ServiceStack.OrmLite;
using System;
using System.Linq;

namespace SymeVik.ViewModels
{
    public class ContactsCreateViewModel : BindableBase
    {
        private DelegateCommand<object> _SubmitCommand;

        public Contacts Contacts { get; set; }

        public ContactsCreateViewModel()
        {
            Contacts = new Contacts();
        }


        public DelegateCommand<object> SubmitCommand
        {
            get
            {
                return _SubmitCommand ?? (_SubmitCommand = new DelegateCommand<object>(x =>
                {
                    try
                    {
                        // Taken once, so a new record's CreateDate and UpdateDate hold the same
                        // moment.
                        var now = DateTime.Now;

                        if (string.IsNullOrEmpty(Contacts.FirstName))
                        {
                            throw new Exception(Language.TheNameIsRequired);
                        }

                        if (string.IsNullOrEmpty(Contacts.EmailAddress))
                        {
                            throw new Exception(Language.AnEmailAddressIsRequired);
                        }

                        Contacts.EmailAddress = Contacts.EmailAddress.Trim().ToLower();

                        if (!Common.IsValidEmail(Contacts.EmailAddress))
                        {
                            throw new Exception(Language.TheEmailAddressIsInvalid);
                        }

                        // EmailHasExist shows its own toast, so the command just stops here with
                        // no second message.
                        if (EmailHasExist())
                        {
                            return;
                        }

                        using (var db = App.dbFactory.Open())
                        {
                            // An id of zero marks a contact that was never saved. The insert
                            // passes true to get the new identity back as a long, which is then
                            // narrowed to int.
                            if (Contacts.ContactsId == 0)
                            {
                                Contacts.StoreId = App.loginInfo.StoreId;
                                Contacts.Password = App.loginInfo.Username;
                                Contacts.CreateDate = now;
                                Contacts.UpdateDate = now;

                                Contacts.ContactsId = Convert.ToInt32(db.Insert(Contacts, true));
                            }
                            else
                            {
                                Contacts.UpdateDate = now;
                                db.Update(Contacts);
                            }
                        }

                        App.ToastMessage(Language.SuccessfullySubmitted, MessageType.Success);
                        // Reached only when the save worked. Any exception above skips the
                        // navigation, so the form stays open.
                        App.LoadPage(null, "Menu");
                    }
                    catch (Exception ex)
                    {
                        App.ToastMessage(ex.Message, MessageType.Error);
                        LogHelper.WriteLog(this.GetType(), ex.Message);
                    }
                }));
            }
        }

        /// <summary>
        /// Returns false when the email is blank or no other contact holds it. A match with the
        /// same id is the record itself, so it is allowed. Returns true after showing a toast, both
        /// when another contact has the email and when the lookup throws.
        /// </summary>
        public bool EmailHasExist()
        {
            if (string.IsNullOrWhiteSpace(Contacts.EmailAddress))
            {
                return false;
            }

            try
            {
                using (var db = App.dbFactory.Open())
                {
                    var c = db.Single<Contacts>(i => i.EmailAddress == Contacts.EmailAddress);
                    if (c != null && c.ContactsId != Contacts.ContactsId)
                    {
                        throw new Exception(Language.SorryTheEmailAddressYouEnteredHasExist);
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

        internal void LoadItem(int id)
        {
            try
            {
                using (var db = App.dbFactory.Open())
                {
                    // If this throws, Contacts keeps its earlier instance. If no row has the id,
                    // it becomes null and is replaced below.
                    Contacts = db.SingleById<Contacts>(id);
                }
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
            }
            if (Contacts == null)
            {
                // An unknown id gives a new contact named "Guest" with ContactsId 0, so submitting
                // it inserts a new row.
                Contacts = new Contacts() { FirstName = "Guest"};
            }
            RaisePropertyChanged("Contacts");

        }
    }
}
