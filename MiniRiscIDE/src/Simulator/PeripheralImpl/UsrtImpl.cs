/*
 * Simulated serial port that serves both the MiniRisc program and the IDE's serial panel. The
 * program sees four registers: control at offset 0, status flags at 1, interrupt enable at 2 and
 * data at 3. Writes to the data register fill a 16-entry transmit queue, and reads empty a
 * 16-entry receive queue. The panel sends by queuing bytes in clientFifo and receives through
 * updateDelegate. StepCycles links the two sides and moves at most one byte in each direction
 * every CYCLES_PER_FRAME cycles.
 */
using System;
using System.Collections.Generic;
// vjerojatno besmisleno ovdje vuci toliko importova, ali nema drugog nacina
// da se do tih klasa dode
using MiniRisc_IDE.LogsysPanel.Serial;
using MiniRisc_IDE.Peripherals.Controlling;

namespace MiniRisc_IDE.Simulator.PeripheralImpl
{
    class UsrtImpl : PeripheralImplBase, MiniRisc_IDE.LogsysPanel.Serial.UsrtCommunicator
    {
        private const byte TXEN = 0x01;   // enable transmitter
        private const byte RXEN = 0x02;   // enable receiver
        private const byte TXCLR = 0x04;  // clear transmit fifo
        private const byte RXCLR = 0x08;  // clear receive fifo
        private const byte TXEMPTY = 0x01; // tx register i fifo su prazni
        private const byte TXNF = 0x02; // tx fifo not full
        private const byte RXNE = 0x04; // rx fifo not empty
        private const byte RXFULL = 0x08; // rx fifo puna
        private const Int32 BAUD_RATE = 115200; // 16,666M/150 = 111066,(6) Ovo ima manju pogresku
        private const Int32 BITS_PER_FRAME = 10; // Start + Data (8) + Stop
        private const Int32 SYSTEM_CLK_FREQ = 16000000; // Frekvencija MiniRisca 16 MHz
        private const Int32 CYCLES_PER_FRAME = 13;

        private Usrt.UpdateDelegate updateDelegate;
        private Usrt.ViewEnableDelegate viewEnableDelegate;

        /// <summary>
        /// readFifo holds bytes waiting for the program; writeFifo holds bytes the program has
        /// written for the panel.
        /// </summary>
        private Fifo readFifo = new Fifo(16);
        private Fifo writeFifo = new Fifo(16);
        private Int64 counter;
        private byte state;
        private byte ie;

        /// <summary>
        /// Unbounded queue of panel bytes not yet given to the program; StepCycles takes one of
        /// them per frame.
        /// </summary>
        private List<byte> clientFifo = new List<byte>(); // Prema simulatoru

        public UsrtImpl(byte baseAddress)
            : base(baseAddress, 4)
        {
            
        }

        #region MiniRisc
        protected override void RegisterWritten(byte address, byte data)
        {
            if (address == 0) // state
            {
                // Only TXEN and RXEN are stored. TXCLR and RXCLR act only during this write,
                // emptying their queue, and do not stay set.
                this.state = (byte)(data & 0x03);
                if ((data & TXCLR) != 0)
                {
                    writeFifo.Reset();
                }
                if ((data & RXCLR) != 0)
                {
                    readFifo.Reset();
                }
            }
            else if (address == 2) // ie
            {
                this.ie = (byte)(data & 0x0F);
            }
            else if (address == 3) // data
            {
                // Bytes written while the transmitter is disabled are dropped.
                if ((state & TXEN) != 0)
                {
                    writeFifo.Write(data);
                }
            }
        }

        protected override byte RegisterReaded(byte address)
        {
            if (address == 0) // state
            {
                return this.state;
            }
            else if (address == 1) // flags
            {
                // The status value starts from the stored enable bits, and each queue condition
                // ORs in its own flag.
                byte returnValue = this.state;
                if (!readFifo.IsEmpty())
                {
                    returnValue |= RXNE;
                }
                if (readFifo.IsFull())
                {
                    returnValue |= RXFULL;
                }
                if (!writeFifo.IsFull())
                {
                    returnValue |= TXNF;
                }
                if (writeFifo.IsEmpty())
                {
                    returnValue |= TXEMPTY;
                }
                return returnValue;
            }
            else if (address == 2) // ie
            {
                return this.ie;
            }
            else // data
            {
                return readFifo.Read();
            }
        }

        public override Boolean HasInterrupt()
        {
            Boolean rxFull = false;
            Boolean rxNotEmpty = false;
            Boolean txNotFull = false;
            Boolean txEmpty = false;

            // Each enabled source counts on its own: ie 0x04 with one byte in readFifo requests an
            // interrupt.
            if ((this.ie & RXFULL) != 0 && readFifo.IsFull())
            {
                rxFull = true;
            }
            if ((this.ie & RXNE) != 0 && !readFifo.IsEmpty())
            {
                rxNotEmpty = true;
            }
            if ((this.ie & TXNF) != 0 && !writeFifo.IsFull())
            {
                txNotFull = true;
            }
            if ((this.ie & TXEMPTY) != 0 && writeFifo.IsEmpty())
            {
                txEmpty = true;
            }
            return rxFull || rxNotEmpty || txNotFull || txEmpty;
        }

        public override void StepCycles(Int32 count)
        {
            for (int cycle = 0; cycle < count; cycle++)
            {
                counter++;
                // One frame is 13 cycles, and at most one byte moves in each direction per frame.
                if (counter == CYCLES_PER_FRAME)
                {
                    counter = 0;
                    if (clientFifo.Count > 0)
                    {
                        byte b = clientFifo[0];
                        clientFifo.RemoveAt(0);
                        // The byte leaves clientFifo even when the receiver is off, so it is lost,
                        // not held.
                        if ((state & RXEN) != 0)
                        {
                            readFifo.Write(b);
                        }
                    }
                    // Nothing leaves writeFifo while no update delegate is set or TXEN is clear,
                    // so transmitted bytes stay in the queue.
                    if (updateDelegate != null && (state & TXEN) != 0)
                    {
                        if (!writeFifo.IsEmpty())
                        {
                            updateDelegate( new byte[] { writeFifo.Read() } );
                        }
                    }
                }
            }
        }
        #endregion

        #region Interface implement
        public void Open()
        {
            // Tells the panel to enable itself; AddViewEnableDelegate must have run first.
            viewEnableDelegate(true);
        }

        public void Send(byte[] bytes)
        {
            foreach (byte b in bytes)
            {
                // Only queues the bytes; they reach readFifo one per frame as StepCycles runs.
                clientFifo.Add(b);
            }
        }

        public void Close()
        {
        }

        public void AddUpdateDelegate(Usrt.UpdateDelegate d)
        {
            // Assignment replaces any earlier handler, so only the last registered receiver gets
            // transmitted bytes.
            this.updateDelegate = d;
        }

        public void AddViewEnableDelegate(Usrt.ViewEnableDelegate d)
        {
            // Handlers are combined here, so each registration adds one more and all of them are
            // called.
            this.viewEnableDelegate += d;
        }
        #endregion
    }
}
