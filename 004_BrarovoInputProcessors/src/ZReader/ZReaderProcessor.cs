/*
 * Finds a Z reader by ZUSBProxy enumeration during CheckIsActive, opens it in Attach and starts a
 * background thread that polls it every 150 ms. Detach clears the working flag, waits for the
 * thread and then closes the reader. The last number seen is kept between polls, so a card is
 * reported only when the number differs from the previous poll's result. A card that is removed
 * and put back is reported again. Only CardRollSucceeded is raised.
 */
using System;
using System.Globalization;
using System.Threading;
using log4net;
using Brarovo.Framework.Common;
using Brarovo.Framework.Common.CardProcessor;
using Brarovo.Input.Processors.ZReader;

namespace Brarovo.Input.Processors
{
    /// <summary>
    /// Polls the first Z reader found on a background thread and reports each card put on it, with
    /// its number in decimal as track 2. A card is reported once while it stays on the reader.
    /// </summary>
    public sealed class ZReaderProcessor : Processor
    {
        private static readonly ILog Log = LogFactory.Instance.GetLogger(typeof(ZReaderProcessor));

        private const int TimeoutBetweenCheck = 150;

        private ZP_PORT_INFO? port;
        private IntPtr reader;
        private Thread background;
        private volatile bool working;

        public override bool CheckIsActive(ICardReaderConfig config)
        {
            // The port is cleared first, so a reader found by an earlier check does not count when
            // none is found now.
            port = null;
            try
            {
                ZUSBProxy.ZR_EnumReaders(ReaderFound, IntPtr.Zero);
            }
            catch (DllNotFoundException ex)
            {
                Log.Debug("Z reader library not found.", ex);
            }
            return port != null;
        }

        private bool ReaderFound(ZR_RD_INFO info, ref ZP_PORT_INFO portInfo, IntPtr userData)
        {
            Log.DebugFormat("Z reader {0} #{1} found on {2}", info.nType, info.nSn, portInfo.szName);
            port = portInfo;
            // Returning false after recording the port is what keeps the first reader found.
            return false;
        }

        /// <summary>
        /// A reader that cannot be opened is only logged, and no polling thread starts.
        /// </summary>
        public override void Attach()
        {
            // This guards against a second Attach while polling and against attaching when no
            // reader was found.
            if (working || port == null)
                return;
            var address = new ZP_PORT_ADDR { nType = port.Value.nType, pName = port.Value.szName };
            int result = ZUSBProxy.ZR_Rd_Open(out reader, ref address);
            if (result != ZUSBProxy.S_OK)
            {
                Log.ErrorFormat("Cannot open Z reader on {0}: {1:X8}", address.pName, result);
                return;
            }
            working = true;
            background = new Thread(DoCheck) { IsBackground = true };
            background.Start();
        }

        public override void Detach()
        {
            if (!working)
                return;
            working = false;
            // Waiting for the thread before closing keeps DoCheck from polling a closed handle;
            // the wait can last up to one 150 ms sleep.
            background.Join();
            ZUSBProxy.ZR_Rd_Close(reader);
        }

        private void DoCheck()
        {
            string lastCard = null;
            while (working)
            {
                Thread.Sleep(TimeoutBetweenCheck);
                var card = new ZR_CARD_INFO { nNum = new byte[16] };
                // The first 8 of the 16 bytes become an unsigned 64-bit number in the machine's
                // byte order, printed in decimal with no culture formatting.
                string number = ZUSBProxy.ZR_Rd_FindCard(reader, ref card) == ZUSBProxy.S_OK
                    ? BitConverter.ToUInt64(card.nNum, 0).ToString(CultureInfo.InvariantCulture)
                    : null;
                if (number != null && number != lastCard)
                {
                    OnCardRollSucceeded(this, new EventArgs<MagnetTrackData>(new MagnetTrackData(null, number, null)));
                }
                // A failed poll sets lastCard to null, so the same card read again after a gap
                // counts as a new card.
                lastCard = number;
            }
        }
    }
}
