/*
 * Exception that carries a compiler error message for the caller to report.
 */
using System;

namespace MiniRisc_IDE
{
    class CompileException : Exception
    {
        public CompileException(String message) : base(message) { }
    }
}
