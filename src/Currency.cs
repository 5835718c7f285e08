/*
 * Currencies an account can hold; the data set also keeps a default one.
 */
namespace MoneyWentWhere.DataModel
{
    public enum Currency
    {
        USD,
        THB,
        EUR
    }
}
