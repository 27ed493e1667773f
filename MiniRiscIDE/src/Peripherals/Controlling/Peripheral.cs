/*
 * Base for UI peripherals. It holds the parent control, the controller, the base address and a
 * view, which subclasses must assign before Update, Enable or Disable run.
 */
using System.Windows.Forms;

namespace MiniRisc_IDE.Peripherals.Controlling
{
    abstract class Peripheral
    {
        protected Control parent;
        protected View.PeripheralView view;
        protected Controller controller;
        protected byte baseAddress;

        public Peripheral(Control p, Controller c, byte baseAddress)
        {
            parent = p;
            controller = c;
            this.baseAddress = baseAddress;
        }

        public virtual void Update()
        {
            view.Update();
        }

        public void Enable() { view.Enable(); }
        public void Disable() { view.Disable(); }
        public virtual void Close() { Disable(); }
        public bool IsSimulator() { return controller.IsSimulator(); }

        /// <summary>
        /// Offsets are relative to the base address. Input changes reach the target only on the
        /// simulator and are dropped on hardware.
        /// </summary>
        public void UpdateInput(byte address, byte value)
        {
            if (IsSimulator())
                controller.UpdateInput((byte)(baseAddress + address), value);
        }
    }
}
