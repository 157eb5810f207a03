// Stand-in for the OPOS scanner control's interop library (OposScanner_1_8_Lib), which can't be
// had here. A scanner is plugged in by its device name with Connect, and a barcode presented with
// Scan; an opened, claimed and enabled control with data events on reports it through DataEvent,
// then turns data events off until the caller turns them on again.
using System.Collections.Generic;
using System.Linq;

namespace OposScanner_1_8_Lib
{
    public enum OPOS_Constants
    {
        OPOS_SUCCESS = 0,
        OPOS_FOREVER = -1,
        OPOS_E_CLOSED = 101,
        OPOS_E_NOTCLAIMED = 103,
        OPOS_E_NOEXIST = 109,
    }

    public delegate void DataEventHandler(int Status);

    public delegate void ErrorEventHandler(int ResultCode, int ResultCodeExtended, int ErrorLocus, ref int pErrorResponse);

    public delegate void DirectIOEventHandler(int EventNumber, ref int pData, ref string pString);

    public delegate void StatusUpdateEventHandler(int Data);

    public interface OPOSScanner
    {
        int Open(string DeviceName);
        int ClaimDevice(int Timeout);
        int ReleaseDevice();
        int Close();
        bool DeviceEnabled { get; set; }
        bool FreezeEvents { get; set; }
        bool DataEventEnabled { get; set; }
        bool AutoDisable { get; set; }
        string ScanData { get; }
    }

    public interface _IOPOSScannerEvents_Event
    {
        event DataEventHandler DataEvent;
        event ErrorEventHandler ErrorEvent;
        event DirectIOEventHandler DirectIOEvent;
        event StatusUpdateEventHandler StatusUpdateEvent;
    }

    public class OPOSScannerClass : OPOSScanner, _IOPOSScannerEvents_Event
    {
        private static readonly HashSet<string> connected = new HashSet<string>();
        private static readonly List<OPOSScannerClass> opened = new List<OPOSScannerClass>();

        private string deviceName;
        private bool claimed;
        private bool deviceEnabled;

        public static void Connect(string deviceName)
        {
            lock (connected)
                connected.Add(deviceName);
        }

        public static void Scan(string deviceName, string data)
        {
            OPOSScannerClass[] scanners;
            lock (opened)
                scanners = opened.Where(scanner => scanner.deviceName == deviceName).ToArray();
            foreach (var scanner in scanners)
                scanner.Deliver(data);
        }

        private void Deliver(string data)
        {
            if (!deviceEnabled || !DataEventEnabled || FreezeEvents)
                return;
            ScanData = data;
            DataEventEnabled = false;
            if (AutoDisable)
                deviceEnabled = false;
            DataEvent?.Invoke(0);
        }

        public event DataEventHandler DataEvent;
        /// <summary>
        /// This stub never raises ErrorEvent, DirectIOEvent or StatusUpdateEvent, unlike the OPOS
        /// scanner control, which raises ErrorEvent when input fails and StatusUpdateEvent when the
        /// device status changes.
        /// </summary>
        public event ErrorEventHandler ErrorEvent;
        public event DirectIOEventHandler DirectIOEvent;
        public event StatusUpdateEventHandler StatusUpdateEvent;

        public int Open(string DeviceName)
        {
            lock (connected)
                if (!connected.Contains(DeviceName))
                    return (int)OPOS_Constants.OPOS_E_NOEXIST;
            deviceName = DeviceName;
            lock (opened)
                opened.Add(this);
            return (int)OPOS_Constants.OPOS_SUCCESS;
        }

        /// <summary>
        /// Timeout is ignored and any opened control is claimed at once, unlike the OPOS control,
        /// which waits up to Timeout and fails when another holder keeps the device.
        /// </summary>
        public int ClaimDevice(int Timeout)
        {
            if (deviceName == null)
                return (int)OPOS_Constants.OPOS_E_CLOSED;
            claimed = true;
            return (int)OPOS_Constants.OPOS_SUCCESS;
        }

        public int ReleaseDevice()
        {
            if (!claimed)
                return (int)OPOS_Constants.OPOS_E_NOTCLAIMED;
            claimed = false;
            deviceEnabled = false;
            return (int)OPOS_Constants.OPOS_SUCCESS;
        }

        public int Close()
        {
            if (deviceName == null)
                return (int)OPOS_Constants.OPOS_E_CLOSED;
            ReleaseDevice();
            lock (opened)
                opened.Remove(this);
            deviceName = null;
            return (int)OPOS_Constants.OPOS_SUCCESS;
        }

        /// <summary>
        /// Only a claimed device can be enabled; otherwise the value stays as it was.
        /// </summary>
        public bool DeviceEnabled
        {
            get { return deviceEnabled; }
            set
            {
                if (claimed)
                    deviceEnabled = value;
            }
        }

        public bool FreezeEvents { get; set; }

        public bool DataEventEnabled { get; set; }

        public bool AutoDisable { get; set; }

        public string ScanData { get; private set; }
    }
}
