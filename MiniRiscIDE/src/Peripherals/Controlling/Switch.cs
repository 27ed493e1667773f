/*
 * Switch peripheral that hands the one-entry register list {0} to InputPeripheral and shows itself
 * through a SwitchView.
 */
using System.Windows.Forms;
using System.Timers;

namespace MiniRisc_IDE.Peripherals.Controlling
{
    class Switch : InputPeripheral
    {
        public Switch(Control p, Controller c, byte baseAddress )
            : base(p, c, baseAddress, new byte[] { 0 })
        {
            view = new View.SwitchView( p, this);
        }
    }
}
