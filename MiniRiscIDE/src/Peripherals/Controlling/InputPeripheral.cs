/*
 * Peripheral that samples a fixed list of register offsets from the controller: Update reads each
 * address base plus offset through Controller.GetInput and stores the byte in Data under its
 * offset, then runs the base update.
 */
namespace MiniRisc_IDE.Peripherals.Controlling
{
    using System.Collections.Generic;
    using System.Windows.Forms;

    internal class InputPeripheral : Peripheral
    {
        /// <summary>
        /// Null until the first Update; each Update replaces it with a new dictionary rather than
        /// changing the old one.
        /// </summary>
        private Dictionary<byte, byte> data;

        // *************************************************
        // **********  public members  *********************
        // *************************************************

        // relative register addresses to base address
        private byte[] ofsets;

        public byte BaseAddress
        {
            get { return baseAddress; }
        }

        public Dictionary<byte, byte> Data
        {
            get { return data; }
        }

        // *************************************************
        // **********  public methods  *********************
        // *************************************************

        public InputPeripheral(Control p, Controller c, byte ba, byte[] a)
            : base(p, c, ba)
        {
            ofsets = a;
        }

        // reads register

        public override void Update()
        {
            data = new Dictionary<byte, byte>();

            foreach (byte o in ofsets)
            {
                // Byte arithmetic wraps, so base 0xFE with offset 3 reads address 0x01.
                byte address = (byte)(baseAddress + o);
                // Dictionary.Add throws on a repeated key, so the offsets must be distinct.
                data.Add(o, controller.GetInput(address));
            }

            base.Update();
        }
    }
}
