/*
 * Sets the shared contract for barcode sources: Open, Close and an Enabled flag. Subclasses raise
 * the BarcodeScanned event through OnBarcodeScanned, passing a source name and the scanned code.
 */
namespace Brarovo.Input.Processors.BarcodeDrivers {
	internal abstract class BarcodeDriver {
		public abstract bool Enabled { get; set; }

		public abstract void Open();

		public abstract void Close();

		public delegate void BarcodeScannedHandler(object sender, string name, string data);

		public event BarcodeScannedHandler BarcodeScanned;

		public delegate void ScanerErrorHandler(object sender, string data);

		protected void OnBarcodeScanned(string name, string data) {
			BarcodeScannedHandler handler = BarcodeScanned;
			if (handler != null) {
				handler(this, name, data);
			}
		}
	}
}
