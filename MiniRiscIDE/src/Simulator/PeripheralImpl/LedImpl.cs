/*
 * A simulated output peripheral, built from its base address and 1, that never raises an
 * interrupt.
 */
using System;

namespace MiniRisc_IDE.Simulator.PeripheralImpl
{
    class LedImpl:OutputPeripheralImpl
    {
        public LedImpl(Byte baseAddress)
            : base(baseAddress, 1)
        {
        }

        
        public override bool HasInterrupt()
        {
            return false;
        }

    }
}
