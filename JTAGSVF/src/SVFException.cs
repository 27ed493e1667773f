using System;

namespace JTAG.SVF
{
    /// <summary>
    /// Receives the execution progress of an SVF file.
    /// </summary>
    public delegate void SVFProgressEventDelegate(object sender, SVFProgressEventArgs e);

    /// <summary>
    /// The execution progress of an SVF file as a percentage.
    /// </summary>
    public class SVFProgressEventArgs : EventArgs
    {
        private int percent;

        public int Percent
        {
            get { return percent; }
        }

        public SVFProgressEventArgs(int percent)
        {
            this.percent = percent;
        }
    }

    /// <summary>
    /// An error while loading or executing an SVF file. LineNumber is the line of the file the
    /// error belongs to, or 0 when it belongs to no line.
    /// </summary>
    public class SVFException : Exception
    {
        private int lineNumber;

        public int LineNumber
        {
            get { return lineNumber; }
        }

        public SVFException(string message)
            : base(message)
        {
        }

        public SVFException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public SVFException(string message, int lineNumber)
            : base(message + " (line " + lineNumber + ")")
        {
            this.lineNumber = lineNumber;
        }

        public SVFException(string message, int lineNumber, Exception innerException)
            : base(message + " (line " + lineNumber + ")", innerException)
        {
            this.lineNumber = lineNumber;
        }
    }
}
