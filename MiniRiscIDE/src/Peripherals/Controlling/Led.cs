/*
 * Models an output port at a given base address, passes a one-byte array to the base class, and
 * creates its LedView. Update raises the updating flag while the base refresh runs, so the view
 * can tell its own checkbox changes apart from user clicks.
 */
using System.Windows.Forms;
using LogsysDevCable;
using MiniRisc_IDE.Peripherals.View;

namespace MiniRisc_IDE.Peripherals.Controlling
{
    class Led:OutputPeripheral
    {
        private bool updating;

        public Led(Control p, Controller c, byte baseAddress):
            base(p, c, baseAddress, new byte[1])
        {
            view = new LedView(p, this);
            updating = false;
        }

        public override void Update()
        {
            updating = true;
            base.Update();
            updating = false;
        }

        public bool IsUpdating()
        {
            return updating;
        }
    }
}
