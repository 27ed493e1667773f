/*
 * Simulated 8-bit down-counting timer with a reload register at offset 0 and a control/status
 * register at offset 1. When TEN is set, StepCycles runs a prescaler that counts down from
 * preScalerStart and steps the counter each time the prescaler underflows. Reaching zero sets
 * TOUT, and TREP reloads the counter. Reading the control register reports TOUT and then clears
 * it.
 */
using System;
using MiniRisc_IDE.Simulator.PeripheralImpl;

namespace MiniRisc_IDE.Simulator.PeripheralImpl
{
    class TimerImpl : PeripheralImplBase
    {
        private const byte TEN = 0x01; // Omogucava timera
        private const byte TREP = 0x02; // Uključuje opciju ponavljanja
        private const byte TOUT = 0x04; // Preljev
        private const byte NC1 = 0x08; // Nije korišteno
        private const byte TPS = 0x70; // Vrijednost djelitelja
        private const byte TIE = 0x80; // Omogućava prekid
        private const byte TIT = 0x80; // Statusni bit prekida

        private byte counter;
        private byte state;
        private byte counterStart;
        private Int32 preScaler;
        private Int32 preScalerStart;

        public TimerImpl(byte baseAddress)
            : base(baseAddress, 2)
        {
            counterStart = 0xFF;
            counter = 0;
            state = 0;
            preScaler = 0;
        }

        protected override void RegisterWritten(byte address, byte data)
        {
            if (address == 0) // timer
            {
                counterStart = data;
            }
            else
            {
                byte mask = NC1 | TOUT;
                // TOUT and NC1 keep their stored values, so software cannot set the overflow bit;
                // every other bit comes from data.
                state = (byte)((state & mask) | (data & ~mask));
                byte divider = (byte)((state & TPS) >> 4);
                // TPS bits 6..4 pick the prescaler reload value. A reload of N gives N + 1 cycles
                // per counter step: divider 1 gives 16 cycles, and divider 0 steps the counter
                // every cycle.
                switch (divider)
                {
                    case 0x1: preScalerStart = 0xF; break;
                    case 0x2: preScalerStart = 0x3F; break;
                    case 0x3: preScalerStart = 0xFF; break;
                    case 0x4: preScalerStart = 0x3FF; break;
                    case 0x5: preScalerStart = 0xFFF; break;
                    case 0x6: preScalerStart = 0x3FFF; break;
                    case 0x7: preScalerStart = 0xFFFF; break;
                    default: preScalerStart = 0x00; break;
                }
                // Any control write restarts the prescaler period.
                preScaler = preScalerStart;
                // With TEN set the counter is loaded only when it is 0, so rewriting the control
                // register during a count does not restart it.
                if ((state & TEN) == 0) // Ne pokrecemo tajmer
                {
                    state &= unchecked( (byte)~TOUT ); // uklanjanje preljeva u control regu
                }
                else if (counter == 0) // Pokrecemo tajmer
                {
                    counter = counterStart;
                }
            }
        }

        protected override byte RegisterReaded(byte address)
        {
            if (address == 0) // timer
            {
                return counter;
            }
            else // control reg
            {
                // Bit 7 holds the stored enable, so it is cleared and then set only for a pending
                // interrupt.
                byte returnValue = (byte)(state & ~TIE);
                if (HasInterrupt())
                {
                    returnValue |= TIT;
                }

                byte mask = TOUT;
                // Reading clears the overflow: state 0x85 (TIE, TOUT, TEN) reads back as 0x85 and
                // then becomes 0x81.
                state = (byte)(state & ~mask);

                return returnValue;
            }
        }

        public override Boolean HasInterrupt()
        {
            return ((state & (TOUT | TIE)) == (TOUT | TIE));
        }

        public override void StepCycles(Int32 cycles)
        {
           if( (state & TEN) != 0 )
           {
               for( int i = 0; i < cycles; i++ )
               {
                    preScaler--;
                    if (preScaler < 0)
                    {
                        preScaler = preScalerStart;
                        // With counterStart 3 and divider 0 the counter goes 3, 2, 1, then 0 with
                        // TOUT set. With TREP the next underflow reloads 3, a four-step period;
                        // without TREP the counter stays at 0.
                        if (counter > 1)
                        {
                            counter--;
                        }
                        else if (counter == 1)
                        {
                            counter--;
                            state |= TOUT;
                        }
                        else if( (state & TREP) != 0 )
                        {
                            counter = counterStart;
                        }
                    }
               }
           }
        }

        public override void Reset()
        {
            // TOUT, the prescaler setting and both counter values survive a reset.
            byte mask = TIE | TREP | TEN;
            state &= unchecked( (byte)~mask );
        }
    }
}
