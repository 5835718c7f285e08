namespace MoneyWentWhere.DataModel
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// Shows an account as its Name and turns a name back into that account of
    /// MoneyDataSet.Current, so a grid can show and pick a transaction's account as text.
    /// </summary>
    public class AccountTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var name = value as string;
            if (name == null)
            {
                return base.ConvertFrom(context, culture, value);
            }
            var account = MoneyDataSet.Current.Accounts.FirstOrDefault(x => x.Name == name);
            if (account == null)
            {
                throw new ArgumentException("No account named: " + name, "value");
            }
            return account;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            var account = value as Account;
            if (account != null && destinationType == typeof(string))
            {
                return account.Name;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
