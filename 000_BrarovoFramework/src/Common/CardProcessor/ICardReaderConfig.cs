using System.Collections.Generic;

namespace Brarovo.Framework.Common.CardProcessor
{
    /// <summary>
    /// Reader settings as the processors read them.
    /// </summary>
    public interface ICardReaderConfig
    {
        bool Configured { get; }

        // Keyboard card reader
        bool IsUnicode { get; }
        List<int> CardReaderPrefix { get; }
        List<int> CardReaderSuffix { get; }
        uint Timeout { get; }

        // POS for .NET magnetic stripe reader
        bool IsPOSCardReader { get; }
        string ServiceObjectName { get; }

        // Barcode scanners
        List<string> OPOSBarcodeScanerName { get; }
        List<string> ComBarcodeScanerPort { get; }
        bool UseKeyboardBarcodeScaner { get; }
        uint BarcodeReaderTimeout { get; }

        // Serial card reader
        string ComBraratroCardPort { get; }
        int? ComCardReaderBaudrate { get; }
        string ComCardReaderTrackPattern { get; }
        int? ComCardReaderMinBytes { get; }
        string ComCardReaderPrefix { get; }
        string ComCardReaderSuffix { get; }
        bool ComCardReaderHex { get; }
        int? ComCardReaderHexToDec { get; }
        bool ComCardReaderIsHardwareFlowControl { get; }
        bool ComCardReaderAddTrailingSlash { get; }

        // Kodos and Proximus serial readers
        string KodosPortName { get; }
        string KodosPrefix { get; }
        string KodosSuffix { get; }
        string ProximusPortName { get; }
        int? ProximusDataLength { get; }

        // PC/SC contactless reader
        string PCSCCardReaderName { get; }
        byte? PCSCCardUIDLength { get; }

        // Parsec reader
        bool ParsecReaderEnabled { get; }
        bool ParsecReaderHex { get; }
    }

    /// <summary>
    /// The card prefix and suffix keys of a reader that types into the keyboard.
    /// </summary>
    public interface INonPOSCardReaderConfig
    {
        List<int> CardReaderPrefix { get; }
        List<int> CardReaderSuffix { get; }
    }
}
