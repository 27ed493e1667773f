/*
 * Two record types for symbols, each filled only by its constructor and read back through get-only
 * properties. SymbolTableItem pairs a section and a lexer SymbolType with a 64-bit value.
 * UnresolvedSymbol has no value; it holds a name together with the source line, the section
 * expected for it, a program memory address and a bit size.
 */
using MiniRISCv2Assembler.LexicalAnalyzer;

namespace MiniRISCv2Assembler.Assembler
{
    #region SymbolTableItem class

    /// <summary>
    /// The type field reuses the lexer's SymbolType enum rather than a separate assembler enum.
    /// </summary>
    internal class SymbolTableItem
    {
        private SectionType symbolSection;
        private SymbolType symbolType;
        /// <summary>
        /// Kept as long, the same width as the lexer's SymbolValue, so a parsed number can be
        /// stored without narrowing.
        /// </summary>
        private long symbolValue;

        public SectionType SymbolSection
        {
            get { return this.symbolSection; }
        }

        public SymbolType SymbolType
        {
            get { return this.symbolType; }
        }

        public long SymbolValue
        {
            get { return this.symbolValue; }
        }

        public SymbolTableItem(SectionType section, SymbolType type, long value)
        {
            this.symbolSection = section;
            this.symbolType = type;
            this.symbolValue = value;
        }
    }

    #endregion

    #region UnresolvedSymbol class

    /// <summary>
    /// The address is an int while defined values are long; nothing in this class checks the bit
    /// size or the address against any range.
    /// </summary>
    internal class UnresolvedSymbol
    {
        private int lineNumber;
        private SectionType expectedSection;
        private int programMemoryAddress;
        private string name;
        private int bitSize;

        public int LineNumber
        {
            get { return this.lineNumber; }
        }

        public SectionType ExpectedSection
        {
            get { return this.expectedSection; }
        }

        public int ProgramMemoryAddress
        {
            get { return this.programMemoryAddress; }
        }

        public string Name
        {
            get { return this.name; }
        }

        public int BitSize
        {
            get { return this.bitSize; }
        }

        public UnresolvedSymbol(int lineNumber, SectionType expectedSection, int programMemoryAddress, string name, int bitSize)
        {
            this.lineNumber = lineNumber;
            this.expectedSection = expectedSection;
            this.programMemoryAddress = programMemoryAddress;
            this.name = name;
            this.bitSize = bitSize;
        }
    }

    #endregion
}
