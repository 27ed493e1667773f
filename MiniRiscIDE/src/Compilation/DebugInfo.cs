/*
 * Reads the debug file produced by compilation into program memory words, initial data bytes,
 * symbols and a table from program address to source row. The file holds four sections in a fixed
 * order. Each section starts with its Int32 tag, 1 to 4, and an Int32 element count, all read
 * little-endian by BinaryReader. GetPc later searches the row table.
 */
using System;
using System.IO;

namespace MiniRisc_IDE.Compilation
{
    class DebugInfo
    {
        public ushort[] progMem;
        public byte[] dataMem;
        public Symbol[] symbols;
        /// <summary>
        /// ProgMemAddr -> SourceRowNumber
        /// </summary>
        public int[] sourceRows;

        /// <summary>
        /// A null or empty path returns at once and leaves every array null. A wrong section tag or
        /// a read failure resets progMem, dataMem and sourceRows to null. The reader is closed
        /// whenever it was opened.
        /// </summary>
        public DebugInfo(String path)
        {
            BinaryReader reader = null;
            if (path == null || path == "") return;

            try
            {
                reader = new BinaryReader(new FileStream(path, FileMode.Open));

                int section = reader.ReadInt32();
                if (section != 1)
                    throw new Exception();

                int progMemSize = reader.ReadInt32();
                progMem = new ushort[progMemSize];
                for (int i = 0; i < progMemSize; i++)
                {
                    progMem[i] = reader.ReadUInt16();
                }

                section = reader.ReadInt32();
                if (section != 2)
                    throw new Exception();

                int dataMemSize = reader.ReadInt32();
                dataMem = new byte[dataMemSize];
                for (int i = 0; i < dataMemSize; i++)
                {
                    dataMem[i] = reader.ReadByte();
                }

                section = reader.ReadInt32();
                if (section != 3)
                    throw new Exception();

                int symbolSectionCount = reader.ReadInt32();
                symbols = new Symbol[symbolSectionCount];
                for (int i = 0; i < symbolSectionCount; i++)
                {
                    // Each symbol is a length-prefixed string with NUL characters removed,
                    // followed by an Int32 type, an Int32 size and an Int64 address.
                    String name = reader.ReadString();
                    name = name.Replace("\0", "");

                    int type = reader.ReadInt32();
                    int mSize = reader.ReadInt32();

                    long addr = reader.ReadInt64();
                    symbols[i] = new Symbol(name, type, mSize, addr);
                }

                section = reader.ReadInt32();
                if (section != 4)
                    throw new Exception();

                int sourceRowsCount = reader.ReadInt32();
                sourceRows = new int[sourceRowsCount];
                for (int i = 0; i < sourceRowsCount; i++)
                {
                    sourceRows[i] = reader.ReadInt32();
                }
            }
            catch (Exception)
            {
                progMem = null;
                dataMem = null;
                sourceRows = null;
            }
            finally
            {
                if (reader != null) reader.Close();
            }
        }

        /// <summary>
        /// Does a linear search for the first program address mapped to row, or returns -1. With
        /// sourceRows {3, 3, 5}, row 3 gives 0, row 5 gives 2 and row 4 gives -1.
        /// </summary>
        public int GetPc(int row)
        {
            int i = 0;
            for (; i < sourceRows.Length && sourceRows[i] != row; i++) ;
            if (i < sourceRows.Length)
                return i;
            else
                return -1;
        }
    }
}
