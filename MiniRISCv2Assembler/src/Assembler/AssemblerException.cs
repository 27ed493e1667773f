using System;

namespace MiniRISCv2Assembler.Assembler
{
    #region AssemblerException class

    public class AssemblerException : Exception
    {
        private int lineNumber;
        private string errorMsg;
        private string completeMsg;

        public int LineNumber
        {
            get { return this.lineNumber; }
        }

        public string ErrorMsg
        {
            get { return this.errorMsg; }
        }

        public string CompleteMsg
        {
            get { return this.completeMsg; }
        }

        /// <summary>
        /// With no arguments the line number stays 0 and ErrorMsg and CompleteMsg stay null.
        /// </summary>
        public AssemblerException()
            : base()
        {
        }

        public AssemblerException(int line, string message)
            : base(message)
        {
            this.lineNumber = line;
            this.errorMsg = message;
            this.completeMsg = "Error at line " + line + ": " + message;
        }

        public AssemblerException(int line, string message, Exception innerException)
            : base(message, innerException)
        {
            this.lineNumber = line;
            this.errorMsg = message;
            this.completeMsg = "Error at line " + line + ": " + message;
        }
    }

    #endregion
}
