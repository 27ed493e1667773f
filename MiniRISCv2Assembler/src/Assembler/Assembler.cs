using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Reflection;

namespace MiniRISCv2Assembler.Assembler
{
    /// <summary>
    /// Represents an assembler for the MiniRISCv2 processor.
    /// </summary>
    public class Assembler : IDisposable
    {
        /// <summary>
        /// Represents a method that handles an <see cref="AssemblerMsgEventHandler"/> event.
        /// </summary>
        /// <param name="sender">The <see cref="Assembler"/> object which raised the event.</param>
        /// <param name="msg">The message of the event.</param>
        public delegate void AssemblerMsgEventHandler(Object sender, AssemblerMessage msg);

        /// <summary>
        /// Represents the range of symbols defined in the source file.
        /// </summary>
        private Dictionary<String, SymbolTableItem> symbolTable =
                                        new Dictionary<String, SymbolTableItem>();

        /// <summary>
        /// Represents a collection of symbols that are used but undefined at an instance.
        /// </summary>
        private List<UnresolvedSymbol> unresolvedSymbols = new List<UnresolvedSymbol>();

        /// <summary>
        /// Represents the lexical analyzer of the assembler.
        /// </summary>
        private LexicalAnalyzer.LexicalAnalyzer lexicalAnalyzer =
                                                new LexicalAnalyzer.LexicalAnalyzer();

        /// <summary>
        /// Represents the current source file directory.
        /// </summary>
        private String sourceFileDir;

        /// <summary>
        /// Represents the file name of the currently opened source file with extension.
        /// </summary>
        private String sourceFileNameWithExt;

        /// <summary>
        /// Represents the file name of the currently opened source file without extension.
        /// </summary>
        private String sourceFileName;

        /// <summary>
        /// Represents the current line number.
        /// </summary>
        private Int32 lineNumber;

        /// <summary>
        /// Represents the the current source code line.
        /// </summary>
        private String currentLine;

        /// <summary>
        /// Represents the program memory.
        /// </summary>
        private Int32[] programMemory;

        /// <summary>
        /// Represents the source code line numbers correstponding
        /// to the values in the program memory.
        /// </summary>
        private Int32[] prgMemLineNumber;

        /// <summary>
        /// Represents the address within the program memory for storing the next instruction.
        /// </summary>
        private Int32 programMemoryAddress;

        /// <summary>
        /// Represents the data memory.
        /// </summary>
        private Int32[] dataMemory;

        /// <summary>
        /// Represents the address within the data memory for storing the next byte.
        /// </summary>
        private Int32 dataMemoryAddress;

        /// <summary>
        /// Represents the current section.
        /// </summary>
        private SectionType currentSection;

        /// <summary>
        /// Represents the number of errors that occurred during an assembly.
        /// </summary>
        private Int32 numOfErrors;

        /// <summary>
        /// Represents the maximal number of errors allowed.
        /// </summary>
        private Int32 maxError = 10;

        /// <summary>
        /// Indicates whether the list file is created.
        /// </summary>
        private Boolean generateListFile = true;

        /// <summary>
        /// Indicates whether the hex files are created.
        /// </summary>
        private Boolean generateHexFiles = true;

        /// <summary>
        /// Indicates whether the SVF file is created.
        /// </summary>
        private Boolean generateSvfFile = true;

        /// <summary>
        /// Indicates whether the SVF file releases the processor from the breaking state.
        /// </summary>
        private Boolean svfReleaseFromBreak = true;

        /// <summary>
        /// Indicates whether the debug data file is created.
        /// </summary>
        private Boolean generateDebugDataFile = true;

        /// <summary>
        /// Defines the available instructions.
        /// </summary>
        private enum Opcode
        {
            MOVE = 0xC,
            LOAD = 0xD,
            STORE = 0x9,
            ADD = 0x0,
            ADC = 0x1,
            SUB = 0x2,
            SBC = 0x3,
            CMP = 0xA,
            AND = 0x4,
            OR = 0x5,
            XOR = 0x6,
            TST = 0x8,
            SHIFT = 0x7,
            PRG_CTRL = 0xB,
            NOP = 0xE,
            REG_OP_PREFIX = 0xF
        }

        /// <summary>
        /// Defines the program control instruction types.
        /// </summary>
        private enum PrgCtrlType
        {
            JMP = 0,
            JZ = 1,
            JNZ = 2,
            JC = 3,
            JNC = 4,
            JN = 5,
            JNN = 6,
            JV = 7,
            JNV = 8,
            JSR = 9,
            RTS = 10,
            RTI = 11,
            CLI = 12,
            STI = 13
	    }

        /// <summary>
        /// Defines the shift instruction types.
        /// </summary>
        private enum ShiftType
        {
	        SL0 = 0,
            SL1 = 4,
	        SR0 = 1,
	        SR1 = 5,
            ROL = 2,
            ROR = 3,
            RLC = 6,
            RRC = 7,
            ASL = 8,
		    ASR = 9
	    }

        /// <summary>
        /// Occurs when the assembler generates a system message.
        /// </summary>
        public event AssemblerMsgEventHandler Message = delegate { };

        /// <summary>
        /// Gets the title text, including the current version numbers.
        /// </summary>
        public String Title
        {
            get { return listFileTitleText; }
        }

        /// <summary>
        /// Gets the copyright text.
        /// </summary>
        public String Copyright
        {
            get { return listFileCopyrightText; }
        }

        /// <summary>
        /// Gets or sets the maximal number of errors allowed during an assembly.
        /// </summary>
        /// <exception cref="ArgumentException">
        /// The value is zero or negative.
        /// </exception>
        public Int32 MaxError
        {
            get { return maxError; }
            set
            {
                // A limit of at least 1 guarantees that the first error can stop an assembly.
                if (value <= 0) {
                    throw new ArgumentException("Value must be positive.", "MaxError");
                }
                maxError = value;
            }
        }

        /// <summary>
        /// Gets the number of errors occurred during an assembly.
        /// </summary>
        public Int32 NumOfErrors
        {
            get { return numOfErrors; }
        }

        /// <summary>
        /// Creates a new instance of the Assembler class and initializes this instance
        /// to represent the assembler of the MiniRISCv2 processor.
        /// </summary>
        /// <param name="prgMemSize">The size of the program memory of the processor
        /// in bytes.</param>
        /// <param name="dataMemSize">The size of the data memory of the processor
        /// in bytes.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// The size of the program memory or the data memory is less than or equal to zero.
        /// </exception>
        public Assembler(Int32 prgMemSize, Int32 dataMemSize)
        {
            // Zero-sized memories would leave no room for any code or data.
            if (prgMemSize <= 0) {
                throw new ArgumentOutOfRangeException("prgMemSize",
                                        "Program memory size must be greater than zero.");
            }

            if (dataMemSize <= 0) {
                throw new ArgumentOutOfRangeException("dataMemSize",
                                        "Data memory size must be greater than zero.");
            }

            listFileTitleText = "BELVAVIO MiniRISC v2.0 assembler v1.0";
            listFileCopyrightText = "Copyright (C) 2013 BELVAVIO, Welnomex Evtatia";

            // Get the version number of this executable.
            Assembly assembly = Assembly.GetExecutingAssembly();
            object[] attributes =
                                assembly.GetCustomAttributes(
                                typeof(AssemblyTitleAttribute), false);

            object[] copyrightAttributes = 
                                assembly.GetCustomAttributes(
                                typeof(AssemblyCopyrightAttribute), false);

            Version version = assembly.GetName().Version;

            // The assembly attributes override the built-in texts only when exactly one attribute
            // is present.
            if (attributes.Length == 1) {
                String versionStr =
                                    " v" + version.Major.ToString() + "." + 
                                    version.Minor.ToString();
                listFileTitleText = ((AssemblyTitleAttribute)attributes[0]).Title + 
                                        versionStr;
            }

            if (copyrightAttributes.Length == 1) {
                listFileCopyrightText =
                    ((AssemblyCopyrightAttribute)copyrightAttributes[0]).Copyright;
            }

            // The line map has one entry per program word and is indexed like programMemory.
            programMemory = new Int32[prgMemSize];
            prgMemLineNumber = new Int32[prgMemSize];
            dataMemory = new Int32[dataMemSize];
        }

        /// <summary>
        /// Creates a new instance of the Assembler class.
        /// </summary>
        public Assembler()
            : this(256, 128)
        {
        }

        /// <summary>
        /// Opens an assembler source file.
        /// </summary>
        /// <param name="filename">The input filename.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="filename"/> is <b>null</b>.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// An empty string is supplied for <paramref name="filename"/>, or
        /// <paramref name="filename"/> denotes a directory, or
        /// <paramref name="filename"/> contains invalid characters, or
        /// <paramref name="filename"/> contains one or more components that exceed
        /// the drive-defined maximum length.
        /// </exception>
        /// <exception cref="PathTooLongException">
        /// <paramref name="filename"/> or a file or directory name is too long.
        /// </exception>
        /// <exception cref="DirectoryNotFoundException">
        /// The directory specified by <paramref name="filename"/> is not valid,
        /// that is, it is on an unmapped drive.
        /// </exception>
        /// <exception cref="FileNotFoundException">
        /// The file specified by <paramref name="filename"/> was not found.
        /// </exception>
        /// <exception cref="SecurityException">
        /// The caller does not have the required permissions.
        /// </exception>
        /// <exception cref="UnauthorizedAccessException">
        /// <paramref name="filename"/> specified a read-only file or
        /// an I/O error occurred.
        /// </exception>
        /// <exception cref="IOException">
        /// An I/O error occurred.
        /// </exception>
        public void Open(String filename)
        {
            // The reader is opened first, so an invalid path throws before any assembler state is
            // reset.
            lexicalAnalyzer.Open(filename);
            numOfErrors = 0;
            symbolTable.Clear();
            unresolvedSymbols.Clear();
            // Every source starts in the CODE section at address 0 of both memories. The list pass
            // in CreateListFile relies on that same starting state.
            currentSection = SectionType.Code;
            for (Int32 i = 0; i < programMemory.Length; ++i) {
                // -1 can never be a valid 16-bit instruction. That lets WriteProgramMemory detect
                // an ORG that overlaps earlier code.
                programMemory[i] = -1; // Represents empty locations.
            }
            for (Int32 i = 0; i < prgMemLineNumber.Length; ++i) {
                prgMemLineNumber[i] = -1; // Represents empty locations.
            }
            programMemoryAddress = 0;
            for (Int32 i = 0; i < dataMemory.Length; ++i) {
                // The same sentinel detects overwritten data bytes. Assemble replaces the
                // leftovers with 0.
                dataMemory[i] = -1; // Represents empty locations.
            }
            dataMemoryAddress = 0;
            sourceFileDir = Path.GetDirectoryName(filename);
            // By default the outputs go next to the source. OutputFilesDir can override this after
            // Open.
            outputFilesDir = Path.GetDirectoryName(filename);
            sourceFileName = Path.GetFileNameWithoutExtension(filename);
            sourceFileNameWithExt = Path.GetFileName(filename);
        }

