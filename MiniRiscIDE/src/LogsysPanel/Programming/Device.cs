/*
 * Programs a board over JTAG for Controller. Every call goes to the shared Jtag instance, and a
 * completion callback marks the controller's target as running when programming succeeds.
 */
using JTAG.SVF;

namespace MiniRisc_IDE.LogsysPanel.Programming
{
    class Device : Programmer
    {
        private Controller controller;

        public Device() { }

        public bool IsConnected() { return Jtag.Instance.IsConnected(); }

        private void UpdateDeviceList() { }

        public bool Reset(bool state) { return Jtag.Instance.Reset(state); }
        public bool Reset() { return Jtag.Instance.Reset(); }

        /// <summary>
        /// Throws CommunicationException when no board is connected. The done handler is registered
        /// before programming starts, so it is in place for the completion report.
        /// </summary>
        public void ProgramDevice(SVFProgressEventDelegate d, Controller c)
        {
            if (!Jtag.Instance.IsConnected()) throw new CommunicationException("Please connect a device before programming!");

            Jtag.Instance.RegisterProgrammingDoneHandler(ProgrammingDone);
            Jtag.Instance.ProgramDevice(d, c);
        }

        /// <summary>
        /// Marks the communicator as running once JTAG reports that programming succeeded. The
        /// controller must already be set.
        /// </summary>
        private void ProgrammingDone(bool success)
        {
            if (success)
                controller.SetRunning();
        }

        /// <summary>
        /// Controller.InitTarget calls this right after creating the device.
        /// </summary>
        public void SetController(Controller c) { this.controller = c; }

        public void AddMessageEventHandler(CompilerMessageEventDelegate eventMessageDelegate) { Jtag.Instance.AddMessageEventHandler(eventMessageDelegate); }
    }
}
