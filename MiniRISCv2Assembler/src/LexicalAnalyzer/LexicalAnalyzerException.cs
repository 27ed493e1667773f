using System;

namespace MiniRISCv2Assembler.LexicalAnalyzer
{
    #region LexicalAnalyzerException class

    /// <summary>
    /// Lexer error carrying the line number; CompleteMsg prefixes it as "Error at line N: ".
    /// </summary>
    public class LexicalAnalyzerException : Exception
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
        /// Leaves line number 0 and both message fields null.
        /// </summary>
        public LexicalAnalyzerException()
            : base()
        {
        }

        public LexicalAnalyzerException(int line, string message)
            : base(message)
        {
            this.lineNumber = line;
            this.errorMsg = message;
            this.completeMsg = "Error at line " + line + ": " + message;
        }

        public LexicalAnalyzerException(int line, string message, Exception innerException)
            : base(message, innerException)
        {
            this.lineNumber = line;
            this.errorMsg = message;
            this.completeMsg = "Error at line " + line + ": " + message;
        }
    }

    #endregion
}
