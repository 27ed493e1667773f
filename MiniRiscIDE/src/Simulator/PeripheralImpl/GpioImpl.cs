namespace MiniRisc_IDE.Simulator.PeripheralImpl
{
    /// <summary>
    /// GPIO with three registers: 0x00 output data, 0x01 pin state, 0x02 direction, where a set bit
    /// makes the pin an output.
    /// </summary>
    internal class GpioImpl : PeripheralImplBase
    {
        public GpioImpl(byte baseAddress) : base(baseAddress, 0x03)
        {
        }

        // write to output register

        protected override void RegisterWritten(byte address, byte data)
        {
            // Pin register 0x01 cannot be written by the program; it only changes through
            // UpdateInput and UpdatePin.
            if (address != 0x01)
            {
                registers[address] = data;
            }

            UpdatePin();
        }

        // read from input register

        protected override byte RegisterReaded(byte address)
        {       
            return registers[address];
        }

        // never has interrupt

        public override bool HasInterrupt()
        {
            return false;
        }

        // update input

        public override void UpdateInput(byte addr, byte value)
        {
            byte address = (byte)(addr - baseAddress);

            // Only the pin register takes external input.
            if (address == 0x01) // there is no need to test other addresses
            {
                registers[0x01] = value;

                UpdatePin();
            }
        }        

        // update pin when register or pin is changing
            
        private void UpdatePin()
        {
            // Input pins (direction 0) keep their sampled value; output pins (direction 1) take
            // the output register. Example: pin 0xF0, out 0x0F, dir 0x03 gives 0xF3.
            registers[0x01] = (byte)((registers[0x01] & ~registers[0x02]) | (registers[0x00] & registers[0x02]));
        }
    }
}
