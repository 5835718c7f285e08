/*
 * Holds all accounts and transactions and persists them as indented XML through
 * DataContractSerializer. A single shared instance is set up when the type is first used: it is
 * loaded from the default file, or created with one account and saved. List events tie the two
 * collections together: deleting a transaction zeroes its amount so balances stay consistent, and
 * deleting an account removes its transactions first. Both Create and LoadXml must call
 * SubscribeToListEvents, since handlers are not part of the saved data.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace MoneyWentWhere.DataModel
{
    [DataContract(Name = "MoneyDataSet")]
    public class MoneyDataSet : INotifyPropertyChanged, IExtensibleDataObject
    {
        /// <summary>
        /// Set once by the static constructor below.
        /// </summary>
        public static MoneyDataSet Current;

        string _filename;

        [DataMember(Name = "Accounts")]
        public BindingListEx<Account> Accounts;

        [DataMember(Name = "Transactions")]
        public BindingListEx<Transaction> Transactions;

        [DataMember(Name = "DefaultAccount")]
        public Account DefaultAccount;

        [DataMember(Name = "DefaultCurrency")]
        public Currency DefaultCurrency;

        /// <summary>
        /// SaveXml() writes here unless SaveXml(filename) has changed the remembered path.
        /// </summary>
        public static string DefaultFilename
        {
            get { 
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    "MoneyWentWhere.xml");
            }
        }

        // Create global instance or read from disk.
        static MoneyDataSet() {
            if (!File.Exists(DefaultFilename))
            {
                Current = Create();
                Current.SaveXml();
            }
            else
            {
                Current = LoadXml(DefaultFilename);
            }
        }

        MoneyDataSet()
        {
        }

        public static MoneyDataSet Create()
        {
            var ds = new MoneyDataSet();
            ds._filename = DefaultFilename;
            ds.Accounts = new BindingListEx<Account>();
            ds.Transactions = new BindingListEx<Transaction>();
            ds.SubscribeToListEvents();
            // Runs after the lists exist, because the account constructor adds its OpenAccount
            // transaction to Transactions.
            ds.DefaultAccount = ds.CreateAccount("New Account");
            return ds;
        }

        void SubscribeToListEvents()
        {
            Accounts.AddingNew += Accounts_AddingNew;
            Accounts.Deleting += Accounts_Deleting;
            Transactions.AddingNew += Transactions_AddingNew;
            Transactions.Deleting += Transactions_Deleting;
        }

        public Account CreateAccount(string name = null)
        {
            var account = new Account(this, name);
            Accounts.Add(account);
            return account;
        }

        /// <summary>
        /// Supplies new rows added through BindingList.AddNew, booked to the current default
        /// account.
        /// </summary>
        void Transactions_AddingNew(object sender, AddingNewEventArgs e)
        {
            e.NewObject = new Transaction(DefaultAccount, TransactionKind.Normal);
        }

        void Accounts_AddingNew(object sender, AddingNewEventArgs e)
        {
            e.NewObject = new Account(this, "New Account");
        }

        void Transactions_Deleting(object sender, ListEventArgs e)
        {
            var trans = Transactions[e.Index];
            if (trans.Kind == TransactionKind.OpenAccount) {
                throw new InvalidOperationException("Cannot delete transaction: " + trans.Kind);
            }
            // Zeroing through Amount sends the negated amount to the next Reconcile or to the
            // balance. It must happen here, while IndexOf still finds the transaction. Example:
            // deleting a -30 entry with no later reconcile raises the balance by 30.
            trans.Amount = 0;
            trans.DataSet = null;
        }

        void Accounts_Deleting(object sender, ListEventArgs e)
        {
            if (Accounts.Count == 1)
            {
                throw new InvalidOperationException("Cannot delete last account.");
            }
            var account = Accounts[e.Index];
            // make sure DefaultAccount is not getting removed.
            if (DefaultAccount == account) {
                // Picks the previous account, or the second one when the first is removed; Count
                // is at least 2 here.
                var newIndex = e.Index>0 ? e.Index-1 : 1;
                DefaultAccount = Accounts[newIndex];
            }
            for (int i = 0; i < Transactions.Count; i++)
            {
                var trans = Transactions[i];
                if (trans.Account == account) {
                    // Downgrading the kind lets Transactions_Deleting accept the removal instead
                    // of throwing.
                    if (trans.Kind == TransactionKind.OpenAccount)
                    {
                        // move the open transaction out of the way.
                        trans.KindDirect = TransactionKind.Normal;
                    }
                    // Each removal fires Transactions_Deleting, which zeroes the amount; i--
                    // revisits the slot the next item shifts into.
                    Transactions.RemoveAt(i--);
                }
            }
            account.DataSet = null;
        }

        public void SaveXml()
        {
            SaveXml(_filename);
        }

        public void SaveXml(string filename)
        {
            // Remembers the path so later SaveXml() calls write here.
            _filename = filename;
            var serializer = GetSerializer();
            var settings = new XmlWriterSettings();
            settings.Indent = true;
            using (var writer = XmlWriter.Create(_filename, settings))
            {
                serializer.WriteObject(writer, this);
            }
        }

        static DataContractSerializer GetSerializer()
        {
            return new DataContractSerializer(typeof(MoneyDataSet));
        }

        public static MoneyDataSet LoadXml(string filename)
        {
            MoneyDataSet ds;
            var serializer = GetSerializer();
            using (var reader = XmlReader.Create(filename))
            {
                ds = (MoneyDataSet)serializer.ReadObject(reader, false);
            }

            // The path is reset to the default even when another file was read, so a later
            // SaveXml() writes to the default file.
            ds._filename = DefaultFilename;
            // DataSet back-references are not data members, so they are restored after reading.
            foreach (var item in ds.Accounts)
            {
                item.DataSet = ds;
            }
            foreach (var item in ds.Transactions)
            {
                item.DataSet = ds;
            }
            if (ds.Accounts.Count == 0) {
                throw new InvalidDataException("No accounts in file: " + filename);
            }
            // The saved DefaultAccount is replaced by the first account.
            ds.DefaultAccount = ds.Accounts[0];

            ds.SubscribeToListEvents();
            return ds;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string name)
        {
            if(PropertyChanged != null){
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        [Browsable(false)]
        public ExtensionDataObject ExtensionData { get; set; }
    }
}
