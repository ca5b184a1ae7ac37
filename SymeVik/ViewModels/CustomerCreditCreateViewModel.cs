/*
 * Edits one customer credit record linked to a contact chosen through a CustomerSuggestion.
 * LoadItem fetches a stored credit and rebuilds the suggestion from its contact, so the picker
 * shows the current customer. SaveCommand reads the chosen contact again, copies its id and first
 * name onto the credit, and inserts or updates the credit. After a save, the credit list opens.
 */
using SymeVik.Helper;
using SymeVik.Languages;
using SymeVik.Model;
using SymeVik.Providers;
using SymeVik.Views;
using Prism.Commands;
using Prism.Mvvm;
using ServiceStack.OrmLite;
using System;

namespace SymeVik.ViewModels
{
    public class CustomerCreditCreateViewModel : BindableBase
    {
        private DelegateCommand<object> _SaveCommand;

        public CustomerCredit Credit { get; set; }

        public CustomerSuggestion CustomerSuggestion { get; set; }

        public CustomerCreditCreateViewModel()
        {
            Credit = new CustomerCredit();
        }


        public DelegateCommand<object> SaveCommand
        {
            get
            {
                return _SaveCommand ?? (_SaveCommand = new DelegateCommand<object>(x =>
                { 

                    // With no customer chosen, the command does nothing and shows no message.
                    if (CustomerSuggestion == null)
                    {
                        return;
                    }

                    try
                    {

                        using (var db = App.dbFactory.Open())
                        {
                            // The contact is read again by the suggestion's id, so a contact
                            // deleted after it was chosen is caught here with an error toast.
                            var c = db.SingleById<Contacts>(CustomerSuggestion.Id);
                            if (c == null)
                            {
                                throw new Exception(Language.PleaseSelectACustomerFirst);
                            }
                            Credit.ContactsId = c.ContactsId;
                            // The contact's first name is copied onto the credit at save time.
                            // Later renames of the contact don't reach credits already saved.
                            Credit.ContactsName = c.FirstName;

                            // An id of zero means a new credit. Only new credits get a CreateDate,
                            // and the insert returns the new identity, narrowed to int.
                            if (Credit.CustomerCreditId == 0)
                            {
                                Credit.CreateDate = DateTime.Now;
                                Credit.CustomerCreditId = Convert.ToInt32(db.Insert(Credit, true));
                            }
                            else
                            {
                                db.Update(Credit);
                            }
                        }

                        App.ToastMessage(Language.SuccessfullySubmitted, MessageType.Success); 

                        // Reached only when the save worked. Any failure above keeps this form
                        // open and is shown as a toast and logged.
                        App.LoadPage(new CustomerCreditList(), Language.Customer); 
                    }
                    catch (Exception ex)
                    {
                        App.ToastMessage(ex.Message, MessageType.Error);
                        LogHelper.WriteLog(this.GetType(), ex.Message);
                    }
                }));
            }
        }

        internal void LoadItem(int id)
        {
            try
            {
                using (var db = App.dbFactory.Open())
                {
                    Credit = db.SingleById<CustomerCredit>(id);
                    // An unknown id gives an empty credit, which is saved as a new record.
                    if (Credit == null)
                    {
                        Credit = new CustomerCredit(); 
                    }
                    else
                    {
                        var c = db.SingleById<Contacts>(Credit.ContactsId);
                        // If the linked contact is missing, CustomerSuggestion keeps its earlier
                        // value, which is null on a new view model.
                        if (c != null)
                        {
                            CustomerSuggestion = new CustomerSuggestion()
                            {
                                EmailAddress = c.EmailAddress,
                                Id = c.ContactsId,
                                Name = c.FirstName
                            };
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
            }

            // Both are auto-properties, so their change notices are raised here after a load, even
            // a failed one.
            RaisePropertyChanged("Credit");
            RaisePropertyChanged("CustomerSuggestion"); 
        }
    }
}
