/*
 * Guard helper that throws ArgumentNullException, naming the parameter, when called on a null
 * reference.
 */
namespace MoneyWentWhere.DataModel
{
    using System;

    public static class ExtensionMethods
    {
        public static void AssertNotNull(this object arg, string paramName)
        {
            if (arg == null)
            {
                throw new ArgumentNullException(paramName);
            }
        }
    }
}
