/*
 * Output peripheral with nine byte registers that never raises an interrupt.
 */
namespace MiniRisc_IDE.Simulator.PeripheralImpl
{
    class DisplayImpl : OutputPeripheralImpl
    {
        public DisplayImpl(byte baseAddress)
            : base(baseAddress, 9)
        {
        }

        public override bool HasInterrupt()
        {
            return false;
        }
    }
}
