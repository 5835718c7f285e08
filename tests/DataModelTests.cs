/*
 * Exercises the MoneyDataSet data model through xUnit facts. Most facts build a fresh set with
 * MoneyDataSet.Create and work only through its public members: CreateAccount, CreateTransaction,
 * the Accounts and Transactions lists and the Balance setter. They then assert on the accounts,
 * entries and balances that result. Balance checks rest on an account's balance being the sum of
 * its transactions' amounts, and on setting a balance adding or adjusting an OpenAccount or
 * Reconcile entry. A few facts share state through MoneyDataSet.Current, DefaultFilename and the
 * account TypeConverter. The save fact copies the default file's bytes first and writes them back
 * in finally, so later facts read the original file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Xunit;

namespace MoneyWentWhere.DataModel.Tests
{
    /// <summary>
    /// One test a job of the data model, then the rules the jobs rest on. One class, so the tests
    /// that read or write MoneyDataSet.DefaultFilename run one after another.
    /// </summary>
    public class DataModelTests
    {
        [Fact]
        public void CreateStartsWithOneEmptyDefaultAccount()
        {
            var ds = MoneyDataSet.Create();

            var account = Assert.Single(ds.Accounts);
            Assert.Equal("New Account", account.Name);
            Assert.Same(account, ds.DefaultAccount);
            Assert.Equal(0m, account.Balance);
            Assert.Equal(Currency.USD, account.Currency);
            // This zero-amount OpenAccount entry is what a later balance assignment can rewrite,
            // as SetBalance_UsesATrailingOpenOrReconcileEntryAndIgnoresTheSameValue shows.
            var open = Assert.Single(ds.Transactions);
            Assert.Equal(TransactionKind.OpenAccount, open.Kind);
            Assert.Equal(0m, open.Amount);
            Assert.Same(account, open.Account);
        }

        [Fact]
        public void CurrentIsHeldByTheDefaultFile()
        {
            // Current is read before the file is loaded. Accounts are compared by name and balance
            // joined into one string, and transactions only by count.
            var current = MoneyDataSet.Current;

            var saved = MoneyDataSet.LoadXml(MoneyDataSet.DefaultFilename);
            Assert.Equal(current.Accounts.Select(x => x.Name + x.Balance), saved.Accounts.Select(x => x.Name + x.Balance));
            Assert.Equal(current.Transactions.Count, saved.Transactions.Count);
        }

        [Fact]
        public void NewAccountsGetTheirOpenEntryAndTheDefaultCurrency()
        {
            var ds = MoneyDataSet.Create();
            // Setting DefaultCurrency before any account is created lets both the named account
            // and the AddNew row pick up EUR instead of USD.
            ds.DefaultCurrency = Currency.EUR;

            var named = ds.CreateAccount("Bank");
            // AddNew stands for a row added in a grid. It must get the same default name, currency
            // and OpenAccount entry as CreateAccount.
            var row = ds.Accounts.AddNew();

            Assert.Equal(new[] { ds.DefaultAccount, named, row }, ds.Accounts);
            Assert.Equal("New Account", row.Name);
            foreach (var account in new[] { named, row })
            {
                Assert.Equal(Currency.EUR, account.Currency);
                Assert.Equal(TransactionKind.OpenAccount, ds.Transactions.Single(x => x.Account == account).Kind);
            }
        }

        [Fact]
        public void RecordedTransactionsAreListedAndCounted()
        {
            var ds = MoneyDataSet.Create();
            var account = ds.CreateAccount("Bank");

            var trans = account.CreateTransaction(TransactionKind.Normal, -12.50m);
            trans.Category = "Lunch";
            // A transaction added through the list with no arguments is expected to be Normal with
            // amount 0, on the default account rather than on the Bank account made above.
            var row = ds.Transactions.AddNew();

            Assert.Contains(trans, ds.Transactions);
            Assert.Equal(-12.50m, account.Balance);
            Assert.Equal(TransactionKind.Normal, row.Kind);
            Assert.Equal(0m, row.Amount);
            Assert.Same(ds.DefaultAccount, row.Account);
        }

        [Fact]
        public void EditedAmountAndAccountMoveTheBalances()
        {
            var ds = MoneyDataSet.Create();
            var cash = ds.DefaultAccount;
            var bank = ds.CreateAccount("Bank");
            var trans = cash.CreateTransaction(TransactionKind.Normal, 10m);

            // Changing Amount from 10 to 25 moves cash's balance by the difference. Moving the
            // transaction to bank then takes 25 off cash (25 to 0) and adds it to bank (0 to 25).
            trans.Amount = 25m;
            Assert.Equal(25m, cash.Balance);

            trans.Account = bank;
            Assert.Equal(0m, cash.Balance);
            Assert.Equal(25m, bank.Balance);
        }

        [Fact]
        public void SetBalanceRecordsTheDifferenceInANewReconcileEntry()
        {
            var ds = MoneyDataSet.Create();
            var account = ds.DefaultAccount;
            account.CreateTransaction(TransactionKind.Normal, -20m);

            // The balance before this is -20 and the last entry is Normal, so reaching 100 appends
            // a new Reconcile entry of 100 - (-20) = 120.
            account.Balance = 100m;

            var reconcile = ds.Transactions.Last();
            Assert.Equal(TransactionKind.Reconcile, reconcile.Kind);
            Assert.Same(account, reconcile.Account);
            Assert.Equal(120m, reconcile.Amount);
            Assert.Equal(100m, account.Balance);
        }

        [Fact]
        public void DeletingATransactionUndoesItAndOpenEntriesAreRefused()
        {
            var ds = MoneyDataSet.Create();
            var account = ds.DefaultAccount;
            var trans = account.CreateTransaction(TransactionKind.Normal, -20m);

            ds.Transactions.Remove(trans);

            Assert.DoesNotContain(trans, ds.Transactions);
            Assert.Equal(0m, account.Balance);
            // After the removal only the OpenAccount entry is left at index 0. Removing it throws
            // and leaves the list unchanged.
            Assert.Throws<InvalidOperationException>(() => ds.Transactions.RemoveAt(0));
            Assert.Equal(TransactionKind.OpenAccount, Assert.Single(ds.Transactions).Kind);
        }

        [Fact]
        public void DeletingAnAccountTakesItsEntriesAndMovesTheDefault()
        {
            var ds = MoneyDataSet.Create();
            var first = ds.DefaultAccount;
            var second = ds.CreateAccount("Bank");
            first.CreateTransaction(TransactionKind.Normal, 5m);

            // Removing first also drops its OpenAccount entry and its 5 entry, which leaves only
            // second's OpenAccount entry, and DefaultAccount moves to second.
            ds.Accounts.Remove(first);

            Assert.Equal(new[] { second }, ds.Accounts);
            Assert.Same(second, ds.DefaultAccount);
            Assert.All(ds.Transactions, x => Assert.Same(second, x.Account));
            Assert.Single(ds.Transactions);
        }

        [Fact]
        public void SaveAndLoadBringBackTheWholeSet()
        {
            var ds = MoneyDataSet.Create();
            var bank = ds.CreateAccount("Bank");
            bank.Currency = Currency.THB;
            var trans = bank.CreateTransaction(TransactionKind.Normal, -12.50m);
            trans.Category = "Lunch";
            trans.Comment = "noodles";
            bank.Balance = 100m;
            // GetTempFileName creates an empty file that SaveXml then overwrites.
            var file = Path.GetTempFileName();
            // The default file's bytes are kept so finally can restore them after loaded.SaveXml()
            // overwrites that file.
            var defaultFile = File.ReadAllBytes(MoneyDataSet.DefaultFilename);
            try
            {
                ds.SaveXml(file);
                var loaded = MoneyDataSet.LoadXml(file);

                Assert.Equal(ds.Accounts.Select(x => (x.Name, x.Balance, x.Currency)), loaded.Accounts.Select(x => (x.Name, x.Balance, x.Currency)));
                Assert.Equal(ds.Transactions.Select(x => (x.Kind, x.Amount, x.Category, x.Comment, x.Account.Name)),
                    loaded.Transactions.Select(x => (x.Kind, x.Amount, x.Category, x.Comment, x.Account.Name)));
                // Each loaded transaction must point at an object in the loaded Accounts list, and
                // the first loaded account becomes the default.
                Assert.All(loaded.Transactions, x => Assert.Contains(loaded.Accounts, a => ReferenceEquals(a, x.Account)));
                Assert.Same(loaded.Accounts[0], loaded.DefaultAccount);
                Assert.Throws<InvalidOperationException>(() => loaded.Transactions.RemoveAt(0));

                // With no argument SaveXml writes to DefaultFilename, and the reload below
                // confirms this by finding both account names there.
                loaded.SaveXml();
                var saved = MoneyDataSet.LoadXml(MoneyDataSet.DefaultFilename);
                Assert.Equal(new[] { "New Account", "Bank" }, saved.Accounts.Select(x => x.Name));
            }
            finally
            {
                File.WriteAllBytes(MoneyDataSet.DefaultFilename, defaultFile);
                File.Delete(file);
            }
        }

        [Fact]
        public void LoadRefusesAFileWithNoAccounts()
        {
            var file = Path.GetTempFileName();
            try
            {
                // The XML uses the data-contract namespace but has empty Accounts and Transactions
                // elements, so LoadXml must reject it with InvalidDataException.
                File.WriteAllText(file,
                    "<MoneyDataSet xmlns=\"http://schemas.datacontract.org/2004/07/MoneyWentWhere.DataModel\">" +
                    "<Accounts/><Transactions/></MoneyDataSet>");

                Assert.Throws<InvalidDataException>(() => MoneyDataSet.LoadXml(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void AccountConvertsToItsNameAndBack()
        {
            var converter = TypeDescriptor.GetConverter(typeof(Account));
            // The converter looks names up in MoneyDataSet.Current, so the test takes its account
            // from there. An unknown name and the empty string both match no account and throw
            // ArgumentException.
            var account = MoneyDataSet.Current.Accounts[0];

            Assert.Equal(account.Name, converter.ConvertToString(account));
            Assert.Same(account, converter.ConvertFromString(account.Name));
            Assert.Throws<ArgumentException>(() => converter.ConvertFromString("No such account"));
            Assert.Throws<ArgumentException>(() => converter.ConvertFromString(""));
        }

        [Fact]
        public void Lists_RefuseASecondInsertAndRaiseDeletingBeforeRemoval()
        {
            var ds = MoneyDataSet.Create();
            var trans = ds.DefaultAccount.CreateTransaction(TransactionKind.Normal, 5m);
            Transaction seen = null;
            // The handler reads the list at e.Index, so seen holds trans only if Deleting fires
            // while trans is still in the list.
            ds.Transactions.Deleting += (sender, e) => seen = ds.Transactions[e.Index];

            // trans is already in the list after CreateTransaction, so adding it a second time
            // throws.
            Assert.Throws<InvalidOperationException>(() => ds.Transactions.Add(trans));
            ds.Transactions.Remove(trans);

            Assert.Same(trans, seen);
        }

        [Fact]
        public void PropertyChanged_NamesTheChangedProperty()
        {
            var ds = MoneyDataSet.Create();
            var account = ds.DefaultAccount;
            var bank = ds.CreateAccount("Bank");
            var trans = account.CreateTransaction();
            var accountNames = new List<string>();
            var transNames = new List<string>();
            account.PropertyChanged += (sender, e) => accountNames.Add(e.PropertyName);
            trans.PropertyChanged += (sender, e) => transNames.Add(e.PropertyName);

            account.Name = "Cash";
            account.Currency = Currency.THB;
            trans.Amount = 7m;
            trans.Date = DateTime.Today;
            trans.Category = "Food";
            trans.Comment = "market";
            trans.Account = bank;

            // Setting trans.Amount from 0 to 7 and then moving trans to bank each change account's
            // balance (0 to 7, then 7 to 0), so two Balance events follow Name and Currency.
            // Events on bank are not watched.
            Assert.Equal(new[] { "Name", "Currency", "Balance", "Balance" }, accountNames);
            Assert.Equal(new[] { "Amount", "Date", "Category", "Comment", "Account" }, transNames);
        }

        [Fact]
        public void EditBeforeAReconcileEntryKeepsTheBalance()
        {
            var ds = MoneyDataSet.Create();
            var account = ds.DefaultAccount;
            var trans = account.CreateTransaction(TransactionKind.Normal, 10m);
            account.Balance = 100m;
            var reconcile = ds.Transactions.Last();

            // Raising the earlier entry from 10 to 30 shrinks the reconcile entry from 90 to 70,
            // so the balance stays at 30 + 70 = 100.
            trans.Amount = 30m;

            Assert.Equal(70m, reconcile.Amount);
            Assert.Equal(100m, account.Balance);
        }

        [Fact]
        public void SetBalance_UsesATrailingOpenOrReconcileEntryAndIgnoresTheSameValue()
        {
            var ds = MoneyDataSet.Create();
            var account = ds.DefaultAccount;
            var open = ds.Transactions.Single();

            // The OpenAccount entry is the last entry, so setting 50 rewrites its amount instead
            // of adding a new entry.
            account.Balance = 50m;
            Assert.Equal(50m, open.Amount);

            account.CreateTransaction(TransactionKind.Reconcile, 10m);
            // The trailing Reconcile entry of 10 makes the balance 60, and setting 40 changes that
            // entry to -10 (50 - 10 = 40). Setting 40 again adds nothing, which leaves exactly two
            // entries.
            account.Balance = 40m;
            Assert.Equal(-10m, ds.Transactions.Last().Amount);

            account.Balance = 40m;
            Assert.Equal(2, ds.Transactions.Count);
            Assert.Equal(40m, account.Balance);
        }

        [Fact]
        public void DeleteAccount_DefaultMovesToTheOneBeforeAndTheLastIsRefused()
        {
            var ds = MoneyDataSet.Create();
            var first = ds.DefaultAccount;
            var second = ds.CreateAccount("Bank");
            ds.DefaultAccount = second;

            // Removing the default at index 1 moves the default to the account before it at index
            // 0. Removing the one account that remains then throws.
            ds.Accounts.RemoveAt(1);

            Assert.Same(first, ds.DefaultAccount);
            Assert.Throws<InvalidOperationException>(() => ds.Accounts.Remove(first));
            Assert.Equal(new[] { first }, ds.Accounts);
        }
    }
}
