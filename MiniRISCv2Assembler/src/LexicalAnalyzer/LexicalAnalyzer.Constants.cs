/*
 * Declares the token kinds the lexer reports and every reserved word it recognizes. Keyword order
 * carries meaning: the lexer tests membership by contiguous ranges, registers R0 to R15, then
 * instructions MOV to NOP, then directives DEF to DB.
 */
using System;

namespace MiniRISCv2Assembler.LexicalAnalyzer
{
    #region Constants

    public enum SymbolType
    {
        Unknown,
        Keyword,
        Identifier,
        Label,
        Number,
        Constant,
        String,
        EndOfLine,
        EndOfFile,
        QuotationMark,
        Colon,
        SemiColon,
        Comma,
        Hash,
        LParenthesis,
        RParenthesis
    }

    public enum Keyword
    {
        R0, R1, R2, R3, R4, R5, R6, R7, R8, R9, R10, R11, R12, R13, R14, R15,
        MOV, ADD, ADC, SUB, SBC, CMP, AND, OR, XOR, TST, SWP,
        SL0, SL1, SR0, SR1, ASL, ASR, ROL, ROR, RLC, RRC,
        JMP, JZ, JNZ, JC, JNC, JN, JNN, JV, JNV, JSR,
        RTS, RTI, STI, CLI, NOP,
        /// <summary>
        /// Last must stay final, because the keyword table is filled from R0 up to, but not
        /// including, Last.
        /// </summary>
        DEF, ORG, CODE, DATA, DB, Last
    }

    #endregion
}
