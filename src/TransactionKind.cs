/*
 * Kinds of transactions; OpenAccount entries cannot be deleted directly.
 */
namespace MoneyWentWhere.DataModel
{
    public enum TransactionKind
    {
        Normal,
        OpenAccount,
        Reconcile
    }
}
