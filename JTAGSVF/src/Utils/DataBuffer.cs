using System;
using System.IO;

namespace Utils.DataBuffer
{
    /// <summary>
    /// How a DataBuffer is used. Buffer: bytes are appended with PutByte, then read back from a
    /// read position that can be moved with Seek.
    /// </summary>
    public enum DataBufferMode
    {
        Buffer
    }

    /// <summary>
    /// A growing byte buffer with a read position. Bytes equal to NewLineChar mark line breaks:
    /// GetByte and Peek step over them and count lines, the indexer returns them as they are.
    /// </summary>
    public class DataBuffer
    {
        private byte[] data;
        private int count;
        private int position;
        private int newLineChar = -1;
        private DataBufferMode mode;

        /// <summary>
        /// Creates an empty buffer with room for the given number of 32-bit words and bytes; it
        /// grows when more is put in.
        /// </summary>
        public DataBuffer(int longs, int bytes, DataBufferMode mode)
        {
            data = new byte[Math.Max(longs * 4 + bytes, 16)];
            this.mode = mode;
        }

        /// <summary>
        /// The line break character, or -1 for none.
        /// </summary>
        public int NewLineChar
        {
            get { return newLineChar; }
            set { newLineChar = value; }
        }

        /// <summary>
        /// The number of bytes in the buffer, line breaks included.
        /// </summary>
        public int Count
        {
            get { return count; }
        }

        /// <summary>
        /// The read position.
        /// </summary>
        public int Tell
        {
            get { return position; }
        }

        /// <summary>
        /// The 1-based line of the read position: one more than the line breaks before it.
        /// </summary>
        public int LineNumber
        {
            get
            {
                int line = 1;
                for (int i = 0; i < position && i < count; i++)
                    if (data[i] == newLineChar)
                        line++;
                return line;
            }
        }

        /// <summary>
        /// The byte at the given index, or -1 outside the buffer.
        /// </summary>
        public int this[int index]
        {
            get { return (index < 0 || index >= count) ? -1 : data[index]; }
        }

        public void PutByte(byte b)
        {
            if (count == data.Length)
                Array.Resize(ref data, data.Length * 2);
            data[count++] = b;
        }

        /// <summary>
        /// Steps over line breaks and returns the next byte without consuming it, or -1 at the end.
        /// </summary>
        public int Peek()
        {
            while (position < count && data[position] == newLineChar)
                position++;
            return position < count ? data[position] : -1;
        }

        /// <summary>
        /// Steps over line breaks and returns the next byte, or -1 at the end.
        /// </summary>
        public int GetByte()
        {
            int b = Peek();
            if (b != -1)
                position++;
            return b;
        }

        /// <summary>
        /// Moves the read position; it is kept within 0 and Count.
        /// </summary>
        public void Seek(int offset, SeekOrigin origin)
        {
            int p = offset;
            if (origin == SeekOrigin.Current)
                p += position;
            else if (origin == SeekOrigin.End)
                p += count;
            position = Math.Max(0, Math.Min(p, count));
        }
    }
}
