/*
 * Peripheral whose registers are plain storage: a write keeps the byte and a read returns it.
 * Addresses arrive as offsets from the base.
 */
namespace MiniRisc_IDE.Simulator.PeripheralImpl
{
    abstract class OutputPeripheralImpl : PeripheralImplBase
    {
        public OutputPeripheralImpl(byte baseAddress, byte registerCount)
            : base(baseAddress, registerCount)
        {
        }

        protected override byte RegisterReaded(byte address)
        {
            return registers[address];
        }

        protected override void RegisterWritten(byte address, byte data)
        {
            registers[address] = data;
        }
    }
}
