using System;
using System.IO;
using Brarovo.Framework.Common;
using Brarovo.Framework.Common.CardProcessor;

namespace Brarovo.Input.Processors.Parsec {
	public sealed class ParsecProcessor : Processor {
		private ParsecUtil parsecUtil;

		private bool isReaderHex;

		private void parsecUtil_CardDetected(object sender, EventArgs<string> e) {
			var tdata = new MagnetTrackData(null, e.Value, null);
			OnCardRollSucceeded(this, new EventArgs<MagnetTrackData>(tdata));
		}

		public override void Attach() {
			if (parsecUtil == null) {
				parsecUtil = new ParsecUtil();
				parsecUtil.CardDetected += parsecUtil_CardDetected;
			}
			parsecUtil.IsReaderHex = isReaderHex;
			parsecUtil.Open();
		}

		public override bool CheckIsActive(ICardReaderConfig config) {
			// The hex flag is only stored here and is applied in Attach, so this must run before
			// Attach for the setting to take effect.
			isReaderHex = config.ParsecReaderHex;
			// The library is looked for in the application folder, where it is loaded from, whatever
			// the current directory. The reader also needs a 32-bit process.
			return config.ParsecReaderEnabled && File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ParsecUtil.LibraryName)) && !Environment.Is64BitProcess;
		}

		public override void Detach() {
			if (parsecUtil != null) {
				parsecUtil.Close();
			}
		}
	}
}
