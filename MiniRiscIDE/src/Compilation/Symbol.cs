/*
 * Holds one symbol-table entry: a name, a section kind, a symbol kind and a 64-bit value, with the
 * constructor turning integer codes into the two enums.
 */
using System;

namespace MiniRisc_IDE.Compilation
{
    class Symbol
    {
        public enum SectionType { None = 0, Code = 1, Data = 2 }
        public enum SymbolType { None = 0, Identifier = 2, Label = 3, Register = 4 }

        public String name;
        public SectionType sectionType;
        public SymbolType symbolType;
        public Int64 value;

        public Symbol(String name, int sectionType, int symbolType, Int64 value)
        {
            this.name = name;

            switch (sectionType)
            {
                case 0: this.sectionType = SectionType.None; break;
                case 1: this.sectionType = SectionType.Code; break;
                case 2: this.sectionType = SectionType.Data; break;
                default: this.sectionType = SectionType.None; break;
            }
            // SymbolType has no member for 1, so codes 0, 1 and any unknown code all become None;
            // in the same way a sectionType of 5 becomes SectionType.None.
            switch (symbolType)
            {
                case 2: this.symbolType = SymbolType.Identifier; break;
                case 3: this.symbolType = SymbolType.Label; break;
                case 4: this.symbolType = SymbolType.Register; break;
                default: this.symbolType = SymbolType.None; break;
            }
            this.value = value;
        }
    }
}
