/*
 * Abstract base for one peripheral's on-screen panel: it keeps the parent control and the
 * peripheral, and enables or disables the group box subclasses build.
 */
using System.Windows.Forms;
using MiniRisc_IDE.Peripherals.Controlling;

namespace MiniRisc_IDE.Peripherals.View
{
    abstract class PeripheralView
    {
        protected Control parent;
        protected Peripheral peripheral;
        protected GroupBox containerBox;

        public PeripheralView(Control p, Peripheral per)
        {
            parent = p;
            peripheral = per;

        }

        public abstract void Update();

        /// <summary>
        /// The constructor leaves containerBox unset, so a subclass must create it before Enable or
        /// Disable runs.
        /// </summary>
        public virtual void Enable() 
        {
            containerBox.Enabled = true;
        }
        public virtual void Disable() 
        {
            containerBox.Enabled = false;
        }

        protected bool IsSimulator()
        {
            return peripheral.IsSimulator();
        }
    }
}
