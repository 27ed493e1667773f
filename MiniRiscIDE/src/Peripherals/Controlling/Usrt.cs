/*
 * Connects the serial panel view to the controller's serial communicator. Outgoing characters are
 * narrowed to bytes and passed to the communicator's Send. Incoming bytes reach the view through
 * the UpdateDelegate registered in Open, and the communicator switches the view on or off through
 * the ViewEnableDelegate. DeviceConnectedHandler, registered with the controller, reopens the link
 * and clears the view. Close deactivates the view and closes the communicator.
 */
using System;
using System.Windows.Forms;
using MiniRisc_IDE.Peripherals.View;
using MiniRisc_IDE.LogsysPanel.Serial;
using System.Timers;

namespace MiniRisc_IDE.Peripherals.Controlling
{
    class Usrt : Peripheral
    {
        public delegate void UpdateDelegate(Byte[] bytes);
        public delegate void DeviceConnectedDelegate();
        public delegate void ViewEnableDelegate(Boolean enabled);

        public Usrt(Control p, Controller c, byte ba, Control tb)
            : base(p, c, ba)
        {
            this.view = new View.UsrtView(p, this, tb);
            (this.view as UsrtView).Deactivate();

            this.controller.AddConnectedHandler(new DeviceConnectedDelegate(DeviceConnectedHandler));
        }

        #region Send
        public void Send(char c)
        {
            Send((byte)c);
        }

        public void Send(char[] chars)
        {
            Byte[] bytes = new Byte[chars.Length];
            for (int i = 0; i < chars.Length; i++)
            {
                // The cast keeps only the low 8 bits of each UTF-16 char, so U+017E becomes 0x7E;
                // an empty array sends an empty byte array.
                bytes[i] = (byte)chars[i];
            }
            Send(bytes);
        }

        public void Send(byte b)
        {
            Byte[] bytes = new Byte[1];
            bytes[0] = b;
            Send(bytes);
        }

        public void Send(Byte[] bytes)
        {
            (this.controller.GetSerialCommunicator()).Send(bytes);
        }
        #endregion

        public void Open()
        {
            // Registration has to come before Open, because the simulator's UsrtImpl.Open calls
            // the view-enable delegate straight away.
            this.controller.GetSerialCommunicator().AddUpdateDelegate(new UpdateDelegate(Update));
            this.controller.GetSerialCommunicator().AddViewEnableDelegate(new ViewEnableDelegate(ViewEnable));
            this.controller.GetSerialCommunicator().Open();
        }

        public override void Close()
        {
            base.Close();
            (this.view as UsrtView).Deactivate();
            // Close still works when the controller has no communicator.
            UsrtCommunicator c = this.controller.GetSerialCommunicator();
            if( c != null )
            {
                c.Close();
            }
        }

        private void Update(Byte[] received)
        {
            (this.view as UsrtView).Update(received);
        }

        public override void Update()
        {
        }

        /*
         * Metoda se poziva ukoliko se spoji uređaj.
         */
        private void DeviceConnectedHandler()
        {
            Open();
            (this.view as UsrtView).Clear();
        }

        private void ViewEnable(Boolean enabled)
        {
            if( enabled )
            {
                this.view.Enable();
            }
            else
            {
                this.view.Disable();
            }
        }
    }
}
