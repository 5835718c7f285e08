/*
 * Models one dated, categorised amount booked to an account, keeping the account balance
 * consistent with each amount change. A change in Amount, or a move to another account, is passed
 * to Reconcile. If a later Reconcile transaction of the same account exists in the data set's
 * list, that one absorbs the opposite change so the reconciled balance holds; otherwise the
 * account balance moves. Kind can only be changed internally through KindDirect.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace MoneyWentWhere.DataModel
{
    [DataContract]
    public class Transaction : INotifyPropertyChanged, IExtensibleDataObject
    {
        [DataMember(Name = "Date")]
        private DateTime _date;
        [DataMember(Name = "Amount")]
        private decimal _amount;
        [DataMember(Name = "Account")]
        private Account _account;
        [DataMember(Name = "Kind")]
        private TransactionKind _kind;
        [DataMember(Name = "Category")]
        private string _category;
        [DataMember(Name = "Comment")]
        private string _comment;

        /// <summary>
        /// Called before the transaction is added to Transactions, so IndexOf fails and the initial
        /// amount goes straight to the account balance; CreateTransaction(Normal, 50) raises the
        /// balance by 50.
        /// </summary>
        internal Transaction(Account account, TransactionKind kind, decimal amount = 0)
        {
            account.AssertNotNull("account");
            DataSet = account.DataSet;
            Date = DateTime.Now;
            // Set on the field because Kind has no public setter.
            _kind = kind;
            Account = account;
            Amount = amount;
        }

        public DateTime Date
        {
            get { return _date; }
            set
            {
                _date = value;
                OnPropertyChanged("Date");
            }
        }

        public decimal Amount
        {
            get { return _amount; }
            set
            {
                if (value == _amount) return;
                // Example: changing 10 to 25 with a later Reconcile of 5 makes that Reconcile -10
                // and leaves the balance alone; with none, the balance rises by 15.
                Reconcile(value - _amount);
                AmountDirect = value;
            }
        }

        internal decimal AmountDirect
        {
            get { return _amount; }
            set
            {
                _amount = value;
                OnPropertyChanged("Amount");
            }
        }

        private void Reconcile(decimal amount)
        {
            if (_account == null)
            {
                throw new InvalidOperationException();
            }
            var next = GetNextReconcile();
            if (next == null)
            {
                Account.BalanceDirect += amount;
            }
            else
            {
                next.AmountDirect -= amount;
            }
        }

        private Transaction GetNextReconcile()
        {
            var index = DataSet.Transactions.IndexOf(this);
            // If the transaction is not in the list yet, or has already been removed, no reconcile
            // is searched.
            if (index < 0)return null;
            for (int i = index+1; i < DataSet.Transactions.Count; i++)
            {
                var item = DataSet.Transactions[i];
                if (item.Account == Account && item.Kind == TransactionKind.Reconcile)
                {
                    return item;
                }
            }
            return null;
        }

        public Account Account
        {
            get { return _account; }
            set
            {
                if (value == _account)return;
                // Moving an amount of 20 from A to B takes 20 off A (or adds it to A's next
                // reconcile) and applies 20 to B.
                if(_account != null){
                    Reconcile(-_amount);
                }
                _account = value;
                Reconcile(_amount);
                OnPropertyChanged("Account");
            }
        }

        public TransactionKind Kind
        {
            get { return _kind; }
        }

        internal TransactionKind KindDirect
        {
            get { return _kind; }
            set
            {
                _kind = value;
                OnPropertyChanged("Kind");
            }
        }

        public string Category
        {
            get { return _category; }
            set
            {
                _category = value;
                OnPropertyChanged("Category");
            }
        }

        public string Comment
        {
            get { return _comment; }
            set
            {
                _comment = value;
                OnPropertyChanged("Comment");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        [Browsable(false)]
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Not a data member; LoadXml sets it again after reading.
        /// </summary>
        MoneyDataSet _dataset;

        [Browsable(false)]
        public MoneyDataSet DataSet { get { return _dataset; } internal set { _dataset = value; } }
    }
}
