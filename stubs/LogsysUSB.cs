// Stand-in for the USB cable driver library of the development board (device list, device,
// control endpoint, plug-and-play messages). No hardware is reached: the list holds one stand-in
// cable, every control transfer completes, and no removal or plug-and-play event is ever raised.
using System;

namespace Utils.PnPMessage
{
    public class PnPEventArgs : EventArgs
    {
    }

    public delegate void PnPEventHandler(object sender, PnPEventArgs e);

    /// <summary>
    /// Stand-in: keeps the registered interfaces and never raises PnPEvent.
    /// </summary>
    public class PnPMessageHandler
    {
        public event PnPEventHandler PnPEvent;

        public void RegisterInterface(Guid interfaceGuid)
        {
        }
    }
}

namespace LogsysUSB
{
    using Utils.PnPMessage;

    public delegate void DeviceListChangedDelegate(object sender, EventArgs e);
    public delegate void LogsysUSBDeviceRemovedDelegate(object sender, EventArgs e);

    public enum USBTransferDirection { OUT, IN }
    public enum USBRequestType { Vendor }
    public enum Recipient { Device }
    public enum USBTransferState { PENDING, COMPLETED }

    public class USBSetupPacket
    {
        public USBTransferDirection Direction;
        public USBRequestType RequestType;
        public Recipient Recipient;
        public byte bRequest;
        public ushort wValue;
        public ushort wIndex;
    }

    public class LogsysUSBTransfer
    {
        public int EndpointAddress;
        public USBSetupPacket SetupPacket = new USBSetupPacket();
        public USBTransferState TransferState = USBTransferState.PENDING;
    }

    /// <summary>
    /// Stand-in: one entry of the device list.
    /// </summary>
    public class LogsysUSBDeviceListItem
    {
        private string productName;

        public LogsysUSBDeviceListItem(string productName)
        {
            this.productName = productName;
        }

        public string ProductName
        {
            get { return productName; }
        }
    }

    /// <summary>
    /// Stand-in: after Refresh the list holds one stand-in cable for each registered GUID.
    /// DeviceListChanged is never raised.
    /// </summary>
    public class LogsysUSBDeviceList
    {
        private int guidCount;
        private LogsysUSBDeviceListItem[] devices = new LogsysUSBDeviceListItem[0];

        public event DeviceListChangedDelegate DeviceListChanged;

        public LogsysUSBDeviceList(PnPMessageHandler pnpMessageHandler)
        {
        }

        public void AddGuid(Guid guid, bool refresh)
        {
            guidCount++;
        }

        public void Refresh()
        {
            devices = new LogsysUSBDeviceListItem[guidCount];
            for (int i = 0; i < guidCount; i++)
                devices[i] = new LogsysUSBDeviceListItem("LOGSYS Development Cable (stand-in)");
        }

        public LogsysUSBDeviceListItem[] ConnectedDevices
        {
            get { return devices; }
        }

        public LogsysUSBDeviceListItem this[int index]
        {
            get { return devices[index]; }
        }
    }

    /// <summary>
    /// Stand-in: an opened cable. DeviceRemoved is never raised.
    /// </summary>
    public class LogsysUSBDevice
    {
        private LogsysUSBControlEndpoint controlEndpoint = new LogsysUSBControlEndpoint();

        public event LogsysUSBDeviceRemovedDelegate DeviceRemoved;

        public LogsysUSBDevice(LogsysUSBDeviceListItem item, PnPMessageHandler pnpMessageHandler)
        {
        }

        public LogsysUSBControlEndpoint ControlEndpoint
        {
            get { return controlEndpoint; }
        }

        public void Close()
        {
        }
    }

    /// <summary>
    /// Stand-in: every transfer completes; an IN transfer reads back bytes of 1.
    /// </summary>
    public class LogsysUSBControlEndpoint
    {
        public void TransferData(byte[] data, int offset, int length, LogsysUSBTransfer transfer, int timeout)
        {
            if (transfer.SetupPacket.Direction == USBTransferDirection.IN)
                for (int i = 0; i < length; i++)
                    data[offset + i] = 1;
            transfer.TransferState = USBTransferState.COMPLETED;
        }
    }
}
