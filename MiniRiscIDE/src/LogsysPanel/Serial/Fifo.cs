namespace MiniRisc_IDE.LogsysPanel.Serial
{
    // First In First Out

    internal class Fifo
    {
        // elements
        private byte[] fifo;
        // read index
        private int rd;
        // write index
        private int wr;
        // number of positions
        private int size;
        // number of elements
        private int dataCount;

        // konstruktor

        public Fifo(int size)
        {
            fifo = new byte[size];
            this.size = size;
        }

        // cita se element

        public byte Read()
        {
            // On empty, the slot at the read index is still returned and the index does not move,
            // so stale data may be returned.
            byte data = fifo[rd];

            if (dataCount > 0)
            {
                rd = (rd + 1) % size;
                dataCount--;
            }

            return data;
        }

        // upisuje se element

        public void Write(byte data)
        {
            fifo[wr] = data;
            wr = (wr + 1) % size;

            // Full buffer: the read index advances with the write index, dropping the oldest byte
            // while the count stays at size.
            if (dataCount >= size)
            {
                rd = (rd + 1) % size;
                return;
            }

            dataCount++;
        }

        // brisanje FIFO-a

        public void Reset()
        {
            // The stored bytes are not cleared, only the indexes and count.
            wr = 0;
            rd = 0;
            dataCount = 0;
        }

        // da li je poslednji element iščitan

        public bool IsEmpty()
        {
            return (dataCount == 0);
        }

        // da li je baffer pun

        public bool IsFull()
        {
            return (dataCount == size);
        }
    }
}
