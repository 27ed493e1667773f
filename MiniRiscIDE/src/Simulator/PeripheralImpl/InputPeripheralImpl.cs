namespace MiniRisc_IDE.Simulator.PeripheralImpl
{
    // This module represents input peripheral

    internal abstract class InputPeripheralImpl : PeripheralImplBase
    {
        // konstruktor

        public InputPeripheralImpl(byte baseAddress, byte registerCount) : base(baseAddress, registerCount)
        {
        }

        // write, read and update

        protected override void RegisterWritten(byte address, byte data)
        {
            // skip writting
        }

        /// <summary>
        /// The program reads the registers but cannot change them; only UpdateInput sets them.
        /// </summary>
        protected override byte RegisterReaded(byte address)
        {
            return registers[address];
        }

        /// <summary>
        /// The absolute address is turned into an offset with byte wraparound; an address outside
        /// the block gives an index beyond the register array.
        /// </summary>
        public override void UpdateInput(byte addr, byte value)
        {
            // Convert to region offset.
            byte address = (byte)(addr - baseAddress);

            // Do not check if address is in range, just set data.
            registers[address] = value;
        }
    }
}
