using System;
using System.IO;
using Utils.DataBuffer;
using Utils.WordTree;

namespace JTAG.SVF
{
    /// <summary>
    /// The SVFFile class represents the contents of an SVF file.
    /// This class provides the functionality to be able to parse and
    /// execute the SVF commands on the IJTAG interface.
    /// 
    /// Function: Load(), Load(Stream)
    ///     Loads an SVF file. The conditions follow:
    ///     - Comments and unnecessary characters are removed.
    ///     - Lower cases are converted to capitals.
    ///     - New lines are kept.
    ///     - Outside a command parenthesis, a white space is added after a new line.
    /// 
    /// Function: Process()
    ///     Sends all the SVF commands to the IJTAG interface and executes
    ///     them progressively.
    /// 
    /// Event: ProgressChanged
    ///     This event is raised when the execution progress has been changed.
    ///     The execution progress is a percentage rather than time.
    /// </summary>
    public class SVFFile
    {
        private IJTAG jtag;                     // The JTAG hardware.
        private int previousPosition;           // Previous buffer position for the progress event.
        private int delta;                      // Update the progress for each delta of the data buffer.
        private DataBuffer buffer;              // The data buffer.
        private WordTree keywords;              // A tree structure containing all the keywords.

        // This flags the SVF file is loaded successfully or not.
        // Process() will fail if no SVF file is loaded.
        private bool isLoaded;

        // The data for the last HDR command.
        private int dataHeaderLength;
        private bool dataHeaderCompare;
        private byte[] dataHeaderTDI;
        private byte[] dataHeaderTDO;
        private byte[] dataHeaderMASK;
        private byte[] dataHeaderSMASK;

        // The data for the last HIR command.
        private int instructionHeaderLength;
        private bool instructionHeaderCompare;
        private byte[] instructionHeaderTDI;
        private byte[] instructionHeaderTDO;
        private byte[] instructionHeaderMASK;
        private byte[] instructionHeaderSMASK;

        // The data for the last TDR command.
        private int dataTrailerLength;
        private bool dataTrailerCompare;
        private byte[] dataTrailerTDI;
        private byte[] dataTrailerTDO;
        private byte[] dataTrailerMASK;
        private byte[] dataTrailerSMASK;

        // The data for the last TIR command.
        private int instructionTrailerLength;
        private bool instructionTrailerCompare;
        private byte[] instructionTrailerTDI;
        private byte[] instructionTrailerTDO;
        private byte[] instructionTrailerMASK;
        private byte[] instructionTrailerSMASK;

        // The data for the last SDR command.
        private int dataLength;
        private byte[] dataTDI;
        private byte[] dataTDO;
        private byte[] dataMASK;
        private byte[] dataSMASK;

        // The data for the last SIR command.
        private int instructionLength;
        private byte[] instructionTDI;
        private byte[] instructionTDO;
        private byte[] instructionMASK;
        private byte[] instructionSMASK;

        /// <summary>
        /// This event is raised when the execution progress has been changed.
        /// </summary>
        public event SVFProgressEventDelegate ProgressChanged;

        /// <summary>
        /// Each value from ENDDR onward equals that keyword's index in svfKeywords. The constructor
        /// inserts each word into the tree under its index, and the parser casts the tree's result
        /// straight to this enum. Adding, removing or reordering an entry in only one of the two
        /// lists breaks every command.
        /// </summary>
        private enum Keyword : int
        {
            /// <summary>
            /// This is the value the dispatch treats as "no keyword matched"; every switch sends it
            /// to its default branch.
            /// </summary>
            InvalidKeyword = -1,
            // JTAG commands:
            ENDDR, ENDIR, FREQUENCY, HDR, HIR, PIO, PIOMAP, RUNTEST, SDR, SIR, STATE, TDR, TIR, TRST,
            
            // JTAG keywords:
            RESET, IDLE, DRSELECT, DRCAPTURE, DRSHIFT, DREXIT1, DRPAUSE, DREXIT2,
            /// <summary>
            /// The sixteen TAP states run contiguously from RESET (14) to IRUPDATE (29).
            /// ProcessSTATE checks that range and subtracts 14 to get the state index it passes to
            /// the interface, so this block must stay together and in this order.
            /// </summary>
            DRUPDATE, IRSELECT, IRCAPTURE, IRSHIFT, IREXIT1, IRPAUSE, IREXIT2, IRUPDATE,
            
            // Miscellaneous keywords:
            HZ, TDI, TDO, MASK, SMASK, TCK, SCK, SEC, MAXIMUM, ENDSTATE, ON, OFF, Z, ABSENT
        }

        /// <summary>
        /// An array including all the keywords.
        /// It is mainly used for the filling the WordTree structure.
        /// This array MUST be synchronized with Keywords enumeration.
        /// </summary>
        private string[] svfKeywords = new string[] {
            // JTAG commands:
            "ENDDR", "ENDIR", "FREQUENCY", "HDR", "HIR", "PIO", "PIOMAP", "RUNTEST", "SDR", "SIR", "STATE", "TDR", "TIR", "TRST",
            
            // JTAG keywords:
            "RESET", "IDLE", "DRSELECT", "DRCAPTURE", "DRSHIFT", "DREXIT1", "DRPAUSE", "DREXIT2",
            "DRUPDATE", "IRSELECT", "IRCAPTURE", "IRSHIFT", "IREXIT1", "IRPAUSE", "IREXIT2", "IRUPDATE",
            
            // Miscellaneous keywords:
            "HZ", "TDI", "TDO", "MASK", "SMASK", "TCK", "SCK", "SEC", "MAXIMUM", "ENDSTATE", "ON", "OFF", "Z", "ABSENT"
        };

        /// <summary>
        /// Characters that end a word
        /// </summary>
        private int[] endChars = new int[] {
            ' '  , -1, ';', '(', '\n'
        };

        /// <summary>
        /// The word tree skips a leading space before a keyword. The loader puts at most one space
        /// between tokens outside parentheses, so one character is enough.
        /// </summary>
        private int[] charsBefore = new int[] {
            ' '
        };

        /// <summary>
        /// This enumeration is used for efficiency between processinging states.
        /// </summary>
        private enum LoadState : int
        {
            /// <summary>
            /// Normal state: valid characters are copied to the buffer and the parenthesis depth is
            /// tracked.
            /// </summary>
            Start,
            /// <summary>
            /// A run of spaces or tabs is being skipped. At most one space is emitted, and only
            /// when the next valid character arrives.
            /// </summary>
            UnnecessaryChar,
            /// <summary>
            /// One '/' has been seen. Only a second '/' is accepted, because a comment needs the
            /// pair.
            /// </summary>
            Comment1,
            /// <summary>
            /// Inside a comment: everything up to the next line break is dropped.
            /// </summary>
            Comment2,
            /// <summary>
            /// A '\r' was seen. The next character decides between "\r\n" and a lone "\r".
            /// </summary>
            Newline1,
            /// <summary>
            /// A '\n' was seen. The character just read belongs to the next line and is pushed
            /// back.
            /// </summary>
            Newline2
        }

        /// <summary>
        /// RunState variable represents the current state of the JTAG interface.
        /// The RUNTEST command specifies the state by this variable.
        /// This variable is used by the RUNTEST function.
        /// </summary>
        private TAPControllerState runState = TAPControllerState.Run_Test_Idle;

        /// <summary>
        /// EndState variable represents the current state of the JTAG interface.
        /// The RUNTEST command specifies the state by this variable.
        /// This variable is used by the RUNTEST function.
        /// </summary>
        private TAPControllerState endState = TAPControllerState.Run_Test_Idle;

        /// <summary>
        /// Default constructor that initializes the keywords and the word tree
        /// </summary>
        public SVFFile()
        {
            // The tree alphabet is A to Z plus '1' and '2'. Those two digits are the only ones
            // that occur in keywords (DREXIT1, IREXIT2 and so on), so 28 slots are needed.
            int i;
            char[] allowedChars = new char[28];

            // Allowed characters in the word tree.                 
            for (i = 0; i < 26; i++)
                allowedChars[i] = (char) ('A' + i);
            // i is 26 after the loop, so '1' goes to slot 26 and '2' to slot 27.
            allowedChars[i++] = '1';
            allowedChars[i] = '2';

            // Initialize the word tree.
            keywords = new WordTree(allowedChars);
            // Each keyword is stored under its array index, and that index is the Keyword enum
            // value the parser later casts to.
            for (i = 0; i < svfKeywords.Length; i++)
                keywords.Insert(svfKeywords[i], i);
        }

        /// <summary>
        /// This function raises the Progress event according to the current data
        /// buffer position instead of exact time measurement. Because the execution
        /// of the file is faster than the progress event. So, exact time calculation
        /// does not affect the accuracy significantly.
        /// </summary>
        /// <param name="pos">The current position of the data buffer, that is, the position of the execution</param>
        private void UpdateProgress(int pos)
        {
            // Progress is measured by buffer position, so one long hex vector counts in proportion
            // to its length. GetHexData reports positions while it reads for that reason.
            int percent;

            // If no file is loaded, do not raise the progress event.
            if (!isLoaded)
                return;

            // According to the delta value, raise the event.
            if (pos - previousPosition >= delta)
            {
                // The percent is floored. For example, position 4999 in a 10000-byte buffer
                // reports 49, not 50.
                percent = (int) Math.Floor(pos * 100.0 / buffer.Count);
                // The stored position advances only when an event fires, so the next event waits
                // until the buffer position has moved at least delta further.
                previousPosition = pos;
                RaiseProgressChangedEvent(percent);
            }
        }

