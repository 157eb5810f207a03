/*
 * Reads contactless card identifiers through a PC/SC reader wrapped by PCSCSmartCardReader,
 * following the Microsoft.PointOfService open, claim and enable sequence. Configurate builds the
 * reader from the configured name and UID length. Attach subscribes and opens it, Claim enables
 * data events, and Release and Detach undo these steps in reverse. Each data event is reported as
 * a successful roll and each error string as a failed one.
 */
using System;
using Microsoft.PointOfService;
using Brarovo.Framework.POS;
using log4net;
using Brarovo.Framework.Common.CardProcessor;
using ICardReaderConfig = Brarovo.Framework.Common.CardProcessor.ICardReaderConfig;
using Brarovo.Framework.Common;

namespace Brarovo.Input.Processors
{
    public sealed class PCSCGeneralCardProcessor : Framework.Common.CardProcessor.Processor
    {
        private readonly LogWrapper logWrapper = new LogWrapper(typeof(PCSCGeneralCardProcessor));

        private ILog LOG { get { return logWrapper.Log; } }

        private string deviceName;
        private Byte uidLength;
        private PCSCSmartCardReader scanner;

        public override bool CheckIsActive(ICardReaderConfig config)
        {
            return IsAvailable(config.PCSCCardReaderName);
        }

        public override void Configurate(ICardReaderConfig config)
        {
            deviceName = config.PCSCCardReaderName;
            // With no configured length the UID length is 4. Each call to Configurate replaces the
            // reader object.
            uidLength = config.PCSCCardUIDLength ?? 4;
            scanner = new PCSCSmartCardReader(deviceName, uidLength);
        }

        public override void Attach()
        {
            scanner.DataEvent += scanner_DataEvent;
            scanner.ErrorStringEvent += scanner_ErrorStringEvent;
            // Subscribing before Open means events raised right after opening already reach the
            // handlers.
            scanner.Open();
        }

        public override void Detach()
        {
            scanner.Close();
            scanner.ErrorStringEvent -= scanner_ErrorStringEvent;
            scanner.DataEvent -= scanner_DataEvent;
        }

        public override void Claim()
        {
            try
            {
                // base.Claim runs only if the claim and both enable steps succeed. Any failure is
                // logged and swallowed, so callers never see an exception.
                scanner.Claim(1000);
                scanner.DeviceEnabled = true;
                scanner.DataEventEnabled = true;
                base.Claim();
            }
            catch (Exception e)
            {
                LOG.Warn("Cannot claim pcsc card reader.", e);
            }
        }

        public override void Release()
        {
            try
            {
                // Reverses Claim: events and then the device are disabled before the claim is
                // released.
                scanner.DataEventEnabled = false;
                scanner.DeviceEnabled = false;
                scanner.Release();
                base.Release();
            }
            catch (Exception e)
            {
                LOG.Warn("Cannot release pcsc card reader (claimed by another application?).", e);
            }
        }

        public static bool IsAvailable(string device)
        {
            // An empty or null name returns false without querying PCSCSmartCardReader.
            return !String.IsNullOrEmpty(device) && PCSCSmartCardReader.IsAvailable(device);
        }

        private void scanner_DataEvent(object sender, DataEventArgs e)
        {
            // The tag id plus a trailing '/' fills the second track, and the third track carries
            // the literal "jetton".
            MagnetTrackData magnetData = new MagnetTrackData(string.Empty, scanner.CurrentTagIdString + "/", "jetton");
            OnCardRollSucceeded(this, new Framework.Common.EventArgs<MagnetTrackData>(magnetData));
        }

        private void scanner_ErrorStringEvent(object sender, EventArgs<string> e)
        {
            OnCardRollFailed(this, new Framework.Common.EventArgs<Object>(e.Value));
        }
    }
}
