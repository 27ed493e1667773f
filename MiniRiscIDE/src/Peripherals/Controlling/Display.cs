/*
 * Output peripheral for the display. It reads nine consecutive registers, offsets 0 to 8 from its
 * base address, into a DisplayView.
 */
using System.Windows.Forms;

namespace MiniRisc_IDE.Peripherals.Controlling
{
    class Display : OutputPeripheral
    {
        private bool updating;

        public Display(Control p, Controller c, byte baseAddress)
            : base(p, c, baseAddress, new byte[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 })
        {
            view = new View.DisplayView(p, this);
            updating = false;
        }

        /// <summary>
        /// updating is true only while the base class reloads data and redraws the view; IsUpdating
        /// exposes it.
        /// </summary>
        public override void Update()
        {
            updating = true;
            base.Update();
            updating = false;
        }
        public bool IsUpdating() { return updating; }
    }
}
