/*
 * Push-button peripheral that hands the register list {0, 1, 2} to OutputPeripheral and shows
 * itself through a PushButtonView.
 */
using System.Windows.Forms;
using System.Timers;

namespace MiniRisc_IDE.Peripherals.Controlling
{
    class PushButton : OutputPeripheral
    {
        public PushButton(Control p, Controller c, byte baseAddress )
            : base(p, c, baseAddress, new byte[] { 0, 1, 2 })
        {
            this.view = new View.PushButtonView( p, this );
        }
    }
}
