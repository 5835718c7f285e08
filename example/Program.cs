using System;
using System.ComponentModel;
using System.IO;
using MoneyWentWhere.DataModel;

namespace MoneyWentWhere.Example
{
    /// <summary>
    /// Records a lunch on the default account of FILE and prints every account.
    /// Usage: dotnet run --project example -- FILE
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var file = args[0];
            var ds = File.Exists(file) ? MoneyDataSet.LoadXml(file) : MoneyDataSet.Create();

            var lunch = ds.DefaultAccount.CreateTransaction(TransactionKind.Normal, -12.50m);
            lunch.Category = "Lunch";

            var converter = TypeDescriptor.GetConverter(typeof(Account));
            foreach (var account in ds.Accounts)
            {
                Console.WriteLine("{0}: {1} {2}", converter.ConvertToString(account), account.Balance, account.Currency);
            }
            ds.SaveXml(file);
        }
    }
}
