/*
 * Record of one message tied to a source line, set once through the constructor. Unlike
 * AssemblerException, it does not build the complete text from the line number; the caller passes
 * it in as given.
 */
namespace MiniRISCv2Assembler.Assembler
{
    #region AssemblerMessage class

    public class AssemblerMessage
    {
        private int lineNumber;
        private string msg;
        private string completeMsg;

        public int LineNumber
        {
            get { return this.lineNumber; }
        }

        public string Msg
        {
            get { return this.msg; }
        }

        public string CompleteMsg
        {
            get { return this.completeMsg; }
        }

        public AssemblerMessage(int lineNumber, string msg, string completeMsg)
        {
            this.lineNumber = lineNumber;
            this.msg = msg;
            this.completeMsg = completeMsg;
        }
    }

    #endregion
}
