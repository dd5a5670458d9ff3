/*
 * Defines an Exception subclass with the usual empty, message, and message-plus-inner
 * constructors, each passing its arguments to the base.
 */
using System;

namespace AlriVex.Exceptions
{
    public class UpdaterException : Exception
    {
        public UpdaterException()
        {

        }

        public UpdaterException(string message) : base(message)
        {
        }

        public UpdaterException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
