/*
 * Base for simulated peripherals that occupy registerCount consecutive addresses from baseAddress.
 * SetRegister and GetRegister check the address, turn it into an offset and hand it to the
 * subclass hooks. Out-of-range writes are ignored and reads give 0. StepCycles, Reset and
 * UpdateInput do nothing unless overridden.
 */
namespace MiniRisc_IDE.Simulator.PeripheralImpl
{
    abstract class PeripheralImplBase
    {
        protected byte[] registers;
        protected byte registerCount;
        protected byte baseAddress;

        public PeripheralImplBase(byte baseAddress, byte registerCount)
        {
            this.registerCount = registerCount;
            this.baseAddress = baseAddress;
            registers = new byte[registerCount];
        }


        protected abstract void RegisterWritten(byte address, byte data);
        protected abstract byte RegisterReaded(byte address);

        public abstract bool HasInterrupt();

        public void SetRegister(byte addr, byte data)
        {
            if (IsInAddressSpace(addr))
            {
                byte addrInPeripheral = (byte)(addr - baseAddress);
                RegisterWritten(addrInPeripheral, data);
            }
        }

        public byte GetRegister(byte addr)
        {
            if (IsInAddressSpace(addr))
            {
                byte addrInPeripheral = (byte)(addr - baseAddress);
                byte result = RegisterReaded(addrInPeripheral);
                return result;
            }

            return 0;
        }

        /// <summary>
        /// The early return below the base keeps the byte subtraction from wrapping. For example,
        /// with base 144 and count 9, addresses 144 to 152 match, and 153 gives offset 9 and is
        /// rejected.
        /// </summary>
        public bool IsInAddressSpace(byte addr)
        {
            if (addr < baseAddress)
                return false;

            byte addrInPeripheral = (byte) (addr - baseAddress);
            if (addrInPeripheral >= registerCount)
                return false;       
        
            return true;
        }

        public virtual void StepCycles(int count)
        {
        }

        public virtual void Reset()
        {
        }

        public virtual void UpdateInput(byte address, byte value)
        {
        }
    }
}
