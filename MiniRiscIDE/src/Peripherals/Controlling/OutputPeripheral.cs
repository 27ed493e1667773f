/*
 * Peripheral that mirrors a block of output registers. Update reads each register at base plus
 * offset into a fresh dictionary keyed by offset, then redraws the view. SetOutput writes through
 * the controller before reloading.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace MiniRisc_IDE.Peripherals.Controlling
{
    class OutputPeripheral : Peripheral
    {
        private Dictionary<byte, byte> data;
        private byte[] ofsets;

        public byte BaseAddress { get { return baseAddress; } }

        public Dictionary<byte, byte> Data { get { return data; } }

        public OutputPeripheral(Control p, Controller c, byte ba, byte[] o) : base(p, c, ba) { ofsets = o; }

        public override void Update()
        {
            data = new Dictionary<byte, byte>();
            byte address;
            foreach (byte ofset in ofsets)
            {
                // Byte arithmetic wraps; for example, base 0xFE plus offset 3 gives 0x01.
                address = (byte)(baseAddress + ofset);
                data.Add(ofset, controller.GetInput(address));
            }
            base.Update();
        }

        public void SetOutput(byte address, byte outputData)
        {
            controller.SetOutput((byte)(baseAddress + address), outputData);

            Update();
        }

        public void SetOutput(byte[] address, byte[] outputData)
        {
            for (int i = 0; i < address.Length; i++)
            {
                // Rewrites the caller's array in place into absolute addresses, so the array holds
                // base-relative offsets only before this call.
                address[i] = (byte)(baseAddress + address[i]);
            }
            controller.SetOutput(address, outputData);

            Update();
        }
    }
}
