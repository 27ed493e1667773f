// Stand-in for the JTAG side of the development board's USB cable driver and its device
// database. No hardware is reached: opening with chain detection finds one device, every scan is
// accepted with TDO left zero, and nothing is compared.
using JTAG;

namespace JTAG
{
    public enum TDOMode
    {
        OnAlways,
        OffAtShiftDRIR_ON_OTHERWISE
    }
}

namespace DeviceDatabase
{
    /// <summary>
    /// Stand-in: holds the path of the device database file.
    /// </summary>
    public class JTAGDeviceDatabase
    {
        private string path;

        public JTAGDeviceDatabase(string path)
        {
            this.path = path;
        }
    }
}

namespace LogsysDevCable
{
    using LogsysUSB;

    /// <summary>
    /// Stand-in: the cable's JTAG interface.
    /// </summary>
    public class LogsysDevCable_JTAG : IJTAG
    {
        private const double DefaultTCKFrequency = 1000000.0;
        private bool isOpened;
        private int deviceCount;

        public LogsysDevCable_JTAG(LogsysUSBDevice device)
        {
            TCKFrequency = DefaultTCKFrequency;
        }

        public DeviceDatabase.JTAGDeviceDatabase DeviceDatabase { get; set; }
        public bool DetectJTAGChain { get; set; }
        public bool InstructionLengthCheck { get; set; }
        public bool StableStateCheck { get; set; }
        public bool StateTransitionBeforeShift { get; set; }
        public bool StateTransitionAfterShift { get; set; }
        public TDOMode TDOMode { get; set; }
        public int TimeOut { get; set; }
        public int SelectedDevice { get; set; }

        public bool IsOpened
        {
            get { return isOpened; }
        }

        /// <summary>
        /// The number of devices found in the chain by the last Open with DetectJTAGChain.
        /// </summary>
        public int DeviceCount
        {
            get { return deviceCount; }
        }

        public void Open()
        {
            isOpened = true;
            deviceCount = DetectJTAGChain ? 1 : 0;
        }

        public void Close()
        {
            isOpened = false;
        }

        public void Abort()
        {
        }

        public TAPControllerState DREndState { get; set; }
        public TAPControllerState IREndState { get; set; }
        public double TCKFrequency { get; set; }

        public void SetDefaultTCKFrequency()
        {
            TCKFrequency = DefaultTCKFrequency;
        }

        public void ResetTAPController()
        {
        }

        public void SetTAPControllerState(int state)
        {
        }

        public void SetTAPControllerState(int[] states)
        {
        }

        public void SetHDR(byte[] tdi, byte[] tdo, byte[] mask, byte[] smask, int length)
        {
        }

        public void SetHIR(byte[] tdi, byte[] tdo, byte[] mask, byte[] smask, int length)
        {
        }

        public void SetTDR(byte[] tdi, byte[] tdo, byte[] mask, byte[] smask, int length)
        {
        }

        public void SetTIR(byte[] tdi, byte[] tdo, byte[] mask, byte[] smask, int length)
        {
        }

        public void ScanDR(byte[] tdi, int tdiOffset, byte[] tdo, int tdoOffset, byte[] mask, int maskOffset,
            byte[] smask, int smaskOffset, int length, ScanDRMode mode)
        {
        }

        public void ScanIR(byte[] tdi, int tdiOffset, byte[] tdo, int tdoOffset, byte[] mask, int maskOffset,
            byte[] smask, int smaskOffset, int length)
        {
        }

        public void RunTest(TAPControllerState runState, long tckCount, TAPControllerState endState)
        {
        }
    }
}
