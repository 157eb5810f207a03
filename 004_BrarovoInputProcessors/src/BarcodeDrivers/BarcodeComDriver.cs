/*
 * Reads barcodes from a serial port at 9600 baud. DataReceived copies incoming chars into a shared
 * buffer, and once a CR or LF appears the trimmed text is raised through BarcodeScanned, after
 * CardRollCompleted. The first chunk of each scan raises CardRollStarted and arms a three-second
 * timeout that clears the buffer and raises CardRollFailed, unless a completed scan or a read
 * error cancels it first. SerialPort raises its events on a worker thread, so the buffer and cts
 * are shared under lockObject. Open sizes and allocates the buffer, so it must run before data
 * arrives.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Brarovo.Framework.Common;
using Brarovo.Front.Localization.Resources;

namespace Brarovo.Input.Processors.BarcodeDrivers {
	internal sealed class BarcodeComDriver : BarcodeDriver {
		private static readonly ILog Log = LogFactory.Instance.GetLogger(typeof (BarcodeComDriver));
		private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(3);

		/// <summary>
		/// Replaced at the start of each scan; cancelling it stops that scan's timeout continuation
		/// from running.
		/// </summary>
		private CancellationTokenSource cts;
		private bool isReadStart;
		private readonly object lockObject = new object();

		private readonly char[] newLine = "\r\n".ToCharArray();

		private readonly string comPort;

		private const int BaudRate = 9600;

		private System.IO.Ports.SerialPort port;

		private readonly BarcodeBuffer buffer = new BarcodeBuffer();

		public BarcodeComDriver(string comPort) {
			this.comPort = comPort;
		}

		private void ClearBuffer() {
			if (port != null){ 
				buffer.Clear();
			}
		}

		public override bool Enabled {
			get { return port != null && port.IsOpen; }
			// The setter ignores its value; Enabled reflects only whether the port exists and is
			// open.
			set { }
		}
		
		public override void Open() {
			if (Enabled) {
				return;
			}

			Close();
			port = new System.IO.Ports.SerialPort(comPort, BaudRate);

			lock (lockObject) {
				// With the default 4096-byte read buffer this allows 2048 chars per scan.
				buffer.Size = port.ReadBufferSize / 2;
				ClearBuffer();
			}

			try {
				port.Open();
			}
			catch (Exception ex) {
				Log.Warn("Cannot open port: " + ex.Message);
			}
			Log.Info("Barcode driver opened on port " + comPort);

			port.PinChanged += port_PinChanged;
			port.DataReceived += port_DataReceived;
			port.ErrorReceived += port_ErrorReceived;
		}

		public override void Close() {
			if (port != null && port.IsOpen) {
				port.Close();
			}
			port = null;
		}

		private static void port_PinChanged(object sender, System.IO.Ports.SerialPinChangedEventArgs e) {}

		private void port_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e) {
			if (port == null) {
				Log.Warn("port == null");
				return;
			}
			if (e.EventType == System.IO.Ports.SerialData.Chars) {
				try {
					lock (lockObject) {
						// An empty buffer means these chars begin a new scan.
						isReadStart = buffer.Length == 0;
					}
					if (isReadStart) {
						lock (lockObject) {
							cts = new CancellationTokenSource();
						}
						OnCardRollStarted(this, EventArgs.Empty);
						// NotOnCanceled skips the continuation once cts is cancelled. The
						// IsCancellationRequested check under the lock covers a cancel that lands
						// after the delay has already finished.
						Task.Delay(Timeout, cts.Token).ContinueWith(_ =>{
							bool isTimedOut = false;
							lock (lockObject){
								if (!cts.IsCancellationRequested){
									ClearBuffer();
									isTimedOut = true;
								}
							}
							if (isTimedOut) {
								OnCardRollFailed(this, new EventArgs<object>(InputProcessorsLocalResources.TimeoutBarcodeReader));								
							}
						}, TaskContinuationOptions.NotOnCanceled);
					}
					var buf = new char[port.BytesToRead];
					var len = port.Read(buf, 0, buf.Length);
					lock (lockObject) {
						// CopyTo throws ArgumentException when the chars do not fit after Length,
						// and the catch below reports that as a buffer overflow.
						buf.CopyTo(buffer.Data, buffer.Length);
						buffer.Length += len;
					}
				}
				catch (Exception ex) {
					// Exceptions matching neither branch are swallowed, and the handler goes on to
					// the barcode check.
					var argumentException = ex as ArgumentException;
					if (argumentException != null) {
						Log.Warn("ArgumentException = " + argumentException.Message);
						lock (lockObject) {
							ClearBuffer();
							if (cts != null){						
								cts.Cancel();						
							}
						}
						OnCardRollFailed(this, new EventArgs<object>(InputProcessorsLocalResources.BufferOverflow));
						return;
					} else if (IsSerialIoException(ex)) {
						Log.Warn("Connection error = " + ex.Message);
						lock (lockObject) {
							if (cts != null){
								cts.Cancel();
							}
						}
						OnCardRollFailed(this, new EventArgs<object>(InputProcessorsLocalResources.ConnectionError));
						return;
					}
				}
			} else if (e.EventType == System.IO.Ports.SerialData.Eof) {
				Log.Info("e.EventType == SerialData.Eof");
			}

			// Runs for every event type, so a completed code already in the buffer is also picked
			// up on Eof.
			string barcode;
			lock (lockObject) {
				barcode = GetBarcode();
				if (barcode != null){
					Log.Info("Barcode Scanned: code=" + barcode);
					if (cts != null){
						cts.Cancel();
					}
					ClearBuffer();	
				}
			}

			if (barcode == null) {
				return;
			}

			OnCardRollCompleted(this, EventArgs.Empty);
			OnBarcodeScanned("<ComDriver portName=" + port.PortName + "/>", barcode);
		}

		/// <summary>
		/// A line error drops the partial scan but leaves its timeout running, so the timeout can
		/// still report a failure later.
		/// </summary>
		private void port_ErrorReceived(object sender, System.IO.Ports.SerialErrorReceivedEventArgs e) {
			Log.Warn("Error Receives: EventType=" + e.EventType);
			lock (lockObject) {
				ClearBuffer();
			}
		}

		private string GetBarcode() {
			// The whole array is converted, including the unused zero chars after Length. Example:
			// Data holding 123, CR, LF and then zeros yields "123" after trimming zeros and then
			// CR/LF. Without a CR or LF the method yields null and the scan keeps buffering.
			var str = new string(buffer.Data);
			if (str.IndexOfAny(newLine) == -1) {
				return null;
			}
			return str.Trim('\0').Trim(newLine);
		}

		public event EventHandler CardRollStarted;

		private void OnCardRollStarted(object sender, EventArgs e) {
			if (CardRollStarted != null) {
				CardRollStarted(sender, e);
			}
		}

		public event EventHandler CardRollCompleted;

		private void OnCardRollCompleted(object sender, EventArgs e) {
			var handler = CardRollCompleted;
			if (handler != null) {
				handler(this, EventArgs.Empty);
			}
		}

		public event EventHandler<EventArgs<object>> CardRollFailed;

		private void OnCardRollFailed(object sender, EventArgs<object> e) {
			if (CardRollFailed != null) {
				CardRollFailed(sender, e);
			}
		}

		/// <summary>
		/// Lists the exception types that port access and reads can raise on a closed, removed or
		/// inaccessible port.
		/// </summary>
		private static bool IsSerialIoException(Exception e) {
			return e is InvalidOperationException ||
			       e is ArgumentException ||
			       e is System.IO.IOException ||
			       e is UnauthorizedAccessException ||
			       e is TimeoutException;
		}
	}
}
