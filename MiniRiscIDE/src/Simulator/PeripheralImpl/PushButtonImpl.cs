/*
 * Simulated push-button block with three registers: BT holds the four button bits, BTIE enables
 * their interrupts, and BTIF latches every change of BT until it is cleared.
 */
namespace MiniRisc_IDE.Simulator.PeripheralImpl
{
    class PushButtonImpl : PeripheralImplBase
    {
        private const byte BT = 0;
        private const byte BTIE = 1;
        private const byte BTIF = 2;

        public PushButtonImpl(byte baseAddress)
            : base(baseAddress, 3)
        { }

        public override bool HasInterrupt()
        {
            return (registers[BTIE] & registers[BTIF] & 0x0F) != 0;
        }

        protected override void RegisterWritten(byte address, byte data)
        {
            if (address == BT)
            {
                byte oldValue = registers[BT];
                // Any edge, press or release, sets a flag: BT 0x01 written with 0x03 gives changed
                // 0x02, BT 0x03 and BTIF bit 1 set.
                byte changed = (byte)(0x0F & (data ^ oldValue));
                if (changed != 0)
                {
                    registers[BT] = (byte)(0x0F & data);
                    registers[BTIF] |= changed;
                }
            }
            else if (address == BTIE)
            {
                registers[BTIE] = (byte)(0x0F & data);
            }
            else if (address == BTIF)
            {
                // Writing a 1 clears that flag: writing 0x02 clears only BTIF bit 1.
                registers[BTIF] &= (byte)((~data) & 0x0F);
            }
        }

        protected override byte RegisterReaded(byte address)
        {
            return registers[address];
        }

        public override void Reset()
        {
            // Reset clears the enables and the flags but keeps the BT button state.
            registers[BTIE] = 0x00;
            registers[BTIF] = 0x00;
        }

        public override void UpdateInput(byte address, byte value)
        {
            // The address is absolute; only offsets 0 (BT) and 1 (BTIE) are accepted from the
            // panel, so BTIF cannot be written this way.
            int bufAddr = address - baseAddress;
            if (bufAddr >= BT && bufAddr <= BTIE)
            {
                SetRegister(address, value);
            }
        }
    }
}