        /// <summary>
        /// Closes the currently opened source file and releases any resources associated
        /// with reading the file.
        /// </summary>
        /// <exception cref="IOException">
        /// An I/O error occurred.
        /// </exception>
        public void Close()
        {
            lexicalAnalyzer.Close();
        }

        /// <summary>
        /// Performs <see cref="Close"/> method on this instance.
        /// </summary>
        void IDisposable.Dispose()
        {
            // Dispose only closes the source file. The assembled images stay available.
            Close();
        }

        /// <summary>
        /// Throws an <see cref="AssemblerException"/> with the current program line number
        /// and the error message as parameters.
        /// </summary>
        /// <param name="msg">The error message.</param>
        /// <exception cref="AssemblerException">
        /// An exception is thrown with the current program line number
        /// and the error message as parameters.
        /// </exception>
        private void ErrorMsg(String msg)
        {
            throw new AssemblerException(lineNumber, msg);
        }

        /// <summary>
        /// Throws an <see cref="AssemblerException"/> with the specified
        /// line number and the error message as parameters.
        /// </summary>
        /// <param name="lineNumber">The line number.</param>
        /// <param name="msg">The error message.</param>
        /// <exception cref="AssemblerException">
        /// An exception is thrown with the specified error message and the current program
        /// line number as parameters.
        /// </exception>
        private void ErrorMsg(Int32 lineNumber, String msg)
        {
            throw new AssemblerException(lineNumber, msg);
        }

