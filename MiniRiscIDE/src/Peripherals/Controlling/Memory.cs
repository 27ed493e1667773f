/*
 * Mirrors the controller's data memory, starting as 64 zero bytes, and shows it through a
 * MemoryView bound to an existing text box that starts disabled. Each SetMemory overload writes to
 * the controller first and then calls Update, which reloads the whole array so the displayed bytes
 * match what the controller now holds.
 */
using System;
using System.Windows.Forms;
using BrameTra;
using MiniRisc_IDE.Peripherals.View;

namespace MiniRisc_IDE.Peripherals.Controlling
{
    class Memory:Peripheral
    {
        private byte[] memory;

        public byte[] MemoryData
        {
            get { return memory; }
        }

        public Memory(Control p, Controller c, Control tb):
            base(p, c, 0)
        {
            view = new MemoryView(p, this, tb);
            memory = new byte[64];
            view.Disable();
        }

        public override void Update()
        {
            memory = controller.GetMemoryData();
            base.Update();
        }

        public void SetMemory(byte address, byte data)
        {
            controller.SetMemory(address, data);
            Update();
        }

        public void SetMemory(byte[] data)
        {
            controller.SetMemory(data);
            Update();
        }
    }
}
