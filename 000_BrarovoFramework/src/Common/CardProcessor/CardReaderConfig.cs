/*
 * A mutable settings object that implements both reader interfaces, so one instance can be passed
 * wherever either one is expected while the processors only read it. Every setting is a plain
 * auto-property with no checks of its own, and only the lists and the Kodos masks have initial
 * values.
 */
using System.Collections.Generic;

namespace Brarovo.Framework.Common.CardProcessor
{
    /// <summary>
    /// Plain reader settings for a caller to fill in. Lists start empty and the Kodos masks
    /// empty, so an unset reader is simply inactive.
    /// </summary>
    public class CardReaderConfig : ICardReaderConfig, INonPOSCardReaderConfig
    {
        public bool Configured { get; set; }

        public bool IsUnicode { get; set; }
        /// <summary>
        /// One property satisfies both ICardReaderConfig and INonPOSCardReaderConfig, so both
        /// interfaces see the same list object, and a change made through one shows through the
        /// other.
        /// </summary>
        public List<int> CardReaderPrefix { get; set; } = new List<int>();
        public List<int> CardReaderSuffix { get; set; } = new List<int>();
        public uint Timeout { get; set; }

        public bool IsPOSCardReader { get; set; }
        public string ServiceObjectName { get; set; }

        /// <summary>
        /// These are lists, so several OPOS scanners and several serial scanner ports can be
        /// configured at once.
        /// </summary>
        public List<string> OPOSBarcodeScanerName { get; set; } = new List<string>();
        public List<string> ComBarcodeScanerPort { get; set; } = new List<string>();
        public bool UseKeyboardBarcodeScaner { get; set; }
        public uint BarcodeReaderTimeout { get; set; }

        public string ComBraratroCardPort { get; set; }
        /// <summary>
        /// The nullable numbers let a reader tell a value that was never set apart from zero.
        /// </summary>
        public int? ComCardReaderBaudrate { get; set; }
        public string ComCardReaderTrackPattern { get; set; }
        public int? ComCardReaderMinBytes { get; set; }
        public string ComCardReaderPrefix { get; set; }
        public string ComCardReaderSuffix { get; set; }
        public bool ComCardReaderHex { get; set; }
        public int? ComCardReaderHexToDec { get; set; }
        public bool ComCardReaderIsHardwareFlowControl { get; set; }
        public bool ComCardReaderAddTrailingSlash { get; set; }

        public string KodosPortName { get; set; }
        public string KodosPrefix { get; set; } = "";
        public string KodosSuffix { get; set; } = "";
        public string ProximusPortName { get; set; }
        public int? ProximusDataLength { get; set; }

        public string PCSCCardReaderName { get; set; }
        /// <summary>
        /// This holds a length from 0 to 255, or null when no length is given.
        /// </summary>
        public byte? PCSCCardUIDLength { get; set; }

        public bool ParsecReaderEnabled { get; set; }
        public bool ParsecReaderHex { get; set; }
    }
}
