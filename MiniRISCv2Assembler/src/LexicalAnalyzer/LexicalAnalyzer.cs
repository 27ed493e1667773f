using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace MiniRISCv2Assembler.LexicalAnalyzer
{
    #region LexicalAnalyzer class

    public class LexicalAnalyzer : IDisposable
    {
        #region Private data

        /// <summary>
        /// Letters, digits and underscore are Valid, space and tab are Terminator plus Filler, the
        /// punctuation handled in GetNextSymbol is Terminator plus Token, and everything else is
        /// Invalid.
        /// </summary>
        [Flags]
        private enum CharType : byte
        {
            Invalid = 0x00,
            Valid = 0x01,
            Filler = 0x02,
            Token = 0x04,
            Terminator = 0x08
        }

        private CharType[] charTypeArray = new CharType[256];

        private StreamReader sourceFile = null;
        /// <summary>
        /// Becomes null when ReadLine reaches the end of the stream; GetNextSymbol then reports
        /// EndOfFile.
        /// </summary>
        private string currentLine = null;
        /// <summary>
        /// Counts from 1 after the first ReadNextLine and is 0 before any line is read; errors
        /// report this value.
        /// </summary>
        private int lineNumber = 0;
        /// <summary>
        /// Index of the next unread character in currentLine, reset to 0 for each new line.
        /// </summary>
        private int currentPos = 0;

        /// <summary>
        /// Result of the last GetNextSymbol call, which also steers the next call: SemiColon and
        /// EndOfLine make it read a new line first.
        /// </summary>
        private SymbolType symbolType = SymbolType.Unknown;
        private long symbolValue = 0;
        private string symbolString = null;
        /// <summary>
        /// Written only when a String symbol is read, so it keeps an earlier string's raw text
        /// while other symbols are current.
        /// </summary>
        private string originalString = null;
        /// <summary>
        /// Meaningful only when symbolType is Keyword; TryGetValue writes it on every word lookup
        /// and leaves R0 on a miss.
        /// </summary>
        private Keyword keyword = Keyword.R0;

        /// <summary>
        /// Keys are the upper-case enum names, and lookups upper-case the word first, so keywords
        /// match in any letter case.
        /// </summary>
        private Dictionary<string, Keyword> keywords = new Dictionary<string, Keyword>();

        /// <summary>
        /// Scratch buffer shared by ReadNextWord and ReadNextString; each clears it before use.
        /// </summary>
        StringBuilder sb = new StringBuilder();


        #endregion

        #region Initialization

        /// <summary>
        /// Fills all 256 entries. Characters not listed, such as '+', '-', '.', backslash or bytes
        /// above 127, are Invalid and make ReadNextWord throw when they occur inside a word.
        /// </summary>
        private void InitializeCharacterTypeArray()
        {
            for (int ch = 0; ch < this.charTypeArray.Length; ch++)
            {
                if ((ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z'))
                    this.charTypeArray[ch] = CharType.Valid;
                else if (ch >= '0' && ch <= '9')
                    this.charTypeArray[ch] = CharType.Valid;
                else if (ch == '_')
                    this.charTypeArray[ch] = CharType.Valid;
                else if (ch == ' ' || ch == '\t')
                    this.charTypeArray[ch] = CharType.Terminator | CharType.Filler;
                else if (ch == '"' || ch == '\'' || ch == ':'
                    || ch == ';' || ch == ',' || ch == '#'
                    || ch == '(' || ch == ')')
                    this.charTypeArray[ch] = CharType.Terminator | CharType.Token;
                else
                    this.charTypeArray[ch] = CharType.Invalid;
            }
        }

        /// <summary>
        /// Walks the contiguous R0 to R15 range and joins the lower-case names with spaces, giving
        /// "r0 r1" up to "r15".
        /// </summary>
        public static string GetRegisterList()
        {
            StringBuilder list = new StringBuilder();
            bool first = true;
            for (int k = (int)Keyword.R0; k <= (int)Keyword.R15; k++)
            {
                Keyword keyword = (Keyword)k;
                if (!first)
                    list.Append(' ');
                list.Append(keyword.ToString().ToLower());
                first = false;
            }
            return list.ToString();
        }

        /// <summary>
        /// Same pattern over MOV to NOP, so an instruction declared outside that range would not
        /// appear here or be accepted by IsInstruction.
        /// </summary>
        public static string GetInstructionList()
        {
            StringBuilder list = new StringBuilder();
            bool first = true;
            for (int k = (int)Keyword.MOV; k <= (int)Keyword.NOP; k++)
            {
                Keyword keyword = (Keyword)k;
                if (!first)
                    list.Append(' ');
                list.Append(keyword.ToString().ToLower());
                first = false;
            }
            return list.ToString();
        }

        /// <summary>
        /// Covers DEF to DB; Last falls outside and is never listed.
        /// </summary>
        public static string GetDirectiveList()
        {
            StringBuilder list = new StringBuilder();
            bool first = true;
            for (int k = (int)Keyword.DEF; k <= (int)Keyword.DB; k++)
            {
                Keyword keyword = (Keyword)k;
                if (!first)
                    list.Append(' ');
                list.Append(keyword.ToString().ToLower());
                first = false;
            }
            return list.ToString();
        }

        /// <summary>
        /// True only while the current symbol is a keyword in R0 to R15; this and the next two
        /// checks rely on the Keyword declaration order.
        /// </summary>
        public bool IsRegister
        {
            get { return (symbolType == SymbolType.Keyword && keyword >= Keyword.R0 && keyword <= Keyword.R15); }
        }

        public bool IsInstruction
        {
            get { return (symbolType == SymbolType.Keyword && keyword >= Keyword.MOV && keyword <= Keyword.NOP); }
        }

        public bool IsDirective
        {
            get { return (symbolType == SymbolType.Keyword && keyword >= Keyword.DEF && keyword <= Keyword.DB); }
        }

        /// <summary>
        /// Every keyword is stored under its ToString name, which is upper case, matching the
        /// ToUpper lookup in GetNextSymbol.
        /// </summary>
        public LexicalAnalyzer()
        {
            // Initialize character table
            InitializeCharacterTypeArray();

            // Add keywords to table
            for (int k = (int)Keyword.R0; k < (int)Keyword.Last; k++)
            {
                Keyword keyword = (Keyword)k;
                keywords.Add(keyword.ToString(), keyword);
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Any earlier file is closed first, so one analyzer reads one file at a time. This
        /// StreamReader constructor detects a byte order mark on the first read, which
        /// ResetFilePointer has to strip itself after a seek.
        /// </summary>
        public void Open(string filename)
        {
            //  Close previously opened file
            if (this.sourceFile != null)
                this.sourceFile.Close();
            this.sourceFile = null;

            // Open assembly source file
            try
            {
                this.sourceFile = new StreamReader(filename, Encoding.Default);
            }
            catch
            {
                throw new Exception("Unable to open the assembly source file '" + filename + "'.");
            }

            // Initialize line number and state
            this.lineNumber = 0;
            this.symbolType = SymbolType.Unknown;

            // Read the first line from source file
            ReadNextLine();
        }

        /// <summary>
        /// Does nothing once the reader is already null, so repeated calls and Dispose after Close
        /// are harmless.
        /// </summary>
        public void Close()
        {
            if (this.sourceFile != null)
            {
                this.sourceFile.Close();
                this.sourceFile = null;
            }
        }

        void IDisposable.Dispose()
        {
            Close();
        }

        /// <summary>
        /// Always throws, carrying the line number of the line being scanned, so a call to it ends
        /// the current symbol.
        /// </summary>
        private void ErrorMsg(string msg)
        {
            throw new LexicalAnalyzerException(this.lineNumber, msg);
        }

        /// <summary>
        /// Only the low 8 bits of a character index the table, so every char maps to one of 256
        /// entries; for example U+0141 masks to 0x41 and is classified like 'A'.
        /// </summary>
        private bool IsValidCharacter(int ch)
        {
            return ((this.charTypeArray[ch & 0xff] & CharType.Valid) == CharType.Valid);
        }

        private bool IsFillerCharacter(int ch)
        {
            return ((this.charTypeArray[ch & 0xff] & CharType.Filler) == CharType.Filler);
        }

        private bool IsTokenCharacter(int ch)
        {
            return ((this.charTypeArray[ch & 0xff] & CharType.Token) == CharType.Token);
        }

        private bool IsTerminatorCharacter(int ch)
        {
            return ((this.charTypeArray[ch & 0xff] & CharType.Terminator) == CharType.Terminator);
        }

        /// <summary>
        /// Reads digits from right to left with a place value that doubles each step; "101" gives
        /// 1*1 + 0*2 + 1*4 = 5. Any digit other than 0 or 1 throws through ErrorMsg.
        /// </summary>
        private long ParseBinaryNumber(string bin, int offset, int length)
        {
            if (bin == null)
                throw new ArgumentNullException("bin");
            if (offset < 0 || offset >= bin.Length)
                throw new ArgumentException("Invalid offset value.", "offset");
            if (length < 0 || (offset + length) > bin.Length)
                throw new ArgumentException("Invalid length value.", "length");

            long value = 0;
            long k = 1;
            for (int p = offset + length - 1; p >= offset; p--)
            {
                if ((bin[p] != '0') && (bin[p] != '1'))
                    ErrorMsg("invalid binary number.");
                value += (bin[p] - '0') * k;
                k <<= 1;
            }
            return value;
        }

        /// <summary>
        /// Same right-to-left scheme with powers of ten; "255" gives 5 + 50 + 200 = 255.
        /// </summary>
        private long ParseDecimalNumber(string dec, int offset, int length)
        {
            if (dec == null)
                throw new ArgumentNullException("dec");
            if (offset < 0 || offset >= dec.Length)
                throw new ArgumentException("Invalid offset value.", "offset");
            if (length < 0 || (offset + length) > dec.Length)
                throw new ArgumentException("Invalid length value.", "length");
            long value = 0;
            long k = 1;
            for (int p = offset + length - 1; p >= offset; p--)
            {
                if (dec[p] < '0' || dec[p] > '9')
                    ErrorMsg("invalid decimal number.");
                value += (dec[p] - '0') * k;
                k *= 10;
            }
            return value;
        }

        /// <summary>
        /// The place value grows by a factor of 16 per digit, and both letter cases are accepted;
        /// "1F" gives 15*1 + 1*16 = 31.
        /// </summary>
        private long ParseHexadecimalNumber(string hex, int offset, int length)
        {
            if (hex == null)
                throw new ArgumentNullException("dec");
            if (offset < 0 || offset >= hex.Length)
                throw new ArgumentException("Invalid offset value.", "offset");
            if (length < 0 || (offset + length) > hex.Length)
                throw new ArgumentException("Invalid length value.", "length");
            long value = 0;
            long k = 1;
            for (int p = offset + length - 1; p >= offset; p--)
            {
                if (hex[p] >= '0' && hex[p] <= '9')
                    value += (hex[p] - '0') * k;
                else if (hex[p] >= 'a' && hex[p] <= 'f')
                    value += (hex[p] - 'a' + 10) * k;
                else if (hex[p] >= 'A' && hex[p] <= 'F')
                    value += (hex[p] - 'A' + 10) * k;
                else
                    ErrorMsg("invalid hexadecimal number.");
                k <<= 4;
            }
            return value;
        }

        /// <summary>
        /// The base comes from a lower-case prefix only, so "0X1F" falls to decimal and fails on
        /// 'X'. The length test uses the whole line, not the word. As a result, "0x" followed by a
        /// space gives hex with no digits and value 0, while "0x" at the very end of the line is
        /// read as decimal and rejected.
        /// </summary>
        private long ParseNumber(string number, int offset, int length)
        {
            if (number.Length > (offset + 2) && number[offset] == '0' && number[offset + 1] == 'b')
                return ParseBinaryNumber(number, offset + 2, length - 2);
            else if (number.Length > (offset + 2) && number[offset] == '0' && number[offset + 1] == 'x')
                return ParseHexadecimalNumber(number, offset + 2, length - 2);
            else
                return ParseDecimalNumber(number, offset, length);
        }

        #endregion

        #region Lexical analyzer methods

        public void ResetFilePointer()
        {
            if (this.sourceFile == null)
                throw new InvalidOperationException("No assembly source file is opened.");

            // Reset the file pointer, and drop what the reader had already buffered
            this.sourceFile.BaseStream.Seek(0, SeekOrigin.Begin);
            this.sourceFile.DiscardBufferedData();

            // Initialize line number and state
            this.lineNumber = 0;
            this.symbolType = SymbolType.Unknown;

            // Read first line from source file. After the seek the reader no longer skips a
            // byte order mark, so it is dropped here.
            ReadNextLine();
            if (this.currentLine != null && this.currentLine.Length > 0 && this.currentLine[0] == '\uFEFF')
                this.currentLine = this.currentLine.Substring(1);
        }

        /// <summary>
        /// Clears symbolType so the next GetNextSymbol does not advance again. At end of input
        /// currentLine becomes null while lineNumber and currentPos keep their last values, so
        /// later errors still name the last line.
        /// </summary>
        public void ReadNextLine()
        {
            if (this.sourceFile == null)
                throw new InvalidOperationException("No assembly source file is opened.");

            // Reset symbol variables
            this.currentLine = this.sourceFile.ReadLine();
            this.symbolType = SymbolType.Unknown;

            // Check end of file
            if (this.currentLine != null)
            {
                this.lineNumber++;
                this.currentPos = 0;
            }
        }

        /// <summary>
        /// Counts characters up to the next space, tab or punctuation without moving currentPos or
        /// checking them; GetNextSymbol uses it to size a number before parsing.
        /// </summary>
        private int CalculateNextWordLength()
        {
            int length = 0;
            int pos = this.currentPos;
            while (pos < this.currentLine.Length)
            {
                if (IsTerminatorCharacter(this.currentLine[pos]))
                    break;
                pos++;
                length++;
            }
            return length;
        }

        /// <summary>
        /// Collects characters from currentPos up to a terminator and advances past them; an
        /// Invalid character throws. The result is empty when currentPos already sits on a
        /// terminator.
        /// </summary>
        private string ReadNextWord()
        {
            this.sb.Clear();

            while (this.currentPos < this.currentLine.Length)
            {
                if (IsTerminatorCharacter(this.currentLine[this.currentPos]))
                    break;

                if (!IsValidCharacter(this.currentLine[this.currentPos]))
                {
                    ErrorMsg("Invalid character.");
                    break;
                }

                this.sb.Append(this.currentLine[this.currentPos]);
                this.currentPos++;
            }

            return this.sb.ToString();
        }

        /// <summary>
        /// Returns one character and resolves a backslash escape, consuming two source characters
        /// for an escape. The caller must ensure currentPos is inside the line.
        /// </summary>
        private char ReadNextCharacter()
        {
            char ch = this.currentLine[this.currentPos];
            this.currentPos++;

            if (ch == '\\')
            {
                // Read escape sequence
                if (this.currentPos >= this.currentLine.Length)
                    ErrorMsg("Invalid escape sequence.");
                ch = this.currentLine[this.currentPos];
                this.currentPos++;
                // Only these letters and the escaped quotes and backslash are accepted. An escaped
                // double quote comes back as an ordinary character, which lets ReadNextString
                // continue past it.
                switch (ch)
                {
                    case 'a':
                        ch = (char)0x07;
                        break;
                    case 'b':
                        ch = (char)0x08;
                        break;
                    case 'f':
                        ch = (char)0x0c;
                        break;
                    case 'n':
                        ch = '\n';
                        break;
                    case 'r':
                        ch = '\r';
                        break;
                    case 't':
                        ch = '\t';
                        break;
                    case 'v':
                        ch = (char)0x0b;
                        break;
                    case '"':
                    case '\'':
                    case '\\':
                        break;
                    default:
                        ErrorMsg("Invalid escape sequence '\\" + ch + "'.");
                        break;
                }
            }

            return ch;
        }

        /// <summary>
        /// Starts just after the opening quote and collects characters through ReadNextCharacter
        /// until an unescaped quote, leaving currentPos after that quote. A string cannot span
        /// lines: reaching the end of the line throws. For example, abc\"d" yields abc"d.
        /// </summary>
        private string ReadNextString()
        {
            bool closeQuote = false;

            this.sb.Clear();
            while (this.currentPos < this.currentLine.Length)
            {
                if (this.currentLine[this.currentPos] == '"')
                {
                    this.currentPos++;
                    closeQuote = true;
                    break;
                }
                this.sb.Append(ReadNextCharacter());
            }

            if (!closeQuote)
                ErrorMsg("Closing quotation mark is expected.");

            return this.sb.ToString();
        }

        /// <summary>
        /// Produces one symbol per call, and the order of tests matters: end of file, fillers, end
        /// of line, punctuation, then string, number, character constant and finally a word. When
        /// skipFillerChars is false, a single space or tab is consumed and the call returns Unknown
        /// with an empty string, so the caller can see whitespace.
        /// </summary>
        public void GetNextSymbol(bool skipFillerChars)
        {
            if (this.sourceFile == null)
                throw new InvalidOperationException("No assembly source file is opened.");

            // Move to next line if required
            if (this.symbolType == SymbolType.SemiColon || this.symbolType == SymbolType.EndOfLine)
                ReadNextLine();

            // Reset previous symbol
            this.symbolType = SymbolType.Unknown;
            // Reset to an empty string rather than null, so SymbolString can be read after
            // EndOfFile, EndOfLine or Unknown results.
            this.symbolString = "";
            this.symbolValue = 0;

            // Check end of file
            if (this.currentLine == null)
            {
                // Further calls keep returning EndOfFile, because symbolType is no longer
                // SemiColon or EndOfLine and no line is read.
                this.symbolType = SymbolType.EndOfFile;
                return;
            }

            // Skip over filler characters
            if (skipFillerChars)
            {
                while (this.currentPos < this.currentLine.Length)
                {
                    if (!IsFillerCharacter(this.currentLine[this.currentPos]))
                        break;
                    this.currentPos++;
                }
            }
            else
            {
                if (this.currentPos < this.currentLine.Length && IsFillerCharacter(this.currentLine[this.currentPos]))
                {
                    this.currentPos++;
                    return;
                }
            }

            // Check end of line
            if (this.currentPos >= currentLine.Length)
            {
                // Reporting EndOfLine makes the next call load a fresh line.
                this.symbolType = SymbolType.EndOfLine;
                return;
            }

            // Check special characters
            switch (this.currentLine[this.currentPos])
            {
                case ':':
                    this.symbolType = SymbolType.Colon;
                    this.symbolString = ":";
                    this.currentPos++;
                    return;
                // The comment takes the rest of the line as its text and currentPos stays put;
                // since SemiColon makes the next call read a new line, nothing after ';' is
                // tokenized.
                case ';':
                    this.symbolType = SymbolType.SemiColon;
                    this.symbolString = this.currentLine.Substring(this.currentPos);
                    return;
                case ',':
                    this.symbolType = SymbolType.Comma;
                    this.symbolString = ",";
                    this.currentPos++;
                    return;
                // If more of the line follows, scanning falls through so that a number or
                // character constant becomes a Constant. For example, "#0x10" gives Constant 16
                // with text "#0x10". If anything else follows, such as a space or a letter, the
                // call returns Hash and leaves that text for the next call.
                case '#':
                    this.symbolType = SymbolType.Hash;
                    this.symbolString = "#";
                    this.currentPos++;
                    if (this.currentPos >= this.currentLine.Length)
                        return;
                    break;
                case '(':
                    this.symbolType = SymbolType.LParenthesis;
                    this.symbolString = "(";
                    this.currentPos++;
                    return;
                case ')':
                    this.symbolType = SymbolType.RParenthesis;
                    this.symbolString = ")";
                    this.currentPos++;
                    return;
                // A quote that ends the line is returned as QuotationMark; otherwise scanning
                // falls through to read the string.
                case '\"':
                    this.symbolType = SymbolType.QuotationMark;
                    this.symbolString = "\"";
                    this.currentPos++;
                    if (this.currentPos >= this.currentLine.Length)
                        return;
                    break;
            }

            // Read string constant
            if (this.symbolType == SymbolType.QuotationMark)
            {
                int stringStartPos = this.currentPos;
                this.symbolType = SymbolType.String;
                this.symbolValue = 0;
                this.symbolString = ReadNextString();
                // Taken from the raw source between the quotes with escapes unresolved; the minus
                // one drops the closing quote, so "a\tb" gives a symbolString with a tab and an
                // originalString of a\tb.
                this.originalString = this.currentLine.Substring(stringStartPos, this.currentPos - stringStartPos - 1);
                return;
            }

            // Read number
            if (this.currentLine[this.currentPos] >= '0' && this.currentLine[this.currentPos] <= '9')
            {
                // A number starts with a digit and runs to the next terminator, so "12abc" goes to
                // ParseNumber whole and fails as a decimal.
                int length = CalculateNextWordLength();
                int offset = (this.symbolType == SymbolType.Hash ? 1 : 0);
                this.symbolType = (this.symbolType == SymbolType.Hash ? SymbolType.Constant : SymbolType.Number);
                this.symbolValue = ParseNumber(this.currentLine, this.currentPos, length);
                // Starting one character earlier pulls the '#' into the text of a Constant.
                this.symbolString = this.currentLine.Substring(this.currentPos - offset, length + offset);
                this.currentPos += length;
                return;
            }

            // Read character constant
            if (this.currentLine[this.currentPos] == '\'')
            {
                // Accepts exactly one character or escape between single quotes; 'A' gives 65 and
                // '\n' gives 10. Like a number, it becomes a Constant after '#', but its
                // symbolString is only the character, without the '#'.
                this.currentPos++;
                if (this.currentPos >= this.currentLine.Length)
                    ErrorMsg("Invalid character constant.");
                char ch = ReadNextCharacter();
                if (this.currentPos >= this.currentLine.Length || this.currentLine[this.currentPos] != '\'')
                    ErrorMsg("Invalid character constant.");
                this.currentPos++;
                this.symbolType = (this.symbolType == SymbolType.Hash ? SymbolType.Constant : SymbolType.Number);
                this.symbolValue = ch;
                this.symbolString = new string(ch, 1);
                return;
            }

            // Ignore any other character after #
            if (this.symbolType == SymbolType.Hash)
                return;

            // Read word
            this.symbolString = ReadNextWord();
            if (this.symbolString.Length == 0)
            {
                this.symbolType = SymbolType.Unknown;
                return;
            }

            // The lookup is case-insensitive, so mov, Mov and MOV all give Keyword.MOV. A keyword
            // followed directly by ':' throws, so a label cannot reuse a reserved name. An
            // identifier followed directly by ':' becomes a Label whose text excludes the consumed
            // colon, while a space before the colon yields a separate Colon symbol.
            if (this.keywords.TryGetValue(this.symbolString.ToUpper(), out this.keyword))
            {
                this.symbolType = SymbolType.Keyword;
                if (this.currentPos < this.currentLine.Length && this.currentLine[this.currentPos] == ':')
                {
                    this.currentPos++;
                    ErrorMsg("Invalid label name '" + this.symbolString + "'.");
                }
            }
            else
            {
                this.symbolType = SymbolType.Identifier;
                if (this.currentPos < this.currentLine.Length && this.currentLine[this.currentPos] == ':')
                {
                    this.currentPos++;
                    this.symbolType = SymbolType.Label;
                }
            }
        }

        /// <summary>
        /// The default form skips any spaces and tabs before the symbol.
        /// </summary>
        public void GetNextSymbol()
        {
            GetNextSymbol(true);
        }

        #endregion

        #region Public properties

        public bool IsOpened
        {
            get { return (this.sourceFile != null); }
        }

        public string CurrentLine
        {
            get { return this.currentLine; }
        }

        public int LineNumber
        {
            get { return this.lineNumber; }
        }

        public int CurrentPos
        {
            get { return this.currentPos; }
        }

        public SymbolType SymbolType
        {
            get { return this.symbolType; }
        }

        public long SymbolValue
        {
            get { return this.symbolValue; }
        }

        public string SymbolString
        {
            get { return this.symbolString; }
        }

        public string OriginalString
        {
            get { return this.originalString; }
        }

        public Keyword Keyword
        {
            get { return this.keyword; }
        }

        #endregion
    }

    #endregion
}