        /// <summary>
        /// This function raises the ProgressChanged event.
        /// </summary>
        /// <param name="percent">The execution progress as a percentage</param>
        private void RaiseProgressChangedEvent(int percent)
        {
            // The handler is copied to a local first, so a subscriber that detaches between the
            // null test and the call cannot cause a null invocation.
            SVFProgressEventDelegate handler = ProgressChanged;
            if (handler != null)
                handler(this, new SVFProgressEventArgs(percent));
        }

        /// <summary>
        /// This function checks the character according to the SVF standard
        /// </summary>
        /// <param name="ch">The character that will be checked</param>
        /// <returns>
        ///  true  - The given character is valid
        ///  false - The given character is not valid
        /// </returns>
        private bool IsValidChar(char ch)
        {
            // Lowercase letters are not listed because Load has already turned them into capitals.
            // '!' and '/' are handled as comment starts before this check.
            if ((ch >= 'A' && ch <= 'Z') || (ch >= '0' && ch <= '9') ||
                ch == '(' || ch == ')' || ch == ';' || ch == '.' || ch == '+' || ch == '-')
                return true;
            else
                return false;
        }

        /// <summary>
        /// This function loads the SVF file and prepares the data for the execution.
        /// It adds new lines and white spaces by removing unnecessary characters and comments.
        /// All of the letters is converted into the capital letters if the are lower letters.
        /// </summary>
        /// <param name="fileName">The SVF file name</param>
        public void Load(String fileName)
        {
            // Load parses with a small state machine. It keeps line breaks, so that buffer line
            // numbers still match the source file for error messages. Runs of blanks collapse to
            // one space, and comments are dropped.
            LoadState loadState = LoadState.Start;
            FileStream fs = null;
            // clBr is the current parenthesis depth. While it is above zero no spaces are written,
            // so hex data inside "( )" stays contiguous apart from line breaks. It never goes
            // below zero, because an unmatched ')' is ignored.
            int clBr = 0;
            // lineNo counts line breaks as they are written. It is only used in the "Invalid
            // character" and "Invalid comment" errors.
            int lineNo = 1;
            int chr;
            char ch;

            // isLoaded is cleared first, so a failed load leaves the object refusing Process()
            // instead of running a half-filled buffer.
            isLoaded = false;
            try
            {
                fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (Exception e)
            {
                // An open failure is wrapped in SVFException, so callers only need to catch one
                // exception type for a load.
                throw new SVFException("Unable to open the SVF file.", e);
            }

            // The finally block closes the file and raises a 0% progress event on every exit,
            // including parse errors.
            try
            {
                // Create a new data buffer.
                int longsNo = (((int)fs.Length) + 3) / 4;
                int bytesNo = (((int)fs.Length) + 7) / 8;
                buffer = new DataBuffer(longsNo, bytesNo, DataBufferMode.Buffer);
                buffer.NewLineChar = '\n';

                // Read all the file, remove unnecessary characters, and add new lines and white spaces.
                while (true)
                {
                    // The file is read byte by byte, so every byte is one character, and anything
                    // outside printable ASCII fails the character check.
                    chr = fs.ReadByte();
                    if (chr == -1)
                        break;

                    // TAG: SVF Standard #3.3.1 Syntax
                    //      - The SVF language is not case sensitive. Lowercase letters are equivalent to capital letters.
                    if (chr >= 'a' && chr <= 'z')
                        chr = chr - 'a' + 'A';

                    // From here on, ch is already upper case, so the checks below never see
                    // lowercase letters.
                    ch = (char) chr;

                    //TAG: SVF Standard #3.3.9 Carriage Returns
                    //      - Carriage returns may be included without restriction in all portions of the SVF file except within embedded comments,
                    //        within embedded comments,
                    //        within parentheses for lists of data,
                    //        within the TDI, TDO, SMASK, or MASK argument of a command.
                    // NOTE: Because there is no way to detect within parentheses and within
                    //       internal arguments, these kind of new lines retained in the file.
                    switch (loadState)
                    {
                        case LoadState.Start:
                            switch (ch)
                            {
                                case '\r':
                                    loadState = LoadState.Newline1;
                                    break;
                                case '\n':
                                    loadState = LoadState.Newline2;
                                    break;
                                // NOTE: #12 #11
                                case '\t':
                                case ' ':
                                    loadState = LoadState.UnnecessaryChar;
                                    break;
                                case '/':
                                    loadState = LoadState.Comment1;
                                    break;
                                case '!':
                                    loadState = LoadState.Comment2;
                                    break;
                                default:
                                    // TAG: SVF Standard #3.1 Attributes (And #3.3.10 Valid Characters)
                                    //      - A to Z
                                    //      - Digits 0-9
                                    //      - Parentheses ( and )
                                    //      - Semicolon ;
                                    //      - Exclamation point !
                                    //      - Forward slash /
                                    //      - Periods .
                                    //      - Plus and minus signs + and - (for the exponents of real numbers)
                                    if (!IsValidChar(ch))
                                        throw new SVFException("Invalid character.", lineNo);

                                    // A character that directly follows another is copied without
                                    // a separator. Token boundaries come only from spaces, ';',
                                    // '(' and line breaks.
                                    buffer.PutByte((byte)ch);

                                    // Test the parentheses.
                                    if (ch == '(') clBr++;
                                    // Depth is tracked after the character is written. A '(' at
                                    // depth 0 therefore still gets a leading space from the blank
                                    // state, while characters after it do not.
                                    if (ch == ')' && clBr > 0) clBr--;

                                    break;
                            }
                            break;
                        case LoadState.UnnecessaryChar:
                            switch (ch)
                            {
                                // NOTE: #12 #11
                                case '\t':
                                case ' ':
                                    break;
                                case '\r':
                                    loadState = LoadState.Newline1;
                                    break;
                                case '\n':
                                    loadState = LoadState.Newline2;
                                    break;
                                case '/':
                                    loadState = LoadState.Comment1;
                                    break;
                                case '!':
                                    loadState = LoadState.Comment2;
                                    break;
                                default:
                                    // TAG: SVF Standard #3.1 Attributes (And #3.3.10 Valid Characters)
                                    //      - A to Z
                                    //      - Digits 0-9
                                    //      - Parentheses ( and )
                                    //      - Semicolon ;
                                    //      - Exclamation point !
                                    //      - Forward slash /
                                    //      - Periods .
                                    //      - Plus and minus signs + and - (for the exponents of real numbers)
                                    if (!IsValidChar(ch))
                                        throw new SVFException("Invalid character.", lineNo);

                                    // Inside parentheses the blank is dropped, so hex digits split
                                    // by spaces join into one run.
                                    if (clBr == 0)
                                        buffer.PutByte((byte)' ');
                                    buffer.PutByte((byte)ch);

                                    if (ch == '(') clBr++;
                                    if (ch == ')' && clBr > 0) clBr--;

                                    // Returning to Start means the next blank starts a new skip
                                    // run, so several blanks still give a single space.
                                    loadState = LoadState.Start;
                                    break;
                            }
                            break;
                        case LoadState.Comment1:
                            // TAG: SVF Standard #3.3.6 Comment
                            //      - A comment is started by the character ! or the character pair //.
                            if (ch == '/')
                                loadState = LoadState.Comment2;
                            else
                                throw new SVFException("Invalid comment.", lineNo);
                            // A lone '/' is an error here, not data.
                            break;
                        case LoadState.Comment2:
                            //      - Comment characters are ignored until either a carriage return or an end of file is encountered.
                            switch (ch)
                            {
                                case '\n':
                                    loadState = LoadState.Newline2;
                                    break;
                                case '\r':
                                    loadState = LoadState.Newline1;
                                    break;
                            }
                            // Characters inside a comment are not validated, so any byte may
                            // appear in comment text.
                            break;
                        case LoadState.Newline1:
                            // TAG: SVF Standard #3.1 Attributes - (\r\n)|(\r)|(\n)
                            if (ch != '\n')
                                fs.Seek(-1, SeekOrigin.Current);
                            // The comment or blank that came before is already gone, so exactly
                            // one '\n' is written per source line break.
                            buffer.PutByte((byte)'\n');
                            lineNo++;
                            // Outside parentheses a space follows each line break, so the word
                            // tree, which expects a space before a keyword, can find the first
                            // keyword on the next line.
                            if (clBr == 0)
                                buffer.PutByte((byte)' ');

                            loadState = LoadState.Start;
                            break;
                        case LoadState.Newline2:
                            // TAG: SVF Standard #3.1 Attributes - (\r\n)|(\r)|(\n)
                            fs.Seek(-1, SeekOrigin.Current);
                            buffer.PutByte((byte)'\n');
                            lineNo++;
                            if (clBr == 0)
                                buffer.PutByte((byte)' ');
                            
                            loadState = LoadState.Start;
                            break;
                    }
                }
                // isLoaded is only set once the whole file has gone through without an exception.
                isLoaded = true;
                // Progress fires about every 5% of the cleaned buffer. For a 10000-byte buffer
                // delta is 500. For buffers under 20 bytes delta is 0, and every update fires.
                delta = (int)(buffer.Count * 0.05);  // Fire Progress event after %5 progress.
            }
            finally
            {
                fs.Close();
                RaiseProgressChangedEvent(0);
            }
        }

        /// <summary>
        /// This overload follows the same rules as Load(string). It needs a stream that reports
        /// Length and supports Seek, because line breaks are handled by stepping back one byte. The
        /// stream is not closed here; it stays with the caller.
        /// </summary>
        public void Load(Stream stream)
        {
            LoadState loadState = LoadState.Start;
            int clBr = 0;
            int lineNo = 1;
            int chr;
            char ch;

            // The flag is cleared before parsing, so a stream that fails to parse leaves no usable
            // buffer behind.
            isLoaded = false;            
            try
            {
                // Create a new data buffer.
                int longsNo = (((int)stream.Length) + 3) / 4;
                int bytesNo = (((int)stream.Length) + 7) / 8;
                buffer = new DataBuffer(longsNo, bytesNo, DataBufferMode.Buffer);
                buffer.NewLineChar = '\n';

                // Read all the file, remove unnecessary characters, and add new lines and white spaces.
                while (true)
                {
                    // ReadByte returns -1 at the end of the stream. That is the only way out of
                    // the loop apart from an exception.
                    chr = stream.ReadByte();
                    if (chr == -1)
                        break;

                    // TAG: SVF Standard #3.3.1 Syntax
                    //      - The SVF language is not case sensitive. Lowercase letters are equivalent to capital letters.
                    if (chr >= 'a' && chr <= 'z')
                        chr = chr - 'a' + 'A';

                    // ch is now upper case, so the checks below only need to handle capitals.
                    ch = (char)chr;

                    //TAG: SVF Standard #3.3.9 Carriage Returns
                    //      - Carriage returns may be included without restriction in all portions of the SVF file except within embedded comments,
                    //        within embedded comments,
                    //        within parentheses for lists of data,
                    //        within the TDI, TDO, SMASK, or MASK argument of a command.
                    // NOTE: Because there is no way to detect within parentheses and within
                    //       internal arguments, these kind of new lines retained in the file.
                    switch (loadState)
                    {
                        case LoadState.Start:
                            switch (ch)
                            {
                                case '\r':
                                    loadState = LoadState.Newline1;
                                    break;
                                case '\n':
                                    loadState = LoadState.Newline2;
                                    break;
                                // NOTE: #12 #11
                                case '\t':
                                case ' ':
                                    loadState = LoadState.UnnecessaryChar;
                                    break;
                                case '/':
                                    loadState = LoadState.Comment1;
                                    break;
                                case '!':
                                    loadState = LoadState.Comment2;
                                    break;
                                default:
                                    // TAG: SVF Standard #3.1 Attributes (And #3.3.10 Valid Characters)
                                    //      - A to Z
                                    //      - Digits 0-9
                                    //      - Parentheses ( and )
                                    //      - Semicolon ;
                                    //      - Exclamation point !
                                    //      - Forward slash /
                                    //      - Periods .
                                    //      - Plus and minus signs + and - (for the exponents of real numbers)
                                    if (!IsValidChar(ch))
                                        throw new SVFException("Invalid character.", lineNo);

                                    // The character goes to the buffer unchanged. Separators come
                                    // only from the blank and line-break states.
                                    buffer.PutByte((byte)ch);

                                    // Test the parentheses.
                                    if (ch == '(') clBr++;
                                    // Depth never drops below zero, so a stray ')' does not turn
                                    // later blanks into dropped characters.
                                    if (ch == ')' && clBr > 0) clBr--;

                                    break;
                            }
                            break;
                        case LoadState.UnnecessaryChar:
                            switch (ch)
                            {
                                // NOTE: #12 #11
                                case '\t':
                                case ' ':
                                    break;
                                case '\r':
                                    loadState = LoadState.Newline1;
                                    break;
                                case '\n':
                                    loadState = LoadState.Newline2;
                                    break;
                                case '/':
                                    loadState = LoadState.Comment1;
                                    break;
                                case '!':
                                    loadState = LoadState.Comment2;
                                    break;
                                default:
                                    // TAG: SVF Standard #3.1 Attributes (And #3.3.10 Valid Characters)
                                    //      - A to Z
                                    //      - Digits 0-9
                                    //      - Parentheses ( and )
                                    //      - Semicolon ;
                                    //      - Exclamation point !
                                    //      - Forward slash /
                                    //      - Periods .
                                    //      - Plus and minus signs + and - (for the exponents of real numbers)
                                    if (!IsValidChar(ch))
                                        throw new SVFException("Invalid character.", lineNo);

                                    // Blanks inside parentheses are removed so the hex digits stay
                                    // together.
                                    if (clBr == 0)
                                        buffer.PutByte((byte)' ');
                                    buffer.PutByte((byte)ch);

                                    if (ch == '(') clBr++;
                                    if (ch == ')' && clBr > 0) clBr--;

                                    // Going back to Start makes the next blank run produce at most
                                    // one space.
                                    loadState = LoadState.Start;
                                    break;
                            }
                            break;
                        case LoadState.Comment1:
                            // TAG: SVF Standard #3.3.6 Comment
                            //      - A comment is started by the character ! or the character pair //.
                            if (ch == '/')
                                loadState = LoadState.Comment2;
                            else
                                throw new SVFException("Invalid comment.", lineNo);
                            // '/' followed by anything other than '/' is rejected as a malformed
                            // comment.
                            break;
                        case LoadState.Comment2:
                            //      - Comment characters are ignored until either a carriage return or an end of file is encountered.
                            switch (ch)
                            {
                                case '\n':
                                    loadState = LoadState.Newline2;
                                    break;
                                case '\r':
                                    loadState = LoadState.Newline1;
                                    break;
                            }
                            // Comment text is skipped without any character check.
                            break;
                        case LoadState.Newline1:
                            // TAG: SVF Standard #3.1 Attributes - (\r\n)|(\r)|(\n)
                            if (ch != '\n')
                                stream.Seek(-1, SeekOrigin.Current);
                            buffer.PutByte((byte)'\n');
                            lineNo++;
                            // The space after a line break outside parentheses keeps the next
                            // keyword separated for the word tree.
                            if (clBr == 0)
                                buffer.PutByte((byte)' ');

                            loadState = LoadState.Start;
                            break;
                        case LoadState.Newline2:
                            // TAG: SVF Standard #3.1 Attributes - (\r\n)|(\r)|(\n)
                            stream.Seek(-1, SeekOrigin.Current);
                            buffer.PutByte((byte)'\n');
                            lineNo++;
                            if (clBr == 0)
                                buffer.PutByte((byte)' ');

                            loadState = LoadState.Start;
                            break;
                    }
                }
                // The loaded flag is only set after the whole stream has been parsed.
                isLoaded = true;
                // delta is 5% of the cleaned buffer size, and it is 0 for very small buffers.
                delta = (int)(buffer.Count * 0.05);  // Fire Progress event after %5 progress.
            }
            finally
            {                
                // 0% is reported on every exit, including a failed parse.
                RaiseProgressChangedEvent(0);
            }
        }

        /// <summary>
        /// This function gets an integer from the current data buffer position.
        /// </summary>
        /// <returns>The read integer number</returns>
        /// <exception cref="SVFException">
        /// Invalid integer number
        /// </exception>
        private int GetIntegerNumber()
        {
            // The number is read twice. The first pass counts the digits and finds the place value
            // of the leading digit. The second pass adds the digits starting from the most
            // significant one.
            while (buffer.Peek() == ' ')
                buffer.GetByte();

            // The start position is remembered so the buffer can be rewound for the second pass,
            // and also on overflow.
            int pos = buffer.Tell;
            int numChars = 0;
            int mult = 1;
            int ch;

            try
            {
                while (true)
                {
                    // The first non-digit is consumed here, but the rewind below undoes that, so
                    // the caller still sees the terminator.
                    ch = buffer.GetByte();
                    if (ch < '0' || ch > '9')
                        break;
                    numChars++;
                    // mult ends as 10^(digits-1). For "123" it is 100, and the second pass gives
                    // 1*100 + 2*10 + 3 = 123. Eleven or more digits overflow mult and are reported
                    // as an invalid number.
                    if (numChars > 1)
                        mult = checked(mult * 10);
                }
            }
            catch (OverflowException e)
            {
                buffer.Seek(pos, SeekOrigin.Begin);
                throw new SVFException("Invalid integer number.", buffer.LineNumber, e);
            }
            // Both the success path and the overflow path rewind to the first digit, so a failed
            // read leaves the buffer where it was.
            buffer.Seek(pos, SeekOrigin.Begin);

            // At least one digit is required. This is what lets ProcessRUNTEST tell a number from
            // a state keyword.
            if (numChars == 0)
                throw new SVFException("Invalid integer number.", buffer.LineNumber);

            int t = 0;
            for (int i = 0; i < numChars; i++)
            {
                // The second pass reads exactly numChars bytes and stops before the terminator.
                t += (buffer.GetByte() - '0') * mult;
                mult /= 10;
            }

            return t;
        }

        /// <summary>
        /// This function gets a floating point value from the current data buffer position.
        /// </summary>
        /// <returns>The read floating point number</returns>
        /// <exception cref="SVFException">
        /// Invalid real number
        /// </exception>
        private double GetRealNumber()
        {
            // The value is built as integer part, then fraction, then exponent. For example,
            // "2.5E+3" gives 2, then 2.5, then 2.5 multiplied by 10 three times, which is 2500.
            double t = 0.0;
            double mult = 0.0;
            int exp = 0;
            int ch;
            
            // Read integer part.
            try { t = GetIntegerNumber(); }
            catch (SVFException e) { throw new SVFException("Invalid real number.", buffer.LineNumber, e); }
            
            // Read fractional part.
            if (buffer.Peek() == '.')
            {
                buffer.GetByte();
                // Each fraction digit is weighted by the next lower power of ten: 0.1, 0.01 and so
                // on.
                mult = 0.1;
                while (true)
                {
                    ch = buffer.Peek();
                    if (ch < '0' || ch > '9')
                        break;

                    buffer.GetByte();
                    // Zero digits add nothing; mult still moves down one place for them.
                    if (ch != '0')
                        t = t + ((ch - '0') * mult);
                    mult *= 0.1;
                }
            }

            // Read exponential part.
            ch = buffer.Peek();
            // After Load only 'E' can occur, because lowercase is turned into capitals there. The
            // lowercase test covers buffers filled some other way.
            if (ch == 'e' || ch == 'E')
            {
                buffer.GetByte();
                switch (buffer.Peek())
                {
                    // A sign is optional. With no sign the exponent is positive.
                    case '+':
                        buffer.GetByte();
                        mult = 10.0;
                        break;
                    case '-':
                        buffer.GetByte();
                        mult = 0.1;
                        break;
                    default:
                        mult = 10.0;
                        break;
                }

                // The exponent must have at least one digit, so "1E" or "1E+" throws.
                try { exp = GetIntegerNumber(); }
                catch (SVFException e) { throw new SVFException("Invalid real number.", buffer.LineNumber, e); }

                // The exponent is applied by repeated multiplication, so the time taken grows with
                // the size of the exponent.
                for (int i = 0; i < exp; i++)
                    t *= mult;
            }

            return t;
        }

        /// <summary>
        /// This function gets the hexadecimal attribute.
        /// </summary>
        /// <param name="data">The data read from the buffer</param>
        /// <param name="bitLength">The length of the binary data</param>
        /// <exception cref="SVFException">
        /// Missing '(' before hexadecimal data
        /// Invalid character in the hexadecimal data
        /// Size of the hexadecimal data is too small
        /// </exception>
        private void GetHexData(ref byte[] data, int bitLength)
        {
            // Length 0 is allowed. It means empty data, and the parentheses must still be present.
            if (bitLength < 0)
                throw new ArgumentException("Length must be non-negative.", "bitLength");

            while (buffer.Peek() == ' ')
                buffer.GetByte();
            
            // The data must start with '('. Only blanks may come before it.
            if (buffer.GetByte() != '(')
                throw new SVFException("Missing '(' before hexadecimal data.", buffer.LineNumber);

            // For 13 bits, byteLength is 2 and hexLength is 4.
            int byteLength = (bitLength + 7) / 8;
            int hexLength = (bitLength + 3) / 4;
            // pos is the first position after '('. It is used to work out progress while the
            // digits are decoded.
            int pos = buffer.Tell;
            int hexChars = 0;
            int ch;

            // Create the output buffer if not there.
            if (byteLength > 0)
            {
                // The array is only replaced when its size differs, so arrays from an earlier
                // command with the same length are written over in place.
                if (data == null)
                    data = new byte[byteLength];
                else if (data.Length != byteLength)
                    data = new byte[byteLength];
            }

            // The forward pass only counts digits and checks that the data ends in ')'. The buffer
            // steps over line breaks, so digits continued on the next line are counted too.
            while (true)
            {
                ch = buffer.GetByte();
                if ((ch >= '0' && ch <= '9') || (ch >= 'a' && ch <= 'f') || (ch >= 'A' && ch <= 'F'))
                    hexChars++;
                else
                    break;
            }

            if (ch != ')')
                throw new SVFException("Invalid character in the hexadecimal data.", buffer.LineNumber);
            // Fewer digits than the length needs is an error. Extra leading digits are allowed and
            // are not read.
            if (hexLength > hexChars)
                throw new SVFException("Size of the hexadecimal data is too small.", buffer.LineNumber);

            // Tell is now just past ')', so Tell - 2 is the last hex digit. Digits are decoded
            // from right to left, because in SVF the rightmost digit holds bit 0.
            int ignored = buffer.Tell - 2;
            int read = ignored;

            int state = 0;
            int hex = 0;
            int b = 0;
            int i = 0;
            
            // Load the byte array with hex data.
            // See the Bit Order in hex attributes #3.3.7 of SVF standard.
            if (byteLength > 0)
            {
                for (int hexIndx = 0; hexIndx < hexLength; hexIndx++)
                {
                    // Buffer line-break characters are stepped over, so a vector that continues
                    // onto the next line is still read as one run of digits.
                    hex = buffer[ignored];
                    while (hex == buffer.NewLineChar)
                    {
                        ignored--;
                        hex = buffer[ignored];
                    }
                    ignored--;

                    // Lowercase a to f is handled in the last branch, so this works even if the
                    // buffer was not uppercased.
                    if (hex >= '0' && hex <= '9')
                        hex = (hex - '0');
                    else if (hex >= 'A' && hex <= 'F')
                        hex = hex - 'A' + 10;
                    else
                        hex = hex - 'a' + 10;

                    // Two digits make one byte, low nibble first, and bytes fill from data[0]
                    // upward. For 12 bits "ABC": C and B give data[0] = 0xBC, and A is left in b.
                    switch (state)
                    {
                        case 0:
                            b = hex & 0xF;
                            state = 1;
                            break;
                        case 1:
                            b = b + ((hex << 4) & 0xF0);
                            data[i] = (byte)b;
                            i++;
                            state = 0;
                            break;
                    }

                    // Raise the progress event.
                    UpdateProgress(pos - ignored + read);
                }
                // With an odd number of digits, the last digit becomes its own byte with only the
                // low nibble set. In the 12-bit example, data[1] = 0x0A.
                if (state == 1)
                    data[i] = (byte) b;
            }
        }

        /// <summary>
        /// This function fills the specified array with all cares
        /// </summary>
        private void FillMaskWithAllCares(ref byte[] data, int bitLength)
        {
            // Unlike GetHexData, zero is rejected here, because callers only fill masks for a
            // non-zero length.
            if (bitLength <= 0)
                throw new ArgumentException("Length must be greater than zero.", "bitLength");

            int byteLength = (bitLength + 7) / 8;

            if (data == null)
            {
                data = new byte[byteLength];
            }
            else if (data.Length != byteLength)
            {
                data = new byte[byteLength];
            }

            // Full bytes are set to 0xFF. The remaining bits go into the low end of the last byte,
            // which matches the bit order GetHexData uses.
            for (int i = 0; i < bitLength / 8; i++)
                data[i] = 0xFF;
            if (bitLength % 8 != 0)
            {
                // For 12 bits: data[0] = 0xFF, and the loop below builds 0x0F in data[1].
                int b = 0;
                for (int j = 0; j < bitLength % 8; j++)
                {
                    b <<= 1;
                    b |= 1;
                }
                data[byteLength - 1] = (byte)b;
            }
        }
        
        /// <summary>
        /// Checks the SVF command for ';'
        /// </summary>
        /// <exception cref="SVFException">Misssing ;</exception>
        private void CheckSemicolon()
        {            
            // The terminator may follow one blank, and must be ';'.
            while (buffer.Peek() == ' ')
                buffer.GetByte();
            
            if (buffer.GetByte() != ';')
                throw new SVFException("Missing ';' after the SVF command.", buffer.LineNumber);
        }

        /// <summary>
        /// This function executes the SVF commands in the SVF file progressively.
        /// </summary>
        /// <param name="jtag">The descriptor of the JTAG interface.</param>
        /// <exception cref="SVFException">
        /// SVF file is not loaded. Call Load().
        /// Invalid SVF command
        /// </exception>
        /// <exception cref="ArgumentNullException">
        ///     jtag  -- jtag is null.
        /// </exception>
        public void Process(IJTAG jtag)
        {
            // Make sure that the SVF file is loaded before the call.
            if (!isLoaded)
                throw new SVFException("The SVF file is not loaded.");

            // The loaded check comes before the null check, so an unloaded file is reported even
            // when jtag is null.
            if (jtag == null)
                throw new ArgumentNullException("jtag");

            // Initialize the class and the JTAG interface.
            this.jtag = jtag;

            // Each run starts from the default clock and a reset TAP controller. Settings left by
            // an earlier run or an earlier file do not carry over.
            this.jtag.SetDefaultTCKFrequency();
            this.jtag.ResetTAPController();

            // Both scan end states and the RUNTEST states go back to Run-Test/Idle for a fresh
            // run.
            this.jtag.DREndState = TAPControllerState.Run_Test_Idle;
            this.jtag.IREndState = TAPControllerState.Run_Test_Idle;
            runState = TAPControllerState.Run_Test_Idle;
            endState = TAPControllerState.Run_Test_Idle;

            // Headers, trailers and remembered scan lengths are cleared. The first SDR, SIR or
            // non-zero header in a run must then give TDI, because its length differs from 0.
            dataHeaderLength = 0;
            dataHeaderCompare = false;
            instructionHeaderLength = 0;
            instructionHeaderCompare = false;
            dataTrailerLength = 0;
            dataTrailerCompare = false;
            instructionTrailerLength = 0;
            instructionTrailerCompare = false;

            dataLength = 0;
            instructionLength = 0;

            // Reset the data buffer position and start executing.
            buffer.Seek(0, SeekOrigin.Begin);
            // previousPosition is reset so the 5% steps count from the start again when Process is
            // called more than once on the same load.
            previousPosition = 0;

            RaiseProgressChangedEvent(0);
            // Each pass reads one command keyword and lets its handler consume everything up to
            // and including its ';'.
            while (buffer.Peek() != -1)
            {
                while(buffer.Peek() == ' ')
                    buffer.GetByte();
                // A trailing blank or line break at the end of the buffer ends the run without an
                // error.
                if (buffer.Peek() == -1)
                    break;
                // The word tree returns the keyword's index. Anything that is not a command,
                // including a state or argument word, ends up in the default branch and throws.
                switch (keywords.Contains(buffer, charsBefore, endChars))
                {
                    case (int) Keyword.ENDDR: ProcessENDDR(); break;
                    case (int) Keyword.ENDIR: ProcessENDIR(); break;
                    case (int) Keyword.FREQUENCY: ProcessFREQUENCY(); break;
                    case (int) Keyword.HDR: ProcessHDR(); break;
                    case (int) Keyword.HIR: ProcessHIR(); break;
                    // NOTE: PIO commands are not supported.
                    case (int) Keyword.PIO: ProcessPIO(); break;
                    case (int) Keyword.PIOMAP: ProcessPIOMAP(); break;
                    case (int) Keyword.RUNTEST: ProcessRUNTEST(); break;
                    case (int) Keyword.SDR: ProcessSDR(); break;
                    case (int) Keyword.SIR: ProcessSIR(); break;
                    case (int) Keyword.STATE: ProcessSTATE(); break;
                    case (int) Keyword.TDR: ProcessTDR(); break;
                    case (int) Keyword.TIR: ProcessTIR(); break;
                    case (int) Keyword.TRST: ProcessTRST(); break;
                    default:
                        // The error carries the buffer line number, which matches the source line
                        // because Load keeps line breaks.
                        throw new SVFException("Invalid SVF command.", buffer.LineNumber);
                }
                // Raise the progress event.
                UpdateProgress(buffer.Tell);
            }
        }
        
        /// <summary>
        /// This function tells the interface the state which the Data Register Scan must pass
        /// after the last data bit is clocked.
        /// </summary>
        /// <exception cref="SVFException">
        /// Missing ';' after the SVF command
        /// Invalid keyword after the ENDDR token
        /// </exception>
        private void ProcessENDDR()
        {
            // Only the four stable states are accepted. Any other keyword, or a non-keyword,
            // throws.
            int kw = keywords.Contains(buffer, charsBefore, endChars);
            switch ((Keyword)kw)
            {
                case Keyword.RESET   : jtag.DREndState = TAPControllerState.Test_Logic_Reset ; break;
                case Keyword.IDLE    : jtag.DREndState = TAPControllerState.Run_Test_Idle ; break;
                case Keyword.DRPAUSE : jtag.DREndState = TAPControllerState.Pause_DR ; break;
                case Keyword.IRPAUSE : jtag.DREndState = TAPControllerState.Pause_IR ; break;                
                default:
                    throw new SVFException("ENDDR - The end state must be a stable state.", buffer.LineNumber);
            }
            // The end state is set on the interface before the ';' is checked. A missing ';' still
            // throws, but the change has already been made.
            CheckSemicolon();
        }

        /// <summary>
        /// This function tells the interface the state which the Instruction Register Scan must pass
        /// after the last data bit is clocked.
        /// </summary>
        /// <exception cref="SVFException">
        /// Missing ';' after the SVF command
        /// Invalid keyword after the ENDIR token
        /// </exception>
        private void ProcessENDIR()
        {
            // The same stable-state rule as ENDDR applies, here for the instruction register.
            int kw = keywords.Contains(buffer, charsBefore, endChars);
            switch ((Keyword)kw)
            {
                case Keyword.RESET   : jtag.IREndState = TAPControllerState.Test_Logic_Reset; break;
                case Keyword.IDLE    : jtag.IREndState = TAPControllerState.Run_Test_Idle; break;
                case Keyword.DRPAUSE : jtag.IREndState = TAPControllerState.Pause_DR; break;
                case Keyword.IRPAUSE : jtag.IREndState = TAPControllerState.Pause_IR; break;                
                default:
                    throw new SVFException("ENDIR - The end state must be a stable state.", buffer.LineNumber);
            }
            // The interface already has the new IR end state when the semicolon is checked.
            CheckSemicolon();
        }

        /// <summary>
        /// This function sets the TCK clock frequency of the interface.
        /// </summary>
        /// <exception cref="SVFException">
        /// Frequency value must be positive
        /// Invalid keyword after the FREQUENCY token
        /// Missing ';' after the SVF command
        /// </exception>
        private void ProcessFREQUENCY()
        {
            // Skip the white space.
            while (buffer.Peek() == ' ')
                buffer.GetByte();
            // Check for default value.
            if (buffer.Peek() == ';')
            {
                // "FREQUENCY;" with no value puts the interface back to its default clock.
                buffer.GetByte();
                jtag.SetDefaultTCKFrequency();
                return;
            }

            // Read the value if not default.
            double t =  GetRealNumber();

            // Only an exact zero is rejected. GetRealNumber never returns a negative value,
            // because it does not accept a sign.
            if (t == 0.0)
                throw new SVFException("FREQUENCY - Frequency value must be positive.", buffer.LineNumber);

            int kw = keywords.Contains(buffer, charsBefore, endChars);
            // The value must be followed by HZ.
            if (kw != (int) Keyword.HZ)
                throw new SVFException("FREQUENCY - Invalid keyword.", buffer.LineNumber);

            // The frequency is stored in Hz and read back by RUNTEST to turn seconds into clock
            // cycles.
            jtag.TCKFrequency = t;
            CheckSemicolon();
        }

        /// <summary>
        /// This function sets the header of the Data Register Scan.
        /// </summary>
        /// <exception cref="SVFException">
        /// Length can't be negative
        /// Actions that are defined more than once
        /// Undefined action
        /// Missing ';' after the SVF command
        /// </exception>
        private void ProcessHDR()
        {
            // HDR, HIR, TDR and TIR share one pattern. Length 0 removes the header, and each of
            // TDI, TDO, MASK and SMASK may appear at most once per command.
            int length = GetIntegerNumber();
            // These flags only record what this command gave. Values from earlier commands stay in
            // the field arrays.
            bool tdiSpecifiedNow = false;
            bool tdoSpecifiedNow = false;
            bool maskSpecifiedNow = false;
            bool smaskSpecifiedNow = false;
            int kw;

            while (true)
            {
                while (buffer.Peek() == ' ')
                    buffer.GetByte();

                // Arguments are read until ';'. That character is consumed here, so no
                // CheckSemicolon call is needed.
                if (buffer.Peek() == ';')
                {
                    buffer.GetByte();
                    break;
                }

                kw = keywords.Contains(buffer, charsBefore, endChars);
                switch ((Keyword)kw)
                {
                    case Keyword.TDI:
                        if (tdiSpecifiedNow)
                            throw new SVFException("HDR - TDI value has been already specified.", buffer.LineNumber);

                        tdiSpecifiedNow = true;
                        // TDI is read directly into the field array. A failure part-way through
                        // can leave that array partly overwritten.
                        GetHexData(ref dataHeaderTDI, length);
                        break;
                    case Keyword.TDO:
                        if (tdoSpecifiedNow)
                            throw new SVFException("HDR - TDO value has been already specified.", buffer.LineNumber);

                        tdoSpecifiedNow = true;
                        GetHexData(ref dataHeaderTDO, length);
                        break;
                    case Keyword.MASK:
                        if (maskSpecifiedNow)
                            throw new SVFException("HDR - MASK value has been already specified.", buffer.LineNumber);

                        maskSpecifiedNow = true;
                        GetHexData(ref dataHeaderMASK, length);
                        break;
                    case Keyword.SMASK:
                        if (smaskSpecifiedNow)
                            throw new SVFException("HDR - SMASK value has been already specified.", buffer.LineNumber);

                        smaskSpecifiedNow = true;
                        GetHexData(ref dataHeaderSMASK, length);
                        break;
                    default:
                        throw new SVFException("HDR - Invalid keyword.", buffer.LineNumber);
                }
            }

            // If length is different use default values.
            if (length > 0)
                dataHeaderCompare = tdoSpecifiedNow;
            // The compare setting only changes for a non-zero length. When the length changes TDI
            // must be given, and MASK and SMASK not given this time become all-care. With the same
            // length, older values are used again.
            if (length > 0 && length != dataHeaderLength)
            {
                if (!tdiSpecifiedNow)
                    throw new SVFException("HDR - TDI value must be specified when the length has been changed.", buffer.LineNumber);

                if (!maskSpecifiedNow)
                    FillMaskWithAllCares(ref dataHeaderMASK, length);
                if (!smaskSpecifiedNow)
                    FillMaskWithAllCares(ref dataHeaderSMASK, length);
            }
            // The length is stored even when it is 0, so a later non-zero header counts as a
            // length change and needs TDI again.
            dataHeaderLength = length;

            if (dataHeaderLength > 0)
            {
                // TDO is passed only when the latest non-zero HDR gave it. Otherwise null is
                // passed, meaning no compare.
                if(dataHeaderCompare)
                    jtag.SetHDR(dataHeaderTDI, dataHeaderTDO, dataHeaderMASK, dataHeaderSMASK, dataHeaderLength);
                else
                    jtag.SetHDR(dataHeaderTDI, null, dataHeaderMASK, dataHeaderSMASK, dataHeaderLength);                
            }
            else
            {
                // Length 0 passes nulls, which tells the interface to drop the data header.
                jtag.SetHDR(null, null, null, null, dataHeaderLength);
            }            
        }

        /// <summary>
        /// This function sets the header of the Instruction Register Scan.
        /// </summary>
        /// <exception cref="SVFException">
        /// Actions that are defined more than once
        /// Undefined action
        /// Missing ';' after the SVF command
        /// </exception>
        private void ProcessHIR()
        {
            // This is the same scheme as HDR, applied to the instruction header.
            int length = GetIntegerNumber();
            // The header arrays (HDR, HIR, TDR, TIR) and the scan arrays (SDR, SIR) keep their
            // contents between commands. When a later command gives the same length and leaves out
            // TDI, MASK or SMASK, the earlier values are used again.
            bool tdiSpecifiedNow = false;
            bool tdoSpecifiedNow = false;
            bool maskSpecifiedNow = false;
            bool smaskSpecifiedNow = false;
            int kw;

            while (true)
            {
                while (buffer.Peek() == ' ')
                    buffer.GetByte();

                if (buffer.Peek() == ';')
                {
                    buffer.GetByte();
                    break;
                }

                kw = keywords.Contains(buffer, charsBefore, endChars);
                switch ((Keyword)kw)
                {
                    case Keyword.TDI:
                        if (tdiSpecifiedNow)
                            throw new SVFException("HIR - TDI value has been already specified.", buffer.LineNumber);

                        tdiSpecifiedNow = true;
                        // Data goes straight into the stored field array. A later HIR with the
                        // same length and no TDI uses it again.
                        GetHexData(ref instructionHeaderTDI, length);
                        break;
                    case Keyword.TDO:
                        if (tdoSpecifiedNow)
                            throw new SVFException("HIR - TDO value has been already specified.", buffer.LineNumber);

                        tdoSpecifiedNow = true;
                        GetHexData(ref instructionHeaderTDO, length);
                        break;
                    case Keyword.MASK:
                        if (maskSpecifiedNow)
                            throw new SVFException("HIR - MASK value has been already specified.", buffer.LineNumber);

                        maskSpecifiedNow = true;
                        GetHexData(ref instructionHeaderMASK, length);
                        break;
                    case Keyword.SMASK:
                        if (smaskSpecifiedNow)
                            throw new SVFException("HIR - SMASK value has been already specified.", buffer.LineNumber);

                        smaskSpecifiedNow = true;
                        GetHexData(ref instructionHeaderSMASK, length);
                        break;
                    default:
                        throw new SVFException("HIR - Invalid keyword.", buffer.LineNumber);
                }
            }

            // If length is different use default values.
            if (length > 0)
                instructionHeaderCompare = tdoSpecifiedNow;
            // A new non-zero length needs TDI. Masks that were not given are filled with all-care.
            if (length > 0 && length != instructionHeaderLength)
            {
                if (!tdiSpecifiedNow)
                    throw new SVFException("HIR - TDI value must be specified when the length has been changed.", buffer.LineNumber);

                if (!maskSpecifiedNow)
                    FillMaskWithAllCares(ref instructionHeaderMASK, length);
                if (!smaskSpecifiedNow)
                    FillMaskWithAllCares(ref instructionHeaderSMASK, length);
            }
            // A length of 0 is stored too, so the next non-zero HIR must give TDI again.
            instructionHeaderLength = length;

            if (instructionHeaderLength > 0)
            {
                // TDO is only passed when the last non-zero HIR gave one, so the header is
                // otherwise shifted without a compare.
                if (instructionHeaderCompare)
                    jtag.SetHIR(instructionHeaderTDI, instructionHeaderTDO, instructionHeaderMASK, instructionHeaderSMASK, instructionHeaderLength);
                else
                    jtag.SetHIR(instructionHeaderTDI, null, instructionHeaderMASK, instructionHeaderSMASK, instructionHeaderLength);
            }
            else
            {
                // Nulls with length 0 remove the instruction header.
                jtag.SetHIR(null, null, null, null, instructionHeaderLength);
            }            
        }

        /// <summary>
        /// PIO function is not supported.
        /// </summary>
        /// <exception cref="SVFException">
        /// PIO is not supported
        /// </exception>
        private void ProcessPIO()
        {
            // The line number points the user to the PIO command in the source.
            throw new SVFException("PIO - PIO command is not supported.", buffer.LineNumber);
        }

        private void ProcessPIOMAP()
        {
            // PIOMAP is also recognised only so it can raise this error.
            throw new SVFException("PIOMAP - PIOMAP command is not supported.", buffer.LineNumber);
        }

        /// <summary>
        /// This function tells to JTAG the state which the RUNTEST will held.
        /// </summary>
        /// <exception cref="SVFException">
        /// Invalid run state
        /// Number of TCK pulses must be greater than zero
        /// Invalid keyword
        /// Invalid end state
        /// Missing ';' after the SVF command
        /// </exception>
        private void ProcessRUNTEST()
        {
            // RUNTEST accepts "[state] count TCK [time SEC] [MAXIMUM time SEC] [ENDSTATE state]"
            // and also the form "time SEC".
            double tckPeriod;
            double runTCKNo = 0;
            double runTime = 0;
            double maxTime = 0;
            // runTCKExists starts true. It is cleared only when a TCK count is not followed by a
            // time.
            bool runTCKExists = true;
            bool maxExists = false;
            // The start is remembered so a failed number read can be rewound and read again as a
            // run-state keyword.
            int pos = buffer.Tell;
            int kw;

            try
            {
                // If the text starts with a digit, there is no run state and the previous runState
                // and endState stay in force.
                runTCKNo = GetRealNumber();
            }
            catch (SVFException)
            {
                // A run state is present. The position is rewound because the failed number read
                // may have consumed blanks.
                buffer.Seek(pos, SeekOrigin.Begin);

                // Process the RUNTEST Run_State
                kw = keywords.Contains(buffer, charsBefore, endChars);
                switch ((Keyword)kw)
                {
                    // A run state also sets the end state, so a later ENDSTATE can override it.
                    case Keyword.RESET :
                        runState = TAPControllerState.Test_Logic_Reset;
                        endState = TAPControllerState.Test_Logic_Reset;
                        break;
                    case Keyword.IDLE :
                        runState = TAPControllerState.Run_Test_Idle;
                        endState = TAPControllerState.Run_Test_Idle;
                        break;
                    case Keyword.DRPAUSE :
                        runState = TAPControllerState.Pause_DR;
                        endState = TAPControllerState.Pause_DR;
                        break;
                    case Keyword.IRPAUSE :
                        runState = TAPControllerState.Pause_IR;
                        endState = TAPControllerState.Pause_IR;
                        break;
                    default:
                        throw new SVFException("RUNTEST - Invalid run state.", buffer.LineNumber);
                }
                // After a run state the count or time is read as a real number, as without one.
                runTCKNo = GetRealNumber();
            }

            kw = keywords.Contains(buffer, charsBefore, endChars);
            switch ((Keyword)kw)
            {
                case Keyword.TCK:
                    // The cast truncates, so a count below 1, such as 0.5 TCK, is rejected.
                    if ((long) runTCKNo == 0)
                        throw new SVFException("RUNTEST - Number of TCK pulses must be greater than zero.", buffer.LineNumber);

                    pos = buffer.Tell;

                    try
                    {
                        // An optional minimum time may follow the TCK count. If no number is
                        // found, the buffer is rewound and the time is treated as absent.
                        runTime = GetRealNumber();
                    }
                    catch (SVFException)
                    {
                        buffer.Seek(pos, SeekOrigin.Begin);
                        runTCKExists = false;
                        break;
                    }

                    kw = keywords.Contains(buffer, charsBefore, endChars);

                    if (kw != (int)Keyword.SEC)
                        throw new SVFException("RUNTEST - Invalid keyword.", buffer.LineNumber);

                    break;
                case Keyword.SEC:
                    // In the "time SEC" form, the number just read is a time and not a count. The
                    // count is then worked out from the frequency below.
                    runTime = runTCKNo;
                    runTCKNo = 0;
                    break;
                default:
                    throw new SVFException("RUNTEST - Invalid keyword.", buffer.LineNumber);
            }

            if (runTCKExists)
            {
                // MAXIMUM is optional. Without it the buffer is rewound so the keyword can be read
                // as ENDSTATE.
                pos = buffer.Tell;
                kw = keywords.Contains(buffer, charsBefore, endChars);

                // A MAXIMUM value is a real number followed by SEC.
                if (kw == (int)Keyword.MAXIMUM)
                {
                    maxTime = GetRealNumber();
                    if (keywords.Contains(buffer, charsBefore, endChars) != (int)Keyword.SEC)
                        throw new SVFException("RUNTEST - Invalid keyword.", buffer.LineNumber);
                    maxExists = true;
                }
                else
                {
                    buffer.Seek(pos, SeekOrigin.Begin);
                }
            }

            while (buffer.Peek() == ' ')
                buffer.GetByte();

            // ENDSTATE is optional, and if it is given it must name a stable state.
            if (buffer.Peek() != ';')
            {
                if (keywords.Contains(buffer, charsBefore, endChars) != (int)Keyword.ENDSTATE)
                    throw new SVFException("RUNTEST - Invalid keyword.", buffer.LineNumber);

                kw = keywords.Contains(buffer, charsBefore, endChars);
                switch ((Keyword)kw)
                {
                    case Keyword.RESET :
                        endState = TAPControllerState.Test_Logic_Reset;
                        break;
                    case Keyword.IDLE :
                        endState = TAPControllerState.Run_Test_Idle;
                        break;
                    case Keyword.DRPAUSE :
                        endState = TAPControllerState.Pause_DR;
                        break;
                    case Keyword.IRPAUSE :
                        endState = TAPControllerState.Pause_IR;
                        break;
                    default:
                        throw new SVFException("RUNTEST - Invalid end state.", buffer.LineNumber);
                }
            }

            // Nothing is sent to the interface until the whole command, including ';', has been
            // parsed.
            CheckSemicolon();

            // This holds the frequency in Hz and not a period, so seconds times this value gives
            // cycles. For example, 1E-3 SEC at 1E6 Hz gives 1000 cycles.
            tckPeriod = jtag.TCKFrequency;

            // The larger of the given count and the count for the minimum time is used.
            if (runTCKNo < runTime * tckPeriod)
                runTCKNo = runTime * tckPeriod;

            // A MAXIMUM time caps the cycle count, and the cap can bring it below the explicit TCK
            // count.
            if (maxExists && runTCKNo > maxTime * tckPeriod)
                runTCKNo = maxTime * tckPeriod;

            // The double is checked against the long range before the cast below, because an
            // out-of-range cast would not give a usable count.
            if (runTCKNo > Int64.MaxValue)
                throw new SVFException("Number of TCK pulses is greater than the maximum allowed value.", buffer.LineNumber);

            // runState and endState stay set after this command and carry over to later RUNTEST
            // commands that do not name a state.
            jtag.RunTest(runState, (long)runTCKNo, endState);
        }

        /// <summary>
        /// This function runs the Data Register Scan on the target device.
        /// </summary>
        /// <exception cref="SVFException">
        /// Length must be greater than zero
        /// Actions that are defined more than once
        /// Undefined action
        /// Missing ';' after the SVF command
        /// </exception>
        private void ProcessSDR()
        {
            // SDR and SIR run the scan at once. The header and trailer set earlier are applied by
            // the interface.
            int length = GetIntegerNumber();

            // A zero length is rejected here, so FillMaskWithAllCares below never gets 0.
            if (length == 0)
                throw new SVFException("SDR - Lengh must be greater than zero.", buffer.LineNumber);

            bool tdiSpecifiedNow = false;
            bool tdoSpecifiedNow = false;
            bool maskSpecifiedNow = false;
            bool smaskSpecifiedNow = false;
            int kw;

            while (true)
            {
                while (buffer.Peek() == ' ')
                    buffer.GetByte();

                if (buffer.Peek() == ';')
                {
                    buffer.GetByte();
                    break;
                }

                kw = keywords.Contains(buffer, charsBefore, endChars);
                switch ((Keyword)kw)
                {
                    case Keyword.TDI:
                        if (tdiSpecifiedNow)
                            throw new SVFException("SDR - TDI value has been already specified.", buffer.LineNumber);

                        tdiSpecifiedNow = true;
                        // Values are kept in the field arrays, so a later SDR with the same length
                        // may leave out TDI.
                        GetHexData(ref dataTDI, length);
                        break;
                    case Keyword.TDO:
                        if (tdoSpecifiedNow)
                            throw new SVFException("SDR - TDO value has been already specified.", buffer.LineNumber);

                        tdoSpecifiedNow = true;
                        GetHexData(ref dataTDO, length);
                        break;
                    case Keyword.MASK:
                        if (maskSpecifiedNow)
                            throw new SVFException("SDR - MASK value has been already specified.", buffer.LineNumber);

                        maskSpecifiedNow = true;
                        GetHexData(ref dataMASK, length);
                        break;
                    case Keyword.SMASK:
                        if (smaskSpecifiedNow)
                            throw new SVFException("SDR - SMASK value has been already specified.", buffer.LineNumber);

                        smaskSpecifiedNow = true;
                        GetHexData(ref dataSMASK, length);
                        break;
                    default:
                        throw new SVFException("SDR - Invalid keyword.", buffer.LineNumber);
                }
            }

            // A changed length needs new TDI. MASK and SMASK not given this time become all-care
            // for the new length.
            if (length != dataLength)
            {
                if (!tdiSpecifiedNow)
                    throw new SVFException("SDR - TDI value must be specified when the length has been changed.", buffer.LineNumber);

                if (!maskSpecifiedNow)
                    FillMaskWithAllCares(ref dataMASK, length);

                if (!smaskSpecifiedNow)
                    FillMaskWithAllCares(ref dataSMASK, length);

            }
            // The length is stored only after the TDI check, so a failed command does not change
            // it.
            dataLength = length;
            
            // TDO is not kept for the next command. An SDR without TDO is shifted with no compare,
            // even when an earlier SDR had one.
            if (tdoSpecifiedNow)
                jtag.ScanDR(dataTDI, 0, dataTDO, 0, dataMASK, 0, dataSMASK, 0, dataLength, ScanDRMode.Normal);
            else
                jtag.ScanDR(dataTDI, 0, null, 0, dataMASK, 0, dataSMASK, 0, dataLength, ScanDRMode.Normal);
        }
        
        /// <summary>
        /// This function runs the Instruction Register Scan on the target.
        /// </summary>
        /// <exception cref="SVFException">
        /// Length must be greater than zero
        /// Actions that are defined more than once
        /// Undefined action
        /// Missing ';' after the SVF command
        /// </exception>
        private void ProcessSIR()
        {
            // This is the same scheme as SDR, applied to the instruction register.
            int length = GetIntegerNumber();

            // Zero is rejected before any arrays are touched.
            if (length == 0)
                throw new SVFException("SIR - Length must be greater than zero.", buffer.LineNumber);

            bool tdiSpecifiedNow = false;
            bool tdoSpecifiedNow = false;
            bool maskSpecifiedNow = false;
            bool smaskSpecifiedNow = false;
            int kw;

            while (true)
            {
                while (buffer.Peek() == ' ')
                    buffer.GetByte();

                if (buffer.Peek() == ';')
                {
                    buffer.GetByte();
                    break;
                }

                kw = keywords.Contains(buffer, charsBefore, endChars);
                switch ((Keyword)kw)
                {
                    case Keyword.TDI:
                        if (tdiSpecifiedNow)
                            throw new SVFException("SIR - TDI value has been already specified.", buffer.LineNumber);

                        tdiSpecifiedNow = true;
                        // Arrays with an unchanged length are written over in place and used again
                        // by later SIR commands.
                        GetHexData(ref instructionTDI, length);
                        break;
                    case Keyword.TDO:
                        if (tdoSpecifiedNow)
                            throw new SVFException("SIR - TDO value has been already specified.", buffer.LineNumber);

                        tdoSpecifiedNow = true;
                        GetHexData(ref instructionTDO, length);
                        break;
                    case Keyword.MASK:
                        if (maskSpecifiedNow)
                            throw new SVFException("SIR - MASK value has been already specified.", buffer.LineNumber);

                        maskSpecifiedNow = true;
                        GetHexData(ref instructionMASK, length);
                        break;
                    case Keyword.SMASK:
                        if (smaskSpecifiedNow)
                            throw new SVFException("SIR - SMASK value has been already specified.", buffer.LineNumber);

                        smaskSpecifiedNow = true;
                        GetHexData(ref instructionSMASK, length);
                        break;
                    default:
                        throw new SVFException("SIR - Invalid keyword.", buffer.LineNumber);
                }
            }

            // A length change needs TDI, and MASK and SMASK not given are reset to all-care.
            if (length != instructionLength)
            {
                if (!tdiSpecifiedNow)
                    throw new SVFException("SIR - TDI value must be specified when the length has been changed.", buffer.LineNumber);

                if (!maskSpecifiedNow)
                    FillMaskWithAllCares(ref instructionMASK, length);

                if (!smaskSpecifiedNow)
                    FillMaskWithAllCares(ref instructionSMASK, length);
            }

            // The stored length decides whether the next SIR may leave out TDI.
            instructionLength = length;

            // Like SDR, a compare happens only when this SIR itself gives TDO.
            if (tdoSpecifiedNow)
                jtag.ScanIR(instructionTDI, 0, instructionTDO, 0, instructionMASK, 0, instructionSMASK, 0, instructionLength);
            else
                jtag.ScanIR(instructionTDI, 0, null, 0, instructionMASK, 0, instructionSMASK, 0, instructionLength);
        }
        
        /// <summary>
        /// This funstion makes the JTAG interface pass to the stable state.
        /// </summary>
        /// <exception cref="SVFException">
        /// At least one state is required
        /// Invalid TAP controller state
        /// Missing ';' after the SVF command
        /// </exception>
        private void ProcessSTATE()
        {
            // The start position is kept so the list can be read a second time into an array once
            // its length is known.
            int pos = buffer.Tell;
            int stateNumber = 0;
            // kw ends up holding the last state in the list, which is checked for stability and
            // used directly when the list has only one state.
            int kw = 0;
            while (true)
            {
                // Only one blank is skipped per pass, which is enough because Load writes at most
                // one space between tokens.
                if (buffer.Peek() == ' ')
                    buffer.GetByte();                

                if (buffer.Peek() == ';')
                {
                    // The ';' is consumed here. The many-state path rewinds and checks it again
                    // with CheckSemicolon.
                    buffer.GetByte();

                    // At least one state is required.
                    if (stateNumber < 1)
                        throw new SVFException("STATE - At least one state is required.", buffer.LineNumber);

                    // The last state must be a stable state.
                    switch ((Keyword) kw)
                    {
                        // A list must end in a stable state. States in the middle may be any of
                        // the sixteen.
                        case Keyword.RESET:
                        case Keyword.IDLE:
                        case Keyword.DRPAUSE:
                        case Keyword.IRPAUSE:
                            break;
                        default:
                            throw new SVFException("STATE - The last state must be a stable state.", buffer.LineNumber);
                    }
                    break;
                }

                kw = keywords.Contains(buffer, charsBefore, endChars);
                // Values 14 to 29 are the TAP-state block of Keyword. Command and argument
                // keywords fall outside it and throw.
                if (kw <= 29 && kw >= 14)
                {
                    stateNumber++;
                    continue;
                }
                throw new SVFException("STATE - Invalid TAP controller state.", buffer.LineNumber);
            }

            if (stateNumber == 1)
            {
                // TAG: SVF Standard: #4.1.12 STATE
                //      - The ending state is the last state in the list
                //      - If only one state is specified, a one clock transition into this state is executed.
                //        This provides a safe method of reaching a desired state for cases when the
                //        single state is the “next state” desired.
                jtag.SetTAPControllerState(kw - 14);
            }
            else
            {
                // Interface calls are made only after the whole list has been checked, so a bad
                // list sends nothing.
                int[] routine = new int[stateNumber];

                buffer.Seek(pos, SeekOrigin.Begin);
                for (int i = 0; i < stateNumber; i++)
                    routine[i] = keywords.Contains(buffer, charsBefore, endChars) - 14;
                // This consumes the ';' again after the rewind, leaving the buffer at the next
                // command.
                CheckSemicolon();

                jtag.SetTAPControllerState(routine);
            }
        }

        /// <summary>
        /// This function specifies HDR parameters used during instructions that do not
        /// have their own explicit surrounding headers and trailers.
        /// </summary>
        /// <exception cref="SVFException">
        /// Length can't be negative
        /// Actions that are defined more than once
        /// Undefined action
        /// Missing ';' after the SVF command
        /// </exception>
        private void ProcessTDR()
        {
            // This is the same scheme as HDR, applied to the data trailer.
            int length = GetIntegerNumber();
            bool tdiSpecifiedNow = false;
            bool tdoSpecifiedNow = false;
            bool maskSpecifiedNow = false;
            bool smaskSpecifiedNow = false;
            int kw;

            while (true)
            {
                while (buffer.Peek() == ' ')
                    buffer.GetByte();

                if (buffer.Peek() == ';')
                {
                    buffer.GetByte();
                    break;
                }

                kw = keywords.Contains(buffer, charsBefore, endChars);
                switch ((Keyword)kw)
                {
                    case Keyword.TDI:
                        if (tdiSpecifiedNow)
                            throw new SVFException("TDR - TDI value has been already specified.", buffer.LineNumber);

                        tdiSpecifiedNow = true;
                        // The trailer arrays keep their contents for later TDR commands with the
                        // same length.
                        GetHexData(ref dataTrailerTDI, length);
                        break;
                    case Keyword.TDO:
                        if (tdoSpecifiedNow)
                            throw new SVFException("TDR - TDO value has been already specified.", buffer.LineNumber);

                        tdoSpecifiedNow = true;
                        GetHexData(ref dataTrailerTDO, length);
                        break;
                    case Keyword.MASK:
                        if (maskSpecifiedNow)
                            throw new SVFException("TDR - MASK value has been already specified.", buffer.LineNumber);

                        maskSpecifiedNow = true;
                        GetHexData(ref dataTrailerMASK, length);
                        break;
                    case Keyword.SMASK:
                        if (smaskSpecifiedNow)
                            throw new SVFException("TDR - SMASK value has been already specified.", buffer.LineNumber);

                        smaskSpecifiedNow = true;
                        GetHexData(ref dataTrailerSMASK, length);
                        break;
                    default:
                        throw new SVFException("TDR - Invalid keyword.", buffer.LineNumber);
                }
            }

            // If length is different use default values.
            if (length > 0)
                dataTrailerCompare = tdoSpecifiedNow;

            // A new non-zero trailer length needs TDI, and MASK and SMASK not given become
            // all-care.
            if (length > 0 && length != dataTrailerLength)
            {
                if (!tdiSpecifiedNow)
                    throw new SVFException("TDR - TDI value must be specified when the length has been changed.", buffer.LineNumber);

                if (!maskSpecifiedNow)
                    FillMaskWithAllCares(ref dataTrailerMASK, length);
                if (!smaskSpecifiedNow)
                    FillMaskWithAllCares(ref dataTrailerSMASK, length);
            }
            // Storing 0 means the next non-zero TDR is treated as a length change.
            dataTrailerLength = length;

            if (dataTrailerLength > 0)
            {
                // TDO is only passed to the interface when the latest non-zero TDR gave it.
                if (dataTrailerCompare)
                    jtag.SetTDR(dataTrailerTDI, dataTrailerTDO, dataTrailerMASK, dataTrailerSMASK, dataTrailerLength);
                else
                    jtag.SetTDR(dataTrailerTDI, null, dataTrailerMASK, dataTrailerSMASK, dataTrailerLength);
            }
            else
            {
                // Length 0 with nulls removes the data trailer.
                jtag.SetTDR(null, null, null, null, dataTrailerLength);
            }            
        }
        
        /// <summary>
        /// This function sets the TIR parameters used during instructions that do not
        /// have their own explicit surrounding headers and trailers.
        /// </summary>
        /// <exception cref="SVFException">
        /// Actions that are defined more than once
        /// Undefined action
        /// Missing ';' after the SVF command
        /// </exception>
        private void ProcessTIR()
        {
            // This is the same scheme as HDR, applied to the instruction trailer.
            int length = GetIntegerNumber();
            bool tdiSpecifiedNow = false;
            bool tdoSpecifiedNow = false;
            bool maskSpecifiedNow = false;
            bool smaskSpecifiedNow = false;
            int kw;

            while (true)
            {
                while (buffer.Peek() == ' ')
                    buffer.GetByte();

                if (buffer.Peek() == ';')
                {
                    buffer.GetByte();
                    break;
                }

                kw = keywords.Contains(buffer, charsBefore, endChars);
                switch ((Keyword)kw)
                {
                    case Keyword.TDI:
                        if (tdiSpecifiedNow)
                            throw new SVFException("TIR - TDI value has been already specified.", buffer.LineNumber);

                        tdiSpecifiedNow = true;
                        // Data is kept in the field arrays for later TIR commands with the same
                        // length.
                        GetHexData(ref instructionTrailerTDI, length);
                        break;
                    case Keyword.TDO:
                        if (tdoSpecifiedNow)
                            throw new SVFException("TIR - TDO value has been already specified.", buffer.LineNumber);

                        tdoSpecifiedNow = true;
                        GetHexData(ref instructionTrailerTDO, length);
                        break;
                    case Keyword.MASK:
                        if (maskSpecifiedNow)
                            throw new SVFException("TIR - MASK value has been already specified.", buffer.LineNumber);

                        maskSpecifiedNow = true;
                        GetHexData(ref instructionTrailerMASK, length);
                        break;
                    case Keyword.SMASK:
                        if (smaskSpecifiedNow)
                            throw new SVFException("TIR - SMASK value has been already specified.", buffer.LineNumber);

                        smaskSpecifiedNow = true;
                        GetHexData(ref instructionTrailerSMASK, length);
                        break;
                    default:
                        throw new SVFException("TIR - Invalid keyword.", buffer.LineNumber);
                }
            }

            // If length is different use default values.
            if (length > 0)
                instructionTrailerCompare = tdoSpecifiedNow;

            // A changed non-zero length needs TDI. Masks not given become all-care.
            if (length > 0 && length != instructionTrailerLength)
            {
                if (!tdiSpecifiedNow)
                    throw new SVFException("TIR - TDI value must be specified when the length has been changed.", buffer.LineNumber);

                if (!maskSpecifiedNow)
                    FillMaskWithAllCares(ref instructionTrailerMASK, length);
                if (!smaskSpecifiedNow)
                    FillMaskWithAllCares(ref instructionTrailerSMASK, length);
            }
            // The length is stored even when it is 0, which forces TDI on the next non-zero TIR.
            instructionTrailerLength = length;

            if (instructionTrailerLength > 0)
            {
                // A compare happens only when the last non-zero TIR gave TDO.
                if (instructionTrailerCompare)
                    jtag.SetTIR(instructionTrailerTDI, instructionTrailerTDO, instructionTrailerMASK, instructionTrailerSMASK, instructionTrailerLength);
                else
                    jtag.SetTIR(instructionTrailerTDI, null, instructionTrailerMASK, instructionTrailerSMASK, instructionTrailerLength);
            }
            else
            {
                // Nulls with length 0 remove the instruction trailer.
                jtag.SetTIR(null, null, null, null, instructionTrailerLength);
            }            
        }
        
        /// <summary>
        /// This function sets the state of the optional hardware reset signal TRST.
        /// </summary>
        /// <exception cref="SVFException">
        /// Invalid test reset signal state
        /// Missing ';' after the SVF command
        /// </exception>
        private void ProcessTRST()
        {
            // All four TRST settings are parsed and checked, but nothing is sent to the interface
            // for any of them.
            switch ((Keyword)keywords.Contains(buffer, charsBefore, endChars))
            {
                case Keyword.ON: break;
                case Keyword.OFF: break;
                case Keyword.Z: break;
                case Keyword.ABSENT: break;
                default:
                    throw new SVFException("TRST - Invalid test reset signal state.", buffer.LineNumber);
            }
            // The ';' is still required, so a malformed TRST line throws like any other command.
            CheckSemicolon();
        }
    } // class SVFFile
} // namespace JTAG.SVF
