// Stand-in for a PC/SC contactless card reader; no PC/SC library or reader can be had here. A
// reader is plugged in by its name with Connect, and a tag presented with PresentTag; an opened,
// claimed and enabled reader with data events on reports it through DataEvent, its id in
// CurrentTagIdString as hex: the first uidLength bytes, or all of them when no length is given.
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Framework.Common;
using Microsoft.PointOfService;

namespace Brarovo.Framework.POS
{
    public class PCSCSmartCardReader
    {
        private static readonly HashSet<string> connected = new HashSet<string>();
        private static readonly List<PCSCSmartCardReader> opened = new List<PCSCSmartCardReader>();

        private readonly string deviceName;
        private readonly byte uidLength;
        private bool claimed;

        public PCSCSmartCardReader(string deviceName)
            : this(deviceName, 0)
        {
        }

        public PCSCSmartCardReader(string deviceName, byte uidLength)
        {
            this.deviceName = deviceName;
            this.uidLength = uidLength;
        }

        public static void Connect(string deviceName)
        {
            lock (connected)
                connected.Add(deviceName);
        }

        public static bool IsAvailable(string deviceName)
        {
            lock (connected)
                return connected.Contains(deviceName);
        }

        public static void PresentTag(string deviceName, byte[] uid)
        {
            PCSCSmartCardReader[] readers;
            lock (opened)
                readers = opened.Where(reader => reader.deviceName == deviceName).ToArray();
            foreach (var reader in readers)
                reader.Deliver(uid);
        }

        private void Deliver(byte[] uid)
        {
            if (!claimed || !DeviceEnabled || !DataEventEnabled)
                return;
            int length = uidLength == 0 ? uid.Length : Math.Min(uidLength, uid.Length);
            CurrentTagIdString = HexStringHelper.ToHexString(uid, 0, length);
            DataEvent?.Invoke(this, new DataEventArgs());
        }

        public event EventHandler<DataEventArgs> DataEvent;

        public event EventHandler<EventArgs<string>> ErrorStringEvent;

        public string CurrentTagIdString { get; private set; }

        public bool DeviceEnabled { get; set; }

        public bool DataEventEnabled { get; set; }

        public void Open()
        {
            lock (opened)
                opened.Add(this);
        }

        public void Close()
        {
            lock (opened)
                opened.Remove(this);
            claimed = false;
        }

        /// <summary>
        /// Throws when the reader is not plugged in or not opened.
        /// </summary>
        public void Claim(int timeout)
        {
            if (!IsAvailable(deviceName))
                throw new InvalidOperationException("PC/SC reader '" + deviceName + "' is not connected.");
            lock (opened)
                if (!opened.Contains(this))
                    throw new InvalidOperationException("PC/SC reader '" + deviceName + "' is not open.");
            claimed = true;
        }

        public void Release()
        {
            claimed = false;
        }
    }
}
