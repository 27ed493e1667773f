/*
 * Exception for failed communication with the target; the parameterless form carries a generic
 * message.
 */
using System;

namespace MiniRisc_IDE
{
    class CommunicationException : Exception
    {
        public CommunicationException() : base("Unknown communication error.") { }
        public CommunicationException(String message) : base(message) { }
    }
}
