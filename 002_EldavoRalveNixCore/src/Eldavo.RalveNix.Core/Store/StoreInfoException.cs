/*
 * Exception for store information failures. The constructor that takes only an inner exception
 * passes an empty message.
 */
using System;

namespace Eldavo.RalveNix.Core.Store
{
    public class StoreInfoException : Exception
    {
        public StoreInfoException(string message)
            : base(message)
        {
        }

        public StoreInfoException(Exception innerException)
            : base("", innerException)
        {
        }

        public StoreInfoException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
