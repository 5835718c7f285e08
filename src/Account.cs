/*
 * Models an account whose balance is kept in step with the transactions of its owning
 * MoneyDataSet. Setting Balance by hand records the difference as a transaction: it adjusts the
 * account's latest transaction if that is an OpenAccount or Reconcile entry, and otherwise adds a
 * new Reconcile one. Transaction calls BalanceDirect to move the balance without creating entries.
 * Construction needs a data set and immediately adds an OpenAccount transaction to it.
 */
namespace MoneyWentWhere.DataModel {
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.Serialization;

    [DataContract(IsReference = true)]
    [TypeConverter(typeof(AccountTypeConverter))]
    public class Account : INotifyPropertyChanged, IExtensibleDataObject
    {
        [DataMember(Name = "Name")]
        string _name;
        [DataMember(Name = "Balance")]
        decimal _balance;
        [DataMember(Name = "Currency")]
        Currency _currency;

        /// <summary>
        /// Only reached through MoneyDataSet. The OpenAccount transaction lands in the data set's
        /// Transactions before this account is added to Accounts.
        /// </summary>
        internal Account(MoneyDataSet dataSet, string name = null)
        {
            dataSet.AssertNotNull("dataSet");
            DataSet = dataSet;
            Currency = dataSet.DefaultCurrency;
            Name = name;
            CreateTransaction(TransactionKind.OpenAccount);
        }

        public Transaction CreateTransaction(TransactionKind kind = TransactionKind.Normal, decimal amount = 0)
        {
            var trans = new Transaction(this, kind, amount);
            DataSet.Transactions.Add(trans);
            return trans;
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public decimal Balance
        {
            get { return _balance; }
            set {
                if (value == _balance) {
                    return;
                }
                // Takes this account's latest transaction in list order; Enumerable.Reverse walks
                // the list backwards so the last match is found first.
                var lastTrans = DataSet.Transactions.Reverse().FirstOrDefault(x => x.Account == this);
                Transaction newTrans = null;
                if(lastTrans != null){
                    if (lastTrans.Kind == TransactionKind.Reconcile || lastTrans.Kind == TransactionKind.OpenAccount)
                    {
                        newTrans = lastTrans;
                    }
                }
                if (newTrans == null)
                {
                    newTrans = CreateTransaction(TransactionKind.Reconcile);
                }
                // AmountDirect skips Transaction.Amount's own balance update, which would
                // otherwise add the difference a second time. Example: with balance 100 and a
                // Normal transaction last, setting 150 creates a Reconcile of 50.
                newTrans.AmountDirect += value - _balance;
                BalanceDirect = value;
            }
        }
        /// <summary>
        /// Raises the Balance change without creating any transaction; Transaction.Reconcile uses
        /// it when an edit already accounts for the difference.
        /// </summary>
        internal decimal BalanceDirect
        {
            get { return _balance; }
            set
            {
                _balance = value;
                OnPropertyChanged("Balance");
            }
        }

        public Currency Currency
        {
            get { return _currency; }
            set
            {
                _currency = value;
                OnPropertyChanged("Currency");
            }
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

        MoneyDataSet _dataset;

        [Browsable(false)]
        public MoneyDataSet DataSet { get { return _dataset; } internal set { _dataset = value; } }
    }
}