        /// <summary>
        /// Increments the error counter and raises an event.
        /// </summary>
        /// <param name="ex">The assembler exception.</param>
        /// <returns>
        /// <b>true</b> if the number of errors reached the maximally allowed number;
        /// otherwise, <b>false</b>.
        /// </returns>
        private Boolean OnError(AssemblerException ex)
        {
            // The count is checked only after raising the event, so the error that reaches the
            // limit is still reported. With maxError 10, assembly stops at the tenth error.
            ++numOfErrors;
            OnMessage(ex);

            if (numOfErrors >= maxError) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Increments the error counter and raises an event.
        /// </summary>
        /// <param name="ex">The lexical analyzer exception.</param>
        /// <returns>
        /// <b>true</b> if the number of errors reached the maximally allowed number;
        /// otherwise, <b>false</b>.
        /// </returns>
        private Boolean OnError(LexicalAnalyzer.LexicalAnalyzerException ex)
        {
            ++numOfErrors;
            OnMessage(ex);

            if (numOfErrors >= maxError) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Raises the <see cref="Message"/> event.
        /// </summary>
        /// <param name="ex">The assembler exception.</param>
        private void OnMessage(AssemblerException ex)
        {
            // Line-number-based messages come from both the assembler and the lexer, so callers
            // receive one message type.
            Message(this, new AssemblerMessage(ex.LineNumber, ex.ErrorMsg, ex.CompleteMsg));
        }

        /// <summary>
        /// Raises the <see cref="Message"/> event.
        /// </summary>
        /// <param name="ex">The lexical analyzer exception.</param>
        private void OnMessage(LexicalAnalyzer.LexicalAnalyzerException ex)
        {
            Message(this, new AssemblerMessage(ex.LineNumber, ex.ErrorMsg, ex.CompleteMsg));
        }

        /// <summary>
        /// Raises the <see cref="Message"/> event with <paramref name="msg"/>.
        /// </summary>
        /// <param name="msg">The information string.</param>
        private void OnMessage(String msg)
        {
            // -1 as the line number marks an informational message that is tied to no source line.
            Message(this, new AssemblerMessage(-1, msg, msg));
        }

        /// <summary>
        /// Writes a program memory location with a 16-bit instruction.
        /// </summary>
        /// <param name="data">The value to write.</param>
        /// <exception cref="AssemblerException">
        /// The current section is not the code section or the program memory is full.
        /// </exception>
        private void WriteProgramMemory(Int32 data)
        {
            // Instructions are rejected outside CODE, so a DATA section never receives code.
            if (currentSection != SectionType.Code) {
                ErrorMsg("CODE section is expected.");
            }

            // An ORG can set the address to at most Length-1, so this check catches running past
            // the end when writing sequentially.
            if (programMemoryAddress >= programMemory.Length) {
                ErrorMsg("Program memory is full.");
            }

            // This detects two code blocks placed at the same address by ORG.
            if (programMemory[programMemoryAddress] != -1) {
                ErrorMsg("Previous instruction is overwritten at address 0x" +
                                                        programMemoryAddress.ToString("X2") + ".");
            }

            programMemory[programMemoryAddress] = data;
            // The line map feeds the debug data file, which ties each program word to its source
            // line.
            prgMemLineNumber[programMemoryAddress] = lineNumber;
            ++programMemoryAddress;
        }

        /// <summary>
        /// Updates the value of a symbol in the program memory.
        /// </summary>
        /// <param name="unresolvedSymbol">The unresolved symbol.</param>
        /// <param name="value">The value of the symbol.</param>
        private void UpdateSymbolValue(UnresolvedSymbol unresolvedSymbol, Int32 value)
        {
            // The placeholder written earlier holds zero in the operand field, so the OR merge
            // gives the resolved value.
            Int32 programMemData = programMemory[unresolvedSymbol.ProgramMemoryAddress];
            // For bitSize 8 the value mask is 0xFF and the keep mask is 0xFF00. The "& 0xFFFF"
            // limits both masks to the 16-bit instruction word.
            Int32 valueBitMask = ((1 << unresolvedSymbol.BitSize) - 1) & 0xFFFF;
            Int32 keepBitMask = (~valueBitMask) & 0xFFFF;

            // Only the operand field is replaced, and opcode and register bits stay intact. For
            // example, 0xB100 patched with 0x2A becomes 0xB12A.
            programMemData = (programMemData & keepBitMask) | (value & valueBitMask);
            programMemory[unresolvedSymbol.ProgramMemoryAddress] = programMemData;
        }

        /// <summary>
        /// Writes a data memory location with a 8-bit datum.
        /// </summary>
        /// <param name="data">The value to write.</param>
        /// <exception cref="AssemblerException">
        /// The current section is not the data section or the data memory is full.
        /// </exception>
        private void WriteDataMemory(Byte data)
        {
            // DB already checks the section, so this check is a second guard for any other caller.
            if (currentSection != SectionType.Data) {
                ErrorMsg("DATA section is expected.");
            }

            if (dataMemoryAddress >= dataMemory.Length) {
                ErrorMsg("Data memory is full.");
            }

            if (dataMemory[dataMemoryAddress] != -1) {
                ErrorMsg("Previous data byte is overwritten at address 0x" +
                                                                dataMemoryAddress.ToString("X2") + ".");
            }

            // A Byte argument keeps stored values in 0..255, which the -1 sentinel relies on.
            dataMemory[dataMemoryAddress] = data;
            ++dataMemoryAddress;
        }

        /// <summary>
        /// Gets a general purpose register number (R0..R15) from the input stream.
        /// </summary>
        /// <returns>The number of the register.</returns>
        /// <exception cref="AssemblerException">
        /// Register is expected but is not presented.
        /// </exception>
        /// <exception cref="LexicalAnalyzer.LexicalAnalyzerException">
        /// A read error occurs.
        /// </exception>
        private Int32 GetRegister()
        {
            // The register's number is taken from the Keyword enum value. This assumes R0..R15 map
            // to 0..15.
            if (!lexicalAnalyzer.IsRegister) {
                if (lexicalAnalyzer.SymbolString.Length == 0) {
                    ErrorMsg("Register is expected.");
                } else {
                    ErrorMsg("Register is expected but found '" +
                                                    lexicalAnalyzer.SymbolString + "'.");
                }
            }

            // The value is read before advancing, because GetNextSymbol replaces Keyword.
            Int32 reg = (Int32)lexicalAnalyzer.Keyword;
            lexicalAnalyzer.GetNextSymbol();
            return reg;
        }

        /// <summary>
        /// Gets the value of an identifier.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <param name="bitSize">The bit size of the symbol in the program memory.</param>
        /// <param name="expectedSection">The section type where this identifier
        /// is expeced to be defined.</param>
        /// <returns>
        /// The value of the identifier if the identifier is already defined; otherwise,
        /// zero.
        /// </returns>
        /// <exception cref="AssemblerException">
        /// The specified symbol is defined but not in the expected section.
        /// </exception>
        private Int64 GetIdentifierValue(String identifier, Int32 bitSize,
                                         SectionType expectedSection)
        {
            SymbolTableItem symbol;
            Int64 value = 0;

            if (symbolTable.TryGetValue(identifier, out symbol)) {
                // SectionType.None marks DEF identifiers and "any section" requests. Either side
                // being None skips the section check.
                if (expectedSection != SectionType.None && symbol.SymbolSection != SectionType.None &&
                    symbol.SymbolSection != expectedSection)
                {
                    String expSectionStr = expectedSection.ToString().ToUpper();
                    ErrorMsg("Symbol '" + identifier + "' is expected to be in the " + expSectionStr +
                             " section.");
                }

                // A symbol found here is a backward reference, and its value is used directly
                // without a later patch.
                value = symbol.SymbolValue;
            } else {
                // An unknown name is recorded with the current programMemoryAddress as the slot to
                // patch later. This only works because every caller looks up the symbol before
                // writing the instruction, while the address still points at that instruction.
                unresolvedSymbols.Add(new UnresolvedSymbol(lineNumber, expectedSection,
                                                    programMemoryAddress, identifier, bitSize));
            }

            return value;
        }

        /// <summary>
        /// Tries to get a constant from the input stream starting with a '#' or a constant
        /// in case of bit operation verb instruction.
        /// </summary>
        /// <param name="constant">The value of the constant.</param>
        /// <param name="bitSize">The bit size of the constant.</param>
        /// <returns>
        /// <b>true</b> if an identifier or a numeric constant or a prefixed numeric constant
        /// was found at the input stream; otherwise, <b>false</b>.
        /// </returns>
        /// <exception cref="AssemblerException">
        /// The type of the found symbol is neither an identifier nor a numeric constant.
        /// </exception>
        private Boolean TryGetConstant(out Int64 constant, Int32 bitSize)
        {
            // A Constant token carries its value directly, while a Hash must be followed by a
            // name.
            if (lexicalAnalyzer.SymbolType != LexicalAnalyzer.SymbolType.Hash &&
                lexicalAnalyzer.SymbolType != LexicalAnalyzer.SymbolType.Constant)
            {
                constant = 0;
                return false;
            }

            // A numeric constant is not range-checked here. Each caller checks the range for its
            // own field.
            if (lexicalAnalyzer.SymbolType == LexicalAnalyzer.SymbolType.Constant) {
                constant = lexicalAnalyzer.SymbolValue;
            } else {
                lexicalAnalyzer.GetNextSymbol(false);
                if (lexicalAnalyzer.SymbolType != LexicalAnalyzer.SymbolType.Identifier) {
                    if (lexicalAnalyzer.SymbolString.Length == 0) {
                        ErrorMsg("Invalid identifier.");
                    } else {
                        ErrorMsg("Invalid identifier '" + lexicalAnalyzer.SymbolString + "'.");
                    }
                }

                // The section is None, so a '#name' may refer to a label of either section or to a
                // DEF identifier. An unresolved name gets patched with bitSize bits.
                constant = GetIdentifierValue(lexicalAnalyzer.SymbolString, bitSize,
                                              SectionType.None);
            }

            // Both branches leave the reader on the symbol after the constant.
            lexicalAnalyzer.GetNextSymbol();
            return true;
        }

        /// <summary>
        /// Gets a constant from the input stream starting with a '#'.
        /// </summary>
        /// <returns>The value of the constant.</returns>
        /// <param name="bitSize">The bit size of the constant.</param>
        /// <exception cref="AssemblerException">
        /// The type of the found symbol is neither an identifier nor a numeric constant.
        /// </exception>
        private Int64 GetConstant(Int32 bitSize)
        {
            Int64 constant = 0;

            // This is the mandatory form of TryGetConstant. It is used where a register is already
            // excluded and only a constant may follow.
            if (!TryGetConstant(out constant, bitSize)) {
                if (lexicalAnalyzer.SymbolString.Length == 0) {
                    ErrorMsg("Numeric constant is expected.");
                } else {
                    ErrorMsg("Numeric constant is expected but found '" +
                                                lexicalAnalyzer.SymbolString + "'.");
                }
            }
            return constant;
        }

        /// <summary>
        /// Checks whether the found symbol is a comma, or throws an exception otherwise.
        /// </summary>
        /// <exception cref="AssemblerException">
        /// The found symbol is not comma.
        /// </exception>
        /// <exception cref="LexicalAnalyzer.LexicalAnalyzerException">
        /// A read error occurs.
        /// </exception>
        private void CheckComma()
        {
            if (lexicalAnalyzer.SymbolType != LexicalAnalyzer.SymbolType.Comma) {
                ErrorMsg("',' is expected.");
            }
            lexicalAnalyzer.GetNextSymbol();
        }

        /// <summary>
        /// Checks whether the found symbol is a ')', or throws an exception otherwise.
        /// </summary>
        /// <exception cref="AssemblerException">
        /// The found symbol is not ')'.
        /// </exception>
        /// <exception cref="LexicalAnalyzer.LexicalAnalyzerException">
        /// A read error occurs.
        /// </exception>
        private void CheckRParenthesis()
        {
            if (lexicalAnalyzer.SymbolType != LexicalAnalyzer.SymbolType.RParenthesis) {
                ErrorMsg("')' is expected.");
            }
            lexicalAnalyzer.GetNextSymbol();
        }
        
        /// <summary>
        /// Assembles the opened source file.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// No source file is opened.
        /// </exception>
        public void Assemble()
        {
            // Open must have succeeded, because the loop reads from the lexer.
            if (!lexicalAnalyzer.IsOpened) {
                throw new InvalidOperationException("No assembly source file is opened.");
            }

            OnMessage("Processing the source file '" + 
                                        Path.Combine(sourceFileDir, sourceFileNameWithExt) +
                                        "'...");
            // Errors are counted per Assemble call, so NumOfErrors after the call reflects only
            // this run.
            numOfErrors = 0;

            while (true) {
                try {
                    Boolean hasLabel = false;

                    lexicalAnalyzer.GetNextSymbol();
                    currentLine = lexicalAnalyzer.CurrentLine;
                    // The line number is captured before any error can be thrown, so messages
                    // point at the line being parsed.
                    lineNumber = lexicalAnalyzer.LineNumber;

                    if (lexicalAnalyzer.SymbolType == LexicalAnalyzer.SymbolType.EndOfFile) {
                        break;
                    } else if (lexicalAnalyzer.SymbolType == LexicalAnalyzer.SymbolType.EndOfLine ||
                               lexicalAnalyzer.SymbolType == LexicalAnalyzer.SymbolType.SemiColon) {
                        // Blank lines and comment-only lines produce nothing.
                        continue;
                    }

                    if (lexicalAnalyzer.SymbolType == LexicalAnalyzer.SymbolType.Label) {
                        hasLabel = true;
                        // A label takes the address of the next item in the current section. A
                        // code label therefore points to the instruction on its own line or the
                        // following line.
                        Int32 memAddress = currentSection == SectionType.Code ?
                                           programMemoryAddress : dataMemoryAddress;

                        // The check is made before Add, because Dictionary.Add would throw
                        // ArgumentException on a duplicate. That would escape the catch blocks
                        // below.
                        if (symbolTable.ContainsKey(lexicalAnalyzer.SymbolString)) {
                            ErrorMsg("Label or identifier '" + 
                                                        lexicalAnalyzer.SymbolString + 
                                                        "' is already defined.");
                        }
                        symbolTable.Add(lexicalAnalyzer.SymbolString,
                                        new SymbolTableItem(currentSection,
                                                            LexicalAnalyzer.SymbolType.Label,
                                                            memAddress));

                        // After the label, the line may end or continue with a statement.
                        lexicalAnalyzer.GetNextSymbol();
                    }

                    if (lexicalAnalyzer.SymbolType == LexicalAnalyzer.SymbolType.EndOfLine ||
                        lexicalAnalyzer.SymbolType == LexicalAnalyzer.SymbolType.SemiColon) {
                        continue;
                    } else if (lexicalAnalyzer.SymbolType == LexicalAnalyzer.SymbolType.Keyword) {
                        switch (lexicalAnalyzer.Keyword) {
                        case LexicalAnalyzer.Keyword.DEF:
                            // DEF, ORG, CODE and DATA emit nothing at a fixed address, so a label
                            // there would have no meaning.
                            if (hasLabel) {
                                ErrorMsg("Label is not allowed before the DEF directive.");
                            }
                            ProcessDef();
                            break;
                        case LexicalAnalyzer.Keyword.ORG:
                            if (hasLabel) {
                                ErrorMsg("Label is not allowed before the ORG directive.");
                            }
                            ProcessOrg();
                            break;
	                    case LexicalAnalyzer.Keyword.CODE:
                            if (hasLabel) {
                                ErrorMsg("label is not allowed before the CODE directive.");
                            }
                            ProcessCode();
                            break;
	                    case LexicalAnalyzer.Keyword.DATA:
                            if (hasLabel) {
                                ErrorMsg("label is not allowed before the DATA directive.");
                            }
                            ProcessData();
                            break;
                        // A label before DB names the first byte that the directive emits.
                        case LexicalAnalyzer.Keyword.DB:
                            ProcessDb();
                            break;
                        case LexicalAnalyzer.Keyword.MOV:
                            ProcessMove();
                            break;
                        case LexicalAnalyzer.Keyword.ADD:
                        case LexicalAnalyzer.Keyword.ADC:
                        case LexicalAnalyzer.Keyword.SUB:
                        case LexicalAnalyzer.Keyword.SBC:
                        case LexicalAnalyzer.Keyword.CMP:
                        case LexicalAnalyzer.Keyword.AND:
                        case LexicalAnalyzer.Keyword.OR:
                        case LexicalAnalyzer.Keyword.XOR:
                        case LexicalAnalyzer.Keyword.TST:
                            ProcessArithmeticLogic();
                            break;
	                    case LexicalAnalyzer.Keyword.SWP:
                        case LexicalAnalyzer.Keyword.SL0:
                        case LexicalAnalyzer.Keyword.SL1:
                        case LexicalAnalyzer.Keyword.SR0:
                        case LexicalAnalyzer.Keyword.SR1:
                        case LexicalAnalyzer.Keyword.ASL:
                        case LexicalAnalyzer.Keyword.ASR:
                        case LexicalAnalyzer.Keyword.ROL:
                        case LexicalAnalyzer.Keyword.ROR:
                        case LexicalAnalyzer.Keyword.RLC:
                        case LexicalAnalyzer.Keyword.RRC:
                            ProcessShiftSwap();
                            break;
	                    case LexicalAnalyzer.Keyword.JMP:
                        case LexicalAnalyzer.Keyword.JZ:
                        case LexicalAnalyzer.Keyword.JNZ:
                        case LexicalAnalyzer.Keyword.JC:
                        case LexicalAnalyzer.Keyword.JNC:
                        case LexicalAnalyzer.Keyword.JN:
                        case LexicalAnalyzer.Keyword.JNN:
                        case LexicalAnalyzer.Keyword.JV:
                        case LexicalAnalyzer.Keyword.JNV:
                        case LexicalAnalyzer.Keyword.JSR:
		                case LexicalAnalyzer.Keyword.RTS:
                        case LexicalAnalyzer.Keyword.RTI:
                        case LexicalAnalyzer.Keyword.STI:
                        case LexicalAnalyzer.Keyword.CLI:
                        case LexicalAnalyzer.Keyword.NOP:
                            ProcessPrgCtrl();
		                    break;
	                    default:
                            ErrorMsg("Instruction or directive is expected but found '" +
                                                         lexicalAnalyzer.SymbolString + "'.");
                            break;
	                    }

                        // Every handler must leave the reader on the symbol after its last
                        // operand. Anything other than a comment or the end of line is then
                        // reported as trailing text.
                        if (lexicalAnalyzer.SymbolType == LexicalAnalyzer.SymbolType.SemiColon ||
                            lexicalAnalyzer.SymbolType == LexicalAnalyzer.SymbolType.EndOfLine)
                        {
                            continue;
                        }
                        if (lexicalAnalyzer.SymbolString.Length == 0) {
                            ErrorMsg("End of line is expected.");
                        }
                        else {
                            ErrorMsg("End of line is expected but found '" + 
                                                            lexicalAnalyzer.SymbolString +
                                                            "'.");
                        }
                    } else {
                        if (lexicalAnalyzer.SymbolString.Length == 0) {
                            ErrorMsg("Instruction or directive is expected.");
                        } else {
                            ErrorMsg("Instruction or directive is expected but found '" +
                                                         lexicalAnalyzer.SymbolString + "'.");
                        }
                    }
                } catch (LexicalAnalyzer.LexicalAnalyzerException e) {
                    if (OnError(e)) {
                        // Reaching MaxError stops the pass. The error count is then non-zero, so
                        // no output is produced.
                        break;
                    }
                    // After an error the rest of the line is skipped, so parsing resumes at the
                    // next line instead of reporting follow-on errors.
                    lexicalAnalyzer.ReadNextLine();
                } catch (AssemblerException e) {
                    if (OnError(e)) {
                        break;
                    }
                    lexicalAnalyzer.ReadNextLine();
                }
            }

            // If the first pass had errors, no symbol resolution or output happens, so partial
            // images are never written.
            if (numOfErrors != 0) {
                return;
            }

            // Check for undefined symbols.
            foreach (UnresolvedSymbol unresolvedSymbol in unresolvedSymbols) {
                try {
                    SymbolTableItem symbol;

                    // If unsuccessful then undefined symbol.
                    if (!symbolTable.TryGetValue(unresolvedSymbol.Name, out symbol) ||
                        symbol.SymbolType != LexicalAnalyzer.SymbolType.Label)
                    {
                        ErrorMsg(unresolvedSymbol.LineNumber,
                                 "Unresolved symbol '" + unresolvedSymbol.Name + "'.");
                    }

                    if (symbol.SymbolSection != SectionType.None && unresolvedSymbol.ExpectedSection != SectionType.None &&
                       unresolvedSymbol.ExpectedSection != symbol.SymbolSection)
                    {
                        String expSectionStr = unresolvedSymbol.ExpectedSection.ToString().ToUpper();
                        String symbolName = unresolvedSymbol.Name;
                        Int32 errLineNumber = unresolvedSymbol.LineNumber;
                        ErrorMsg(errLineNumber, "Symbol '" + symbolName 
                                 + "' is expected to be in the " + expSectionStr + 
                                 " section.");
                    }

                    // For bitSize 8 the limit is 255. Negative values are rejected as well,
                    // because the masked patch would otherwise wrap them.
                    Int64 maxValue = (1 << unresolvedSymbol.BitSize) - 1;
                    if ((symbol.SymbolValue < 0) || (symbol.SymbolValue > maxValue)) {
                        ErrorMsg(unresolvedSymbol.LineNumber, "Value is out of range.");
                    }

                    // The cast is safe only after the range check above, which keeps the value
                    // within bitSize bits.
                    UpdateSymbolValue(unresolvedSymbol, (Int32)symbol.SymbolValue);
                } catch (AssemblerException e) {
                    if (OnError(e)) {
                        break;
                    }
                    // This mirrors the main loop's recovery step. The actual error line comes from
                    // the recorded unresolved symbol, not from the reader.
                    lexicalAnalyzer.ReadNextLine();
                }
            }

            // Output files are produced only when both passes finish without any error.
            if (numOfErrors != 0) {
                return;
            }

            // Put 0 instructions to the ramaining empty locations in the program memory.
            for (Int32 i = 0; i < programMemory.Length; ++i) {
                // Negative cells are the -1 "empty" markers from Open. They become 0 so every
                // image word is a valid 16-bit value for the hex, SVF and debug writers.
                if (programMemory[i] < 0) {
                    programMemory[i] = 0;
                }
            }

            // Put 0 data bytes to the ramaining empty locations in the data memory.
            for (Int32 i = 0; i < dataMemory.Length; ++i) {
                // The same applies to data memory, so the data image contains only bytes 0..255.
                if (dataMemory[i] < 0) {
                    dataMemory[i] = 0;
                }
            } 
        
            // The list file replays the source and advances its own copies of the addresses. It
            // must run after resolution so that it prints patched instruction words.
            CreateListFile();
            CreateHexFile();
            CreateSvfFile();
            CreateDebugDataFile();
        }

        /// <summary>
        /// Processes the DEF directive. The syntax is: DEF identifier literal, eg. DEF ID 1.
        /// </summary>
        /// <exception cref="AssemblerException">
        /// Identifier or numeric constant is expected.
        /// </exception>
        private void ProcessDef()
        {
            String identifier = "";
            Int64 value = 0;

            // Syntax: DEF name number. The number must be a plain numeric literal, not an
            // identifier or a '#' constant.
            lexicalAnalyzer.GetNextSymbol(); // Ignore DEF keyword.

            // Get the identifier.
            if (lexicalAnalyzer.SymbolType == LexicalAnalyzer.SymbolType.Identifier) {
                identifier = lexicalAnalyzer.SymbolString;
            } else if (lexicalAnalyzer.SymbolString.Length == 0) {
                ErrorMsg("Identifier is expected.");
            } else {
                ErrorMsg("Identifier is expected but found '" + 
                                                lexicalAnalyzer.SymbolString + "'.");
            }

            lexicalAnalyzer.GetNextSymbol(); // Ignore identifier.

            // Get the value.
            if (lexicalAnalyzer.SymbolType == LexicalAnalyzer.SymbolType.Number) {
                value = lexicalAnalyzer.SymbolValue;
            } else if (lexicalAnalyzer.SymbolString.Length == 0) {
                ErrorMsg("Numeric constant is expected.");
            } else {
                ErrorMsg("Numeric constant is expected but found '" + 
                                                lexicalAnalyzer.SymbolString + "'.");
            }

            // DEF names and labels share one table, so a name cannot be both.
            if (symbolTable.ContainsKey(identifier)) {
                ErrorMsg("Label or identifier '" + identifier + "' is already defined.");
            }
            // SectionType.None lets the identifier be used as an operand in any section and in any
            // instruction.
            symbolTable.Add(identifier, new SymbolTableItem(SectionType.None,
                                        LexicalAnalyzer.SymbolType.Identifier, value));
            
            lexicalAnalyzer.GetNextSymbol();
        }

        /// <summary>
        /// Processes the ORG directive. The syntax is: ORG literal. It sets the address
        /// within the memory of the current section.
        /// </summary>
        /// <exception cref="AssemblerException">
        /// Numeric constant is expected or the address is out of range.
        /// </exception>
        private void ProcessOrg()
        {
            Int64 address = 0;

            lexicalAnalyzer.GetNextSymbol(); // Ignore ORG keyword.

            // Get the address.
            if (lexicalAnalyzer.SymbolType == LexicalAnalyzer.SymbolType.Number) {
                address = lexicalAnalyzer.SymbolValue;
            } else if (lexicalAnalyzer.SymbolString.Length == 0) {
                ErrorMsg("Numeric constant is expected.");
            } else {
                ErrorMsg("Numeric constant is expected but found '" + 
                                                lexicalAnalyzer.SymbolString + "'.");
            }

            // ORG moves only the current section's address, so it has to follow the CODE or DATA
            // directive it belongs to.
            if (currentSection == SectionType.Code) {
                // A valid address is 0..Length-1. With the default 256-byte program memory, ORG
                // 0x100 is rejected.
                if ((address < 0) || (address >= programMemory.Length)) {
                    ErrorMsg("Program memory address is out of range.");
                }
                // The cast is safe after the range check above.
                programMemoryAddress = (Int32)address;
            } else {
                if ((address < 0) || (address >= dataMemory.Length)) {
                    ErrorMsg("Data memory address is out of range.");
                }
                dataMemoryAddress = (Int32)address;
            }

            lexicalAnalyzer.GetNextSymbol();
        }

        /// <summary>
        /// Processes the CODE directive. The syntax is: CODE.
        /// </summary>
        private void ProcessCode()
        {
            currentSection = SectionType.Code;
            lexicalAnalyzer.GetNextSymbol();
        }

        /// <summary>
        /// Processes the DATA directive. The syntax is: DATA.
        /// </summary>
        private void ProcessData()
        {
            currentSection = SectionType.Data;
            lexicalAnalyzer.GetNextSymbol();
        }

        /// <summary>
        /// Processes the DB directive. The syntax is:
        /// DB literal|string-literal [, literal|string-literal].
        /// </summary>
        /// <exception cref="AssemblerException">
        /// The DB directive is out of the data section or
        /// numeric constant or string is expected or
        /// numeric constant is too large.
        /// </exception>
        private void ProcessDb()
        {
            // This check comes before any byte is written, so a DB outside DATA fails as a whole.
            if (currentSection != SectionType.Data) {
                ErrorMsg("DATA section is expected.");
            }

            lexicalAnalyzer.GetNextSymbol(); // Ignore DB keyword.

            while (true) {
                if (lexicalAnalyzer.SymbolType != LexicalAnalyzer.SymbolType.Number &&
                    lexicalAnalyzer.SymbolType != LexicalAnalyzer.SymbolType.String )
                {
                    if (lexicalAnalyzer.SymbolString.Length == 0) {
                        ErrorMsg("Numeric constant or string is expected.");
                    }
                    else {
                        ErrorMsg("Numeric constant or string is expected but found '" + 
                                                        lexicalAnalyzer.SymbolString + "'.");
                    }
                }

                if (lexicalAnalyzer.SymbolType == LexicalAnalyzer.SymbolType.Number) {
                    Int64 literalValue = lexicalAnalyzer.SymbolValue;
                    // Each numeric item must fit one byte. For example, DB 256 is rejected.
                    if (literalValue < 0 || literalValue > Byte.MaxValue) {
                        ErrorMsg("numeric constant is out of range.");
                    }

                    WriteDataMemory((Byte)literalValue);
                } else { // Type is string.
                    String str = lexicalAnalyzer.SymbolString;
                    for (Int32 i = 0; i < str.Length; ++i) {
                        // Each character becomes one byte, and the cast keeps only the low 8 bits
                        // of the UTF-16 code unit.
                        WriteDataMemory((Byte)str[i]);
                    }
                }

                lexicalAnalyzer.GetNextSymbol();
                // Break and return both end the directive. In either case the reader is left on
                // the comment or the end of line, which the main loop expects.
                if (lexicalAnalyzer.SymbolType == LexicalAnalyzer.SymbolType.SemiColon) {
                    break;
                } else if (lexicalAnalyzer.SymbolType == LexicalAnalyzer.SymbolType.EndOfLine) {
                    return;
                }
                // Items must be separated by commas.
                CheckComma();
            }
        }

        /// <summary>
        /// Processes the MOV instruction (verb instruction).
        /// </summary>
        private void ProcessMove()
        {
            lexicalAnalyzer.GetNextSymbol(); // Ignore the MOV verb.

            // MOVE an immediate or a memory cell to a register.
            if (lexicalAnalyzer.SymbolType == LexicalAnalyzer.SymbolType.Number ||
                lexicalAnalyzer.SymbolType == LexicalAnalyzer.SymbolType.Identifier)
            {
                Int64 dataMemAddress;
                Int32 rX;

                if (lexicalAnalyzer.SymbolType == LexicalAnalyzer.SymbolType.Number) {
                    dataMemAddress = lexicalAnalyzer.SymbolValue;
                } else { // Identifier
                    // A named address must be a DATA label or a DEF identifier. If it is
                    // unresolved, its low 8 bits are patched later.
                    dataMemAddress = GetIdentifierValue(lexicalAnalyzer.SymbolString, 8,
                                                        SectionType.Data);
                }

                lexicalAnalyzer.GetNextSymbol();
                CheckComma();
                rX = GetRegister();

                // Type A has only 8 address bits, so addresses above 255 cannot be encoded,
                // whatever the configured data memory size.
                if ((dataMemAddress < 0) || (dataMemAddress > 255)) {
                    ErrorMsg("Data memory address is out of range.");
                }

                WriteProgramMemory(true, Opcode.STORE, rX, (Int32)dataMemAddress);
                return;
            }

            // MOVE a data memory cell referenced by a register to another register.
            if (lexicalAnalyzer.SymbolType == LexicalAnalyzer.SymbolType.LParenthesis) {
                Int32 rX, rY;

                lexicalAnalyzer.GetNextSymbol();
                rY = GetRegister();
                CheckRParenthesis();
                CheckComma();
                rX = GetRegister();

                // The base register goes into the low nibble of the type B form.
                WriteProgramMemory(false, Opcode.STORE, rX, rY);
                return;
            }

            {
                Int64 dataMemAddress;
                Int32 rX, rY;

                // MOVE a register to another register or to an immediate or
                // to a memory cell.
                rX = GetRegister();
                CheckComma();

                // MOVE a register to an immediate or to a memory cell.
                if (lexicalAnalyzer.SymbolType == LexicalAnalyzer.SymbolType.Number ||
                    lexicalAnalyzer.SymbolType == LexicalAnalyzer.SymbolType.Identifier)
                {
                    if (lexicalAnalyzer.SymbolType == LexicalAnalyzer.SymbolType.Number) {
                        dataMemAddress = lexicalAnalyzer.SymbolValue;
                    } else { // Identifier
                        dataMemAddress = GetIdentifierValue(lexicalAnalyzer.SymbolString, 8,
                                                            SectionType.Data);
                    }
                    lexicalAnalyzer.GetNextSymbol();
    
                    if (dataMemAddress < 0 || dataMemAddress > 255) {
                        ErrorMsg("Data memory address is out of range.");
                    }

                    WriteProgramMemory(true, Opcode.LOAD, rX, (Int32)dataMemAddress);
                    return;
                }

                // The syntax "MOV rX, (rY)" loads indirectly through rY.
                if (lexicalAnalyzer.SymbolType == LexicalAnalyzer.SymbolType.LParenthesis) {
                    lexicalAnalyzer.GetNextSymbol();
                    rY = GetRegister();
                    CheckRParenthesis();

                    WriteProgramMemory(false, Opcode.LOAD, rX, rY);
                    return;
                }

                // MOVE a constant or a register to a register.
                if (TryGetConstant(out dataMemAddress, 8)) {
                    // The immediate form holds 8 bits, so only 0..255 is accepted.
                    if (dataMemAddress < 0 || dataMemAddress > 255) {
                        ErrorMsg("Numeric constant is out of range.");
                    }

                    WriteProgramMemory(true, Opcode.MOVE, rX, (Int32)dataMemAddress);
                    return;
                }

                // The fallback is the register-to-register MOVE. A non-register operand is
                // reported by GetRegister.
                rY = GetRegister();

                WriteProgramMemory(false, Opcode.MOVE, rX, rY);
            }
        }

        /// <summary>
        /// Processes the arithmetic and logic group instructions (verb instructions).
        /// </summary>
        private void ProcessArithmeticLogic()
        {
            Int64 operand;
            Boolean isTypeA = false;
	        LexicalAnalyzer.Keyword verb = lexicalAnalyzer.Keyword;
            // ADD has no case below, so the ADD default stays.
            Opcode opcode = Opcode.ADD;
	       
            lexicalAnalyzer.GetNextSymbol(); // Ignore the verb.
	        int rX = GetRegister();
            CheckComma();

	        // A keyword operand is taken as the second register. If it is not a register,
	        // GetRegister reports the error.
	        if (lexicalAnalyzer.SymbolType == LexicalAnalyzer.SymbolType.Keyword) {
		        operand = GetRegister();
		        isTypeA = false;
	        } else {
		        // Otherwise a constant is required. If it is unresolved, its low 8 bits are
		        // patched later.
		        operand = GetConstant(8);
		        isTypeA = true;

                // Only 0..255 fits the immediate field.
                if (operand < 0 || operand > 255) {
			        ErrorMsg("Numeric constant is out of range.");
		        }
	        }

	        switch (verb) {
	        case LexicalAnalyzer.Keyword.ADC:
		        opcode = Opcode.ADC;
		        break;
	        case LexicalAnalyzer.Keyword.SUB:
		        opcode = Opcode.SUB;
		        break;
	        case LexicalAnalyzer.Keyword.SBC:
		        opcode = Opcode.SBC;
		        break;
	        case LexicalAnalyzer.Keyword.CMP:
		        opcode = Opcode.CMP;
		        break;
	        case LexicalAnalyzer.Keyword.AND:
		        opcode = Opcode.AND;
		        break;
	        case LexicalAnalyzer.Keyword.OR:
		        opcode = Opcode.OR;
		        break;
	        case LexicalAnalyzer.Keyword.XOR:
		        opcode = Opcode.XOR;
		        break;
	        case LexicalAnalyzer.Keyword.TST:
		        opcode = Opcode.TST;
		        break;
	        }

            WriteProgramMemory(isTypeA, opcode, rX, (Int32)operand);
        }

        /// <summary>
        /// Processes the shift group instructions and the SWP instruction.
        /// </summary>
        private void ProcessShiftSwap()
        {
	        LexicalAnalyzer.Keyword instr = lexicalAnalyzer.Keyword;

	        lexicalAnalyzer.GetNextSymbol(); // Ignore the verb.
	        int rX = GetRegister();

	        switch (instr) {
	        case LexicalAnalyzer.Keyword.SWP:
		        // SWP uses the type A form with a zero operand. For R4 this gives 0x7400, which
		        // keeps it apart from the shifts below.
		        WriteProgramMemory(true, Opcode.SHIFT, rX, 0);
		        return;
	        case LexicalAnalyzer.Keyword.SL0:
		        // Shifts use the type B form, with the shift kind in the low nibble. For example,
		        // ROR R2 gives 0xF273.
		        WriteProgramMemory(false, Opcode.SHIFT, rX, (Int32)ShiftType.SL0);
		        return;
	        case LexicalAnalyzer.Keyword.SL1:
		        WriteProgramMemory(false, Opcode.SHIFT, rX, (Int32)ShiftType.SL1);
		        return;
	        case LexicalAnalyzer.Keyword.SR0:
		        WriteProgramMemory(false, Opcode.SHIFT, rX, (Int32)ShiftType.SR0);
		        return;
	        case LexicalAnalyzer.Keyword.SR1:
		        WriteProgramMemory(false, Opcode.SHIFT, rX, (Int32)ShiftType.SR1);
		        return;
	        case LexicalAnalyzer.Keyword.ASL:
		        WriteProgramMemory(false, Opcode.SHIFT, rX, (Int32)ShiftType.ASL);
		        return;
	        case LexicalAnalyzer.Keyword.ASR:
		        WriteProgramMemory(false, Opcode.SHIFT, rX, (Int32)ShiftType.ASR);
		        return;
	        case LexicalAnalyzer.Keyword.ROL:
		        WriteProgramMemory(false, Opcode.SHIFT, rX, (Int32)ShiftType.ROL);
		        return;
	        case LexicalAnalyzer.Keyword.ROR:
		        WriteProgramMemory(false, Opcode.SHIFT, rX, (Int32)ShiftType.ROR);
		        return;
	        case LexicalAnalyzer.Keyword.RLC:
		        WriteProgramMemory(false, Opcode.SHIFT, rX, (Int32)ShiftType.RLC);
		        return;
	        case LexicalAnalyzer.Keyword.RRC:
		        WriteProgramMemory(false, Opcode.SHIFT, rX, (Int32)ShiftType.RRC);
		        return;
	        }
        }

        /// <summary>
        /// Processes the program control type instructions.
        /// </summary>
        /// <exception cref="AssemblerException">
        /// Label or identifier is expected as operand, or
        /// the target address is out of the program memory range.
        /// </exception>
        private void ProcessPrgCtrl()
        {
    	    // Program control instructions put their condition or kind in the rX field. For
    	    // example, JZ 0x20 gives 0xB120.
    	    Opcode opcode = Opcode.PRG_CTRL;
            PrgCtrlType prgCtrlType = PrgCtrlType.JMP;
            // Direct targets use the type A form, and "(rY)" switches to type B.
            Boolean isTypeA = true;
            Boolean needsOperand = true;
            // Operand-less instructions keep 0, which also passes the range check below.
            Int64 data = 0;

            switch (lexicalAnalyzer.Keyword) {
            case LexicalAnalyzer.Keyword.JZ: 
                prgCtrlType = PrgCtrlType.JZ;
                break;
    	    case LexicalAnalyzer.Keyword.JNZ: 
                prgCtrlType = PrgCtrlType.JNZ;
                break;
            case LexicalAnalyzer.Keyword.JC:
                prgCtrlType = PrgCtrlType.JC;
                break;
	        case LexicalAnalyzer.Keyword.JNC:
                prgCtrlType = PrgCtrlType.JNC;
                break;
	        case LexicalAnalyzer.Keyword.JN:
                prgCtrlType = PrgCtrlType.JN;
                break;
	        case LexicalAnalyzer.Keyword.JNN:
                prgCtrlType = PrgCtrlType.JNN;
                break;
	        case LexicalAnalyzer.Keyword.JV:
                prgCtrlType = PrgCtrlType.JV;
                break;
	        case LexicalAnalyzer.Keyword.JNV:
                prgCtrlType = PrgCtrlType.JNV;
                break;
	        case LexicalAnalyzer.Keyword.JSR:
                prgCtrlType = PrgCtrlType.JSR;
                break;
	        case LexicalAnalyzer.Keyword.RTS:
                prgCtrlType = PrgCtrlType.RTS;
                needsOperand = false;
                break;
            case LexicalAnalyzer.Keyword.RTI:
                prgCtrlType = PrgCtrlType.RTI;
                needsOperand = false;
                break;
            case LexicalAnalyzer.Keyword.CLI:
                prgCtrlType = PrgCtrlType.CLI;
                needsOperand = false;
                break;
            case LexicalAnalyzer.Keyword.STI:
                prgCtrlType = PrgCtrlType.STI;
                needsOperand = false;
                break;
            case LexicalAnalyzer.Keyword.NOP:
                // NOP keeps prgCtrlType JMP (0), so its word is 0xE000.
                opcode = Opcode.NOP;
                needsOperand = false;
                break;
	        case LexicalAnalyzer.Keyword.JMP:
	        default: // No other way.
                break;
    	    }

    	    lexicalAnalyzer.GetNextSymbol(); // Ignore the verb.
    	    // The loop runs at most once. It is used only so that break can leave after one
    	    // operand form has matched.
    	    while (needsOperand) {
                if (lexicalAnalyzer.SymbolType == LexicalAnalyzer.SymbolType.LParenthesis) {
                    lexicalAnalyzer.GetNextSymbol();
                    // An indirect jump through a register gives 0..15, which is always inside the
                    // program range check below.
                    data = GetRegister();
                    CheckRParenthesis();
                    isTypeA = false;
                    break;
                }

                if (lexicalAnalyzer.SymbolType == LexicalAnalyzer.SymbolType.Number) {
                    data = lexicalAnalyzer.SymbolValue;
                    lexicalAnalyzer.GetNextSymbol();
                    break;
                }

                if (lexicalAnalyzer.SymbolType == LexicalAnalyzer.SymbolType.Identifier) {
                    SymbolTableItem symbol;

                    if (symbolTable.TryGetValue(lexicalAnalyzer.SymbolString, out symbol)) {
                        // A jump target must be a CODE label or a DEF identifier, never a DATA
                        // label.
                        if (symbol.SymbolSection != SectionType.None && symbol.SymbolSection != SectionType.Code) {
                            ErrorMsg("Symbol '" + lexicalAnalyzer.SymbolString +
                                     "' is expected to be in the CODE section.");
                        }

                        data = symbol.SymbolValue;
                    } else {
                        // Unresolved targets are patched with 8 bits, so forward jumps can only
                        // reach addresses 0..255.
                        unresolvedSymbols.Add(new UnresolvedSymbol(lineNumber, SectionType.Code,
                                                programMemoryAddress, 
                                                lexicalAnalyzer.SymbolString, 8));
                    }

                    lexicalAnalyzer.GetNextSymbol();
                    break;
                }

                if (lexicalAnalyzer.SymbolString.Length == 0) {
                    ErrorMsg("Label or identifier is expeced.");
                } else {
                    ErrorMsg("Label or identifier is expected but found '" +
                                                 lexicalAnalyzer.SymbolString + "'.");
                }
                lexicalAnalyzer.GetNextSymbol();
                break;
            }

            // A direct target must lie within program memory. Unresolved targets are still 0 at
            // this point, so they pass this check and are range-checked during resolution.
            if ((data < 0) || (data >= programMemory.Length)) {
                ErrorMsg("Program memory address is out of range.");
            }

            WriteProgramMemory(isTypeA, opcode, (Int32)prgCtrlType, (Int32)data);
        }

        /// <summary>
        /// Writes a 16-bit instruction to the program memory.
        /// </summary>
        /// <param name="isTypeA">The instruction format is type A (B otherwise).</param>
        /// <param name="opcode">The opcode of the instruction.</param>
        /// <param name="rX">The number of the X general purpose register.</param>
        /// <param name="rY_imm8">The number of the Y general purpose register or
        /// 8-bit immediate value.</param>
        private void WriteProgramMemory(Boolean isTypeA, Opcode opcode, Int32 rX, Int32 rY_imm8)
        {
            Int32 instruction;

            // Type A packs opcode, rX and an 8-bit immediate or address as OOOO XXXX IIIIIIII. For
            // example, MOVE (0xC) with R3 and 0x42 gives 0xC342.
            if (isTypeA) {
                instruction = (((Int32)opcode << 12) & 0xF000) |
                              ((rX << 8) & 0xF00) | (rY_imm8 & 0xFF);
            } else {
                // Type B always starts with the 0xF prefix, and the real opcode moves into bits
                // 7..4 so a second register fits in the low nibble. For example, ADD (0x0) with R3
                // and R5 gives 0xF305. Values wider than their field are masked silently, so
                // callers range-check first.
                instruction = (((Int32)Opcode.REG_OP_PREFIX << 12) & 0xF000) |
                              ((rX << 8) & 0xF00) |
                              (((Int32)opcode << 4) & 0xF0) |
                              (rY_imm8 & 0xF);
            }

            WriteProgramMemory(instruction);
        }

        /// <summary>
        /// Gets or sets a directory where the output files are created.
        /// </summary>
        public String OutputFilesDir
        {
            get { return outputFilesDir; }
            set {
                // A null directory would make Path.Combine throw when the files are written.
                if (value == null) {
                    throw new ArgumentNullException("OutputFilesDir");
                }
                outputFilesDir = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the assembler should create the list file.
        /// </summary>
        public Boolean GenerateListFile
        {
            get { return generateListFile; }
            set { generateListFile = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the assembler should create the hex files.
        /// </summary>
        public Boolean GenerateHexFiles
        {
            get { return generateHexFiles; }
            set { generateHexFiles = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the assembler should create the svf file.
        /// </summary>
        public Boolean GenerateSvfFile
        {
            get { return generateSvfFile; }
            set { generateSvfFile = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the SVF must release the processor from
        /// the breaking state.
        /// </summary>
        public Boolean SvfReleaseFromBreak
        {
            get { return svfReleaseFromBreak; }
            set { svfReleaseFromBreak = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the assembler should create the debug
        /// data file.
        /// </summary>
        public Boolean GenerateDebugDataFile
        {
            get { return generateDebugDataFile; }
            set { generateDebugDataFile = value; }
        }

        /// <summary>
        /// Represents the title text of the list file.
        /// </summary>
        private String listFileTitleText = "";

        /// <summary>
        /// Gets or sets the title text of the list file. The default value contains
        /// the current version number of the assembler.
        /// </summary>
        public String ListFileTitleText
        {
            get { return listFileTitleText; }
            set {
                if (value == null) {
                    throw new ArgumentNullException("ListFileTitleText");
                }
                listFileTitleText = value;
            }
        }

        /// <summary>
        /// Represents the copyright text of the list file.
        /// </summary>
        private String listFileCopyrightText = "";

        /// <summary>
        /// Gets or sets the copyright text of the list file.
        /// </summary>
        public String ListFileCopyrightText
        {
            get { return listFileCopyrightText; }
            set {
                if (value == null) {
                    throw new ArgumentNullException("ListFileCopyrightText");
                }
                listFileCopyrightText = value;
            }
        }

        /// <summary>
        /// Holds the user specified output directory to save the generated output files.
        /// </summary>
        private String outputFilesDir = "";

        /// <summary>
        /// Generates the list file.
        /// </summary>
        private void CreateListFile()
        {
            if (!generateListFile) {
                return;
            }

            OnMessage("Generating the LST file...");

            // Get the length of the longest identifier and label.
            Int32 maxNameLength = 0, maxIdentLength = 0, maxLabelLength = 0;
            foreach (String name in symbolTable.Keys) {
                SymbolTableItem symbol = symbolTable[name];
                if (name.Length > maxNameLength) {
                    maxNameLength = name.Length;
                }

                if (symbol.SymbolType == LexicalAnalyzer.SymbolType.Identifier &&
                    name.Length > maxIdentLength)
                {
                    maxIdentLength = name.Length;
                }

                if (symbol.SymbolType == LexicalAnalyzer.SymbolType.Label &&
                    name.Length > maxLabelLength)
                {
                    maxLabelLength = name.Length;
                }
            }

            // Column widths of the list file.
            const Int32 addrColumnWidth = 8;
            const Int32 instrColumnWidth = 8;
            const Int32 addrInstrColumnEnd = addrColumnWidth + instrColumnWidth;
            const Int32 instrIndent = 4;
            const Int32 operatorColumnWidth = 8;
            // The DEF name column is one space wider than the longest DEF name.
            Int32 identColumnWidth = maxIdentLength + 1;
            Int32 identLineLength = addrInstrColumnEnd + instrIndent + operatorColumnWidth +
                                    6 + maxIdentLength + 4;
            Int32 labelLineLength = addrInstrColumnEnd + instrIndent + operatorColumnWidth +
                                    6 + maxLabelLength + 4;
            Int32 defLineLength = addrInstrColumnEnd + operatorColumnWidth +
                                  identColumnWidth + 4;
            // This is the fixed minimum column for comments when every name is short.
            Int32 commentStart = addrInstrColumnEnd + instrIndent + operatorColumnWidth + 14;

            // Determine the longest line which is not a comment.
            Int32 maxUncommentedLineLength = Math.Max(commentStart, Math.Max(identLineLength,
                                             Math.Max(labelLineLength, defLineLength))) + 1;

            // Round up to a multiple of 4; the comments start at this column.
            maxUncommentedLineLength = (maxUncommentedLineLength + 3) / 4;
            maxUncommentedLineLength *= 4;

            // Open the output file.
            String fileName = Path.Combine(outputFilesDir, sourceFileName + ".lst");
            // Encoding.Default writes the listing in the system ANSI code page.
            using (StreamWriter output = new StreamWriter(fileName, false,
                                                        Encoding.Default))
            {
                // Write the headers.
                output.WriteLine(listFileTitleText + " list file");
                output.WriteLine(listFileCopyrightText);
                output.WriteLine("Source file: " + sourceFileNameWithExt);
                output.WriteLine("Created on : " + DateTime.Now.ToString());
                output.WriteLine();
                output.WriteLine("S Addr  Instr   Source code");
                // The separator covers the address and instruction columns plus 80 source columns.
                for (Int32 i = 0; i < addrInstrColumnEnd + 80; ++i) {
                    output.Write("-");
                }
                output.WriteLine();

                // Rewind the file to the begin.
                lexicalAnalyzer.ResetFilePointer();

                // Reset the section and the addresses.
                currentSection = SectionType.Code;
                programMemoryAddress = 0; // Start at program memory address zero.
		        dataMemoryAddress = 0;

                while (true) {
                    Int32 length = 0;

                    lexicalAnalyzer.GetNextSymbol();

                    if (lexicalAnalyzer.SymbolType == LexicalAnalyzer.SymbolType.EndOfFile) {
                        break;
                    }

                    // Empty line: go on.
                    if (lexicalAnalyzer.SymbolType == LexicalAnalyzer.SymbolType.EndOfLine) {
                        output.WriteLine();
                        continue;
                    }

                    // Comment line.
                    if (lexicalAnalyzer.SymbolType == LexicalAnalyzer.SymbolType.SemiColon) {
                        Int32 lineLength = addrInstrColumnEnd;

                        // Compute the space beginning of the comment.
                        Int32 commentSpaces = 0;
                        String line = lexicalAnalyzer.CurrentLine;
                        // Counts the characters before ';' to decide how far the comment was
                        // indented in the source.
                        for (Int32 i = 0; i < line.Length; ++i) {
                            if (line[i] == ';') {
                                break;
                            }
                            ++commentSpaces;
                        }

                        if (commentSpaces > 0) {
                            // Comments with little indentation follow the instruction indent, and
                            // deeper ones move to the comment column.
                            if (commentSpaces <= instrIndent) {
                                // Indent the comment like the source code.
                                lineLength += instrIndent;
                            } else {
                                // Align the comment to the comment column.
                                lineLength = maxUncommentedLineLength;
                            }
                        }

                        for (Int32 i = 0; i < lineLength; ++i) {
                            output.Write(" ");
                        }
                        output.Write(lexicalAnalyzer.SymbolString); // The comment.
                        output.WriteLine(); // A line is completed.
                        continue;
                    }

                    if (lexicalAnalyzer.SymbolType == LexicalAnalyzer.SymbolType.Label) {
                        String section = 
                            currentSection == SectionType.Code ? "C " : "D ";
		                Int32 address =
                            currentSection == SectionType.Code ? programMemoryAddress
                            : dataMemoryAddress;
                        String labelStr = lexicalAnalyzer.SymbolString + ":";

                        output.Write(section);
                        output.Write(address.ToString("X2"));

                        // Fill the ramaining empty space of the address and the instruction.
		                for (Int32 j = 0; j < addrInstrColumnEnd - 4; ++j) {
                            output.Write(" ");
                        }

                        // Write the label.
                        output.Write(labelStr);

                        lexicalAnalyzer.GetNextSymbol();

                        if (lexicalAnalyzer.SymbolType == LexicalAnalyzer.SymbolType.SemiColon)
                        {
                            // A comment after a label starts at the common comment column.
                            for (Int32 k = maxUncommentedLineLength - addrInstrColumnEnd -
                                        labelStr.Length, i = 0;
                                 i < k; ++i)
                            {
                                output.Write(" ");
                            }
                            output.Write(lexicalAnalyzer.SymbolString); // The comment.
                            output.WriteLine(); // A line is completed.
                            continue;
                        } else {
                            output.WriteLine(); // A line is completed.
                            // A label alone on its line is done. Otherwise the statement after it
                            // is listed on the next output line.
                            if (lexicalAnalyzer.SymbolType == LexicalAnalyzer.SymbolType.EndOfLine) {
                                continue;
                            }
                        }
                    }

                    Boolean isDef = false;
                    Boolean isOrg = false;
                    String addressFormat = "X2";

                    while (true) {
                        Int32 k = 0;
                        Boolean hasSectors = false, hasInstruction = false;
                        String hexStr;

                        switch (lexicalAnalyzer.SymbolType) {
                        case LexicalAnalyzer.SymbolType.Keyword:
                            switch (lexicalAnalyzer.Keyword) {
                            case LexicalAnalyzer.Keyword.DEF:
                                isDef = true;
                                break;
                            case LexicalAnalyzer.Keyword.ORG:
                                isOrg = true;
                                addressFormat = "X2";
                                break;
                            case LexicalAnalyzer.Keyword.CODE:
                                currentSection = SectionType.Code;
                                break;
                            case LexicalAnalyzer.Keyword.DATA:
                                currentSection = SectionType.Data;
                                break;
                            case LexicalAnalyzer.Keyword.DB:
                                hasSectors = true;
                                break;
                            default:
                                // Only instructions occupy a program word. Directives other than
                                // DB take no address column.
                                hasSectors = lexicalAnalyzer.IsInstruction;
                                hasInstruction = lexicalAnalyzer.IsInstruction;
                                break;
                            }
                                                                            
                            if (hasSectors) {
                                String section =
                                    currentSection == SectionType.Code ? "C " : "D ";
		                        Int32 address =
                                    currentSection == SectionType.Code ? programMemoryAddress
                                    : dataMemoryAddress;
                                output.Write(section);
                                output.Write(address.ToString("X2"));

                                for (Int32 i = 0; i < addrColumnWidth - 4; ++i) {
                                    output.Write(" ");
                                }
                                // length tracks the printed width, so a trailing comment can be
                                // padded to the comment column.
                                length += addrColumnWidth;
                            } else {
                                if (lexicalAnalyzer.IsInstruction ||
                                    lexicalAnalyzer.IsDirective)
                                {
                                    for (Int32 i = 0; i < addrColumnWidth; ++i) {
                                        output.Write(" ");
                                    }
                                    length += addrColumnWidth;
                                }
                            }

                            if (hasInstruction) {
                                // The word at the replayed address is the final, patched
                                // instruction. Advancing here mirrors the single word that
                                // WriteProgramMemory stored.
                                output.Write(programMemory[programMemoryAddress].ToString("X4"));
                                ++programMemoryAddress;

                                for (Int32 j = 0; j < instrColumnWidth - 4; ++j) {
                                    output.Write(" ");
                                }
                                length += instrColumnWidth;
                            } else {
                                if (lexicalAnalyzer.IsInstruction ||
                                    lexicalAnalyzer.IsDirective)
                                {
                                    for (Int32 j = 0; j < instrColumnWidth; ++j) {
                                        output.Write(" ");
                                    }
                                    length += instrColumnWidth;
                                }
                            }

                            if (!isDef) {
                                if (lexicalAnalyzer.IsInstruction || 
                                    lexicalAnalyzer.IsDirective)
                                {
                                    for (Int32 j = 0; j < instrIndent; ++j) {
                                        output.Write(" ");
                                    }
                                    length += instrIndent;
                                }
                            }

                            // Directives are listed in upper case and instructions and registers
                            // in lower case, whatever case the source uses.
                            output.Write(lexicalAnalyzer.IsDirective ?
                                         lexicalAnalyzer.SymbolString.ToUpper() :
                                         lexicalAnalyzer.SymbolString.ToLower());
                            length += lexicalAnalyzer.SymbolString.Length;

                            if (isDef) {
                                output.Write(" ");
                                ++length;
                            } else {
                                if (!lexicalAnalyzer.IsInstruction &&
                                    !lexicalAnalyzer.IsDirective)
                                {
                                    break;
                                }

                                // This pads the mnemonic to the operator column. A mnemonic of 8
                                // or more characters gets no padding.
                                k = operatorColumnWidth - lexicalAnalyzer.SymbolString.Length;
                                for (Int32 j = 0; j < k; ++j) {
                                    output.Write(" ");
                                }
                                length += k;
                            }
                            break;
                        case LexicalAnalyzer.SymbolType.Identifier:
                            output.Write(lexicalAnalyzer.SymbolString);
                            length += lexicalAnalyzer.SymbolString.Length;
                                            
                            if (!isDef) {
                                // Every identifier reached here was resolved in the first pass, so
                                // this lookup always finds it.
                                hexStr = symbolTable[lexicalAnalyzer.SymbolString].
                                            SymbolValue.ToString(addressFormat);
                                output.Write("[");
                                output.Write(hexStr);
                                output.Write("]");
                                length += 2 + hexStr.Length;
                            } else {
                                k = identColumnWidth - lexicalAnalyzer.SymbolString.Length;
                                for (Int32 i = 0; i < k; ++i) {
                                    output.Write(" ");
                                }
                                length += k;
                            }
                            break;
                        case LexicalAnalyzer.SymbolType.Number:
                            {
                                hexStr = lexicalAnalyzer.SymbolValue.ToString(addressFormat);
                                output.Write("0x");
                                output.Write(hexStr);
                                length += 2 + hexStr.Length;
                    
                                // The ORG operand moves the replayed address, just as ProcessOrg
                                // did.
                                if (isOrg) {
                                    if (currentSection == SectionType.Code) {
                                        programMemoryAddress = (
                                            Int32)lexicalAnalyzer.SymbolValue;
                                    } else {
                                        dataMemoryAddress = (Int32)lexicalAnalyzer.SymbolValue;
                                    }
                                } else if (currentSection == SectionType.Data && !isDef) {
                                    ++dataMemoryAddress;
                                }
                            }
                            break;
                        case LexicalAnalyzer.SymbolType.Constant:
                            hexStr = lexicalAnalyzer.SymbolValue.ToString(addressFormat);
                            output.Write("#0x");
                            output.Write(hexStr);
                            length += 3 + hexStr.Length;
                            break;
                        case LexicalAnalyzer.SymbolType.String:
                            output.Write("\"");
                            output.Write(lexicalAnalyzer.OriginalString);
                            output.Write("\"");
                            length += lexicalAnalyzer.SymbolString.Length + 2;
                            /* One character in the source code lists as one data byte
                             * (except the escaped characters). */
                            if (currentSection == SectionType.Data) {
                                // The decoded string length equals the number of bytes emitted,
                                // even when the source used escapes.
                                dataMemoryAddress += lexicalAnalyzer.SymbolString.Length;
                            }
                            break;
                        case LexicalAnalyzer.SymbolType.SemiColon:
                            // A trailing comment is padded out to the common comment column. If
                            // the code part is already wider, the comment follows it directly.
                            k = maxUncommentedLineLength - length;
                            for (Int32 i = 0; i < k; ++i) {
                                output.Write(" ");
                            }
                            output.Write(lexicalAnalyzer.SymbolString);
                            break;
                        case LexicalAnalyzer.SymbolType.Comma:
                            output.Write(", "); // Replace the ',' to ', '
                            length += 2;
                            break;
                        case LexicalAnalyzer.SymbolType.EndOfLine:
                            break;
                        case LexicalAnalyzer.SymbolType.EndOfFile:
                            break; // Stop the inner loop.
                        default:
                            output.Write(lexicalAnalyzer.SymbolString);
                            length += lexicalAnalyzer.SymbolString.Length;
                            break;
                        }

                        if (lexicalAnalyzer.SymbolType ==
                                LexicalAnalyzer.SymbolType.EndOfFile ||
                            lexicalAnalyzer.SymbolType == LexicalAnalyzer.SymbolType.EndOfLine ||
                            lexicalAnalyzer.SymbolType == LexicalAnalyzer.SymbolType.SemiColon)
                        {
                            output.WriteLine(); // Write the end of line.
                            break; // End of the inner loop.
                        }

                        lexicalAnalyzer.GetNextSymbol();
                    }
                }
            }
        }

        /// <summary>
        /// Creates the hex files.
        /// </summary>
        private void CreateHexFile()
        {
            if (!generateHexFiles) {
                return;
            }

            OnMessage("Generating the HEX files...");

            // Generate the code hex file.
            String filename = Path.Combine(outputFilesDir, sourceFileName + ".code.hex");
            using (StreamWriter output = new StreamWriter(filename, false,
                                                            Encoding.ASCII))
            {
                for (Int32 i = 0; i < programMemory.Length; ++i) {
                    // One 4-digit word per line, for every location including the zero-filled
                    // ones.
                    output.WriteLine(programMemory[i].ToString("X4"));
                }
            }

            // Generate the data hex file.
            filename = Path.Combine(outputFilesDir, sourceFileName + ".data.hex");
            using (StreamWriter output = new StreamWriter(filename, false,
                                                            Encoding.ASCII))
            {
                for (Int32 i = 0; i < dataMemory.Length; ++i) {
                    // One 2-digit byte per line, so the file has exactly dataMemory.Length lines.
                    output.WriteLine(dataMemory[i].ToString("X2"));
                }
            }
        }

        /// <summary>
        /// Creates the serial vector file.
        /// </summary>
        private void CreateSvfFile()
        {
            if (!generateSvfFile) {
                return;
            }

            OnMessage("Generating the SVF file...");

            String filename = Path.Combine(outputFilesDir, sourceFileName + ".svf");
            using (StreamWriter output = new StreamWriter(filename, false,
                                                            Encoding.ASCII))
            {
                output.WriteLine("TRST OFF;");
                output.WriteLine("ENDIR IDLE;");
                output.WriteLine("ENDDR IDLE;");
                output.WriteLine("STATE RESET IDLE;");
                output.WriteLine("TDR 0 TDI () SMASK ();");
                output.WriteLine("TIR 0 TDI () SMASK ();");
                output.WriteLine("HDR 0 TDI () SMASK ();");
                output.WriteLine("HIR 0 TDI () SMASK ();");
                output.WriteLine();
                output.WriteLine("//Loading the FPGA with the USER1 instruction.");
                // The 6-bit instruction register is loaded with the USER1 code before any data
                // register writes.
                output.WriteLine("SIR 6 TDI (02) SMASK (3F);");
                output.WriteLine();
                output.WriteLine("//Put the system into reset.");
                // Every SDR here shifts 28 bits, which is 7 hex digits.
                output.WriteLine("SDR 28 TDI (2000001) SMASK (FFFFFFF);");
                output.WriteLine();

                output.WriteLine("//Writing the program memory.");
                for (Int32 i = 0; i < programMemory.Length; ++i) {
                    output.Write("SDR 28 TDI (");
                    // A program word is 'D', then a 2-digit address, then a 4-digit word, giving 7
                    // digits. For example, address 0x05 with word 0xC342 gives D05C342.
                    output.Write('D');
                    output.Write(i.ToString("X2"));
                    output.Write(programMemory[i].ToString("X4"));
                    output.Write(") SMASK (FFFFFFF);");
                    output.WriteLine();
                }
                output.WriteLine();

                output.WriteLine("//Set the BREAK bit.");
                // The BREAK bit is set before reset is released, so the processor does not run
                // while data memory is being loaded.
                output.WriteLine("SDR 28 TDI (3000001) SMASK (FFFFFFF);");
                output.WriteLine("//Release the system from reset.");
                output.WriteLine("SDR 28 TDI (2000000) SMASK (FFFFFFF);");
                output.WriteLine("RUNTEST 100 TCK;");
                output.WriteLine();

                output.WriteLine("//Writing the data memory.");
                for (Int32 i = 0; i < dataMemory.Length; ++i) {
                    output.Write("SDR 28 TDI (");
                    // A data byte is 'B', then a 2-digit address, then "00", then the byte, giving
                    // 7 digits. For example, 0x10 at address 0x03 gives B030010.
                    output.Write('B');
                    output.Write(i.ToString("X2"));
                    output.Write("00");
                    output.Write(dataMemory[i].ToString("X2"));
                    output.Write(") SMASK (FFFFFFF);");
                    output.WriteLine();
                }
                output.WriteLine();

                // If the BREAK bit is left set, the processor stays stopped after loading.
                if (svfReleaseFromBreak) {
                    output.WriteLine("//Clear the BREAK bit.");
                    output.WriteLine("SDR 28 TDI (3000000) SMASK (FFFFFFF);");
                }
                // Pulsing reset starts the program from a clean state after loading.
                output.WriteLine("//Reset the system.");
                output.WriteLine("SDR 28 TDI (2000001) SMASK (FFFFFFF);");
                output.WriteLine("RUNTEST 100 TCK;");
                output.WriteLine("SDR 28 TDI (2000000) SMASK (FFFFFFF);");
                output.WriteLine();

                output.WriteLine("//Loading the FPGA with the BYPASS instruction.");
                // BYPASS is restored at the end so the chain is left in its normal state.
                output.WriteLine("SIR 6 TDI (3F) SMASK (3F);");
            }
        }

        /// <summary>
        /// Creates the debug data file.
        /// </summary>
        private void CreateDebugDataFile()
        {
            if (!generateDebugDataFile) {
                return;
            }

            OnMessage("Generating the DBGDAT file...");

            String filename = Path.Combine(outputFilesDir, sourceFileName + ".dbgdat");

            // Encoding.Unicode applies to the length-prefixed symbol names written by
            // BinaryWriter.Write(String).
            using (BinaryWriter output = new BinaryWriter(new
                                                        FileStream(filename, FileMode.Create),
                                                        Encoding.Unicode))
            {
                // Program memory.
                output.Write(1);
                output.Write(programMemory.Length);
                for (Int32 i = 0; i < programMemory.Length; ++i) {
                    // The UInt16 cast is lossless, because the fill loop in Assemble left only
                    // values 0..0xFFFF.
                    output.Write((UInt16)programMemory[i]);
                }

                // Data memory.
                output.Write(2);
                output.Write(dataMemory.Length);
                for (Int32 i = 0; i < dataMemory.Length; ++i) {
                    // Data cells are 0..255 after the zero fill.
                    output.Write((Byte)dataMemory[i]);
                }

                // Symbols.
                output.Write(3);
                output.Write(symbolTable.Count);
                foreach (String symbolName in symbolTable.Keys) {
                    SymbolTableItem symbol = symbolTable[symbolName];

                    output.Write(symbolName);
                    output.Write((Int32)symbol.SymbolSection);
                    output.Write((Int32)symbol.SymbolType);
                    // Values are stored as Int64 so that DEF identifiers keep their full parsed
                    // value.
                    output.Write(symbol.SymbolValue);
                }

                // Program memory line number mapping.
                output.Write(4);
                output.Write(prgMemLineNumber.Length);
                for (Int32 i = 0; i < prgMemLineNumber.Length; ++i) {
                    // Unused program locations keep -1 as their line number.
                    output.Write(prgMemLineNumber[i]);
                }

                // End of data.
                output.Write(0);
            }
        }
    }
}
