/*
 * Polls a Parsec reader through PRx08 on a dedicated thread. Open enumerates readers until at
 * least one is found, opens device 0 and starts the poll loop. Every 150 ms the loop reads the
 * card number and raises CardDetected on that thread. Close closes the reader and aborts the
 * thread.
 */
using System;
using System.Globalization;
using System.Threading;
using log4net;
using Brarovo.Framework.Common;

namespace Brarovo.Input.Processors.Parsec {
	public class ParsecUtil {
		private static readonly ILog Log = LogFactory.Instance.GetLogger(typeof(ParsecUtil));

		public const string LibraryName = "prx08.dll";

		private const int DeviceNumber = 0;

		private const int TimeoutBetweenCheck = 150;
		private Thread background;

		/// <summary>
		/// Zero means no reader has been found yet, so each Open enumerates again until one
		/// appears; a nonzero count is kept.
		/// </summary>
		private int enumeratedReaders;

		private readonly object enumerationSyncObj = new object();

		private bool Working {
			get { return background != null && background.IsAlive; }
		}

		public bool IsReaderHex { private get; set; }

		private void DoCheck() {
			try {
				while (true) {
					Thread.Sleep(TimeoutBetweenCheck);
					short method;
					// Receives the raw UID bytes in hex mode, and count says how many of them are
					// valid.
					byte[] uidValue = new byte[256];
					short count = 0;
					ulong uid = 0;
					// An Ok status means a card was read. Hex mode formats the first count raw
					// bytes; otherwise the numeric UID is printed in invariant-culture decimal.
					if (
						(IsReaderHex
							? PRx08.ReadCardNumberRaw(DeviceNumber, out method, uidValue, out count)
							: PRx08.ReadCardNumber(DeviceNumber, out uid)) == PRx08.Result.Ok) {
						string data = IsReaderHex
							? HexStringHelper.ToHexString(uidValue, 0, count)
							: uid.ToString(CultureInfo.InvariantCulture);
						if (!string.IsNullOrEmpty(data)) {
							FireCardDetected(data);
						}
					}
				}
			}
			catch (ThreadAbortException) {
				// The Abort from StopCheckThread ends the loop here; no other exception is caught.
				Log.Debug("Parsec card check aborted");
			}
		}

		public event EventHandler<EventArgs<string>> CardDetected;

		private void FireCardDetected(string data) {
			Log.DebugFormat("Parsec card detected [{0}]", data);
			var handler = CardDetected;
			if (handler != null) {
				handler(this, new EventArgs<string>(data));
			}
		}

		private bool EnumerateIfNeded() {
			Log.DebugFormat("Before enumeration [{0}]", enumeratedReaders);
			lock (enumerationSyncObj) {
				if (enumeratedReaders == 0) {
					enumeratedReaders = PRx08.Enumerate();
				}
				Log.DebugFormat("After enumeration [{0}]", enumeratedReaders);
				return enumeratedReaders != 0;
			}
		}

		public void Open() {
			if (!EnumerateIfNeded()) {
				return;
			}
			var stat = PRx08.OpenReader(DeviceNumber);
			if (stat != PRx08.Result.Ok) {
				Log.DebugFormat("Error opening reader [{0}]", stat);
				return;
			}
			StartCheckThread();
		}

		private void StartCheckThread() {
			if (!Working) {
				// A new Thread is a foreground thread by default, so it keeps the process running
				// until Close aborts it.
				background = new Thread(DoCheck);
				background.Start();
			}
		}

		public void Close() {
			// Runs whether or not Open opened the reader. A failed close is only logged before the
			// thread is stopped.
			var code = PRx08.CloseReader(DeviceNumber);
			if (code != PRx08.Result.Ok) {
				Log.DebugFormat("Error closing reader [{0}]", code);
			}
			StopCheckThread();
		}

		private void StopCheckThread() {
			if (Working) {
				background.Abort();
			}
		}
	}
}
