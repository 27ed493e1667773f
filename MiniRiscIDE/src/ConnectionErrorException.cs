/*
 * Exception for target connection failures; Controller.Download shows its message under a
 * connection-error title.
 */
using System;

namespace MiniRisc_IDE
{
    class ConnectionErrorException : Exception
    {
        public ConnectionErrorException(String p) : base(p) { }
    }
}
