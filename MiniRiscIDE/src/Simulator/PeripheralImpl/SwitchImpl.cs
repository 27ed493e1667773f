/*
 * One-register input peripheral for the switches that never requests an interrupt.
 */
namespace MiniRisc_IDE.Simulator.PeripheralImpl
{
    class SwitchImpl : InputPeripheralImpl
    {
        public SwitchImpl(byte baseAddress)
            : base(baseAddress, 1)
        { }

        public override bool HasInterrupt()
        {
            return false;
        }
    }
}
