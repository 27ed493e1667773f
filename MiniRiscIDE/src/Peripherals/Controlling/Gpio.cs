/*
 * Controller side of a GPIO block with three registers at offsets 0x00, 0x01 and 0x02, drawn by a
 * GpioView. Update holds a flag around the base refresh, and GpioView.CheckBoxChanged reads it
 * through IsUpdating to ignore check box events raised meanwhile.
 */
namespace MiniRisc_IDE.Peripherals.Controlling
{
    using System.Windows.Forms;
    using MiniRisc_IDE.Peripherals.View;

    internal class Gpio : OutputPeripheral
    {
        private bool updating;

        public Gpio(Control p, Controller c, byte baseAddress, string id, int xOfset, int yOfset, int pinNum, int dirMask)
            : base(p, c, baseAddress, new byte[] { 0x00, 0x01, 0x02 })
        {
            view = new GpioView(p, this, id, xOfset, yOfset, pinNum, dirMask);
            updating = false;
        }

        public override void Update()
        {
            updating = true;

            base.Update();

            updating = false;
        }

        // updating is in progress flag

        public bool IsUpdating()
        {
            return updating;
        }
    }
}
