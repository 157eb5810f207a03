/*
 * Wraps an OPOS scanner COM object and hands each scanned barcode to the base driver's
 * OnBarcodeScanned, tagged with the device name. Open opens, claims and enables the named device,
 * and Close undoes those steps in reverse. Device errors go to ScanerError subscribers and are not
 * thrown.
 */
namespace Brarovo.Input.Processors.BarcodeDrivers {
	internal sealed class BarcodeOPOSDriver : BarcodeDriver {
		private static readonly log4net.ILog Log = Brarovo.Framework.Common.LogFactory.Instance.GetLogger(typeof(BarcodeOPOSDriver));

		private readonly string name;
		private readonly OposScanner_1_8_Lib.OPOSScannerClass driver;

		/// <summary>
		/// These are the same object as driver, seen through its control interface and its event
		/// interface.
		/// </summary>
		private readonly OposScanner_1_8_Lib.OPOSScanner iDriver;
		private readonly OposScanner_1_8_Lib._IOPOSScannerEvents_Event iEvents;

		public BarcodeOPOSDriver(string name) {
			this.name = name;
			driver = new OposScanner_1_8_Lib.OPOSScannerClass();
			iDriver = driver;
			iEvents = driver;
			iEvents.DataEvent += driver_DataEvent;
			iEvents.ErrorEvent += driver_ErrorEvent;
			iEvents.DirectIOEvent += driver_DirectIOEvent;
			iEvents.StatusUpdateEvent += driver_StatusUpdateEvent;
		}

		public string Name {
			get { return name; }
		}

		public override bool Enabled {
			get { return iDriver.DeviceEnabled; }
			set { iDriver.DeviceEnabled = value; }
		}

    private void ClearData() {
    }

    public override void Open() {
			// An enabled device counts as already open, so calling Open again does nothing.
			if (Enabled) {
        return;
      }
			ClearData();
			int result = iDriver.Open(Name);
			// Failures are only logged; Open returns without throwing and leaves the device
			// unopened. A device that opens but cannot be claimed is closed again.
			if (result != (int)OposScanner_1_8_Lib.OPOS_Constants.OPOS_SUCCESS) {
			  Log.Error("Cannot open driver result=" + result);
        return;
			}
		  
      result = iDriver.ClaimDevice((int)OposScanner_1_8_Lib.OPOS_Constants.OPOS_FOREVER);
      if (result != (int)OposScanner_1_8_Lib.OPOS_Constants.OPOS_SUCCESS) {
        Log.Error("Cannot claim driver result=" + result);
        iDriver.Close();
        return;
      }
      // AutoDisable is switched off so that the scanner stays enabled after each read instead of
      // disabling itself.
      iDriver.FreezeEvents = false;
			iDriver.DataEventEnabled = true;
			iDriver.AutoDisable = false;
			Enabled = true;
		}

		/// <summary>
		/// Disables the device first, then releases the claim and closes it.
		/// </summary>
		public override void Close() {
			Enabled = false;
			ClearData();
			iDriver.ReleaseDevice();
			iDriver.Close();
		}

		private void driver_DataEvent(int Status) {
      string scanData = iDriver.ScanData;
			Log.Info("scanData=" + scanData);
      OnBarcodeScanned("<OPOSDriver name=\"" + Name + "\"/>", scanData);
			// OPOS clears DataEventEnabled when it delivers a data event, so setting it again lets
			// the next scan through.
			iDriver.DataEventEnabled = true;
		}

		private void driver_ErrorEvent(int ResultCode, int ResultCodeExtended, int ErrorLocus, ref int pErrorResponse) {
			if (ScanerError != null) {
				ScanerError(this, "BarcodeProcessor::BarcodeOPOSDriver \"" + Name + "\" error.\nResultCode=" +
					ResultCode + ", ResultCodeExtended=" + ResultCodeExtended + ", ErrorLocus=" + ErrorLocus);
			}
		}

		private void driver_DirectIOEvent(int EventNumber, ref int pData, ref string pString) {

		}

		private void driver_StatusUpdateEvent(int Data) {

		}

		#region Properties

		public event ScanerErrorHandler ScanerError;

		#endregion
	}
}
