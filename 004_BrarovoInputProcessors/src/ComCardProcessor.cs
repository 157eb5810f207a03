/*
 * Reads card codes from a serial-port reader and reports them as card rolls. CardComDriver builds
 * a regex from the configuration and collects incoming bytes into a growing buffer. Once a line is
 * complete it matches the regex, takes the track or trackBin group, optionally converts hex to
 * decimal and raises CodeScanned. The processor creates the driver in Configurate, opens and
 * closes it in Attach and Detach, and wraps each code in MagnetTrackData for OnCardRollSucceeded.
 * Configurate must run before Enabled is read, because the getter dereferences driver.
 */
using System;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Text.RegularExpressions;
using System.Numerics;
using Brarovo.Framework.Common;
using Brarovo.Framework.Common.CardProcessor;
using Brarovo.Front.Localization.Resources;

namespace Brarovo.Input.Processors;

public sealed class ComCardProcessor : Processor
{
    /// <summary>
    /// Owns the SerialPort and the receive buffer: data keeps its largest size so far, length
    /// counts the bytes of the current read, and the stopwatch measures the time since the last
    /// read.
    /// </summary>
    internal sealed class CardComDriver
    {
        public delegate void CodeScannedHandler(object sender, string name, string data);

        /// <summary>
        /// In milliseconds; bytes left waiting longer than this before new ones arrive are thrown
        /// away as an incomplete read.
        /// </summary>
        private const long IntercharacterTimeout = 200L;

        private const string TrackGroupName = "track";

        private const string TrackBinGroupName = "trackBin";

        private readonly int baudRate;

        private readonly string comPort;

        private readonly string trackPattern;

        private readonly int minBytesToReceive;

        private readonly string dataPrefix;

        private readonly string dataSuffix;

        private readonly bool isDataHex;

        private readonly int? dataHexToDec;

        private readonly bool isHardwareFlowControl;

        private readonly Regex trackRegex;

        private readonly System.Diagnostics.Stopwatch intercharacterTimer = new System.Diagnostics.Stopwatch();

        private byte[] data;

        private int length;

        private SerialPort port;

        public event CodeScannedHandler CodeScanned;

        public CardComDriver(ICardReaderConfig config)
        {
            comPort = config.ComBraratroCardPort;
            // Without a configured rate, 9600 is used.
            baudRate = config.ComCardReaderBaudrate.GetValueOrDefault(9600);
            trackPattern = config.ComCardReaderTrackPattern;
            // A missing value gives 0, which turns off the byte-count trigger in
            // port_DataReceived.
            minBytesToReceive = config.ComCardReaderMinBytes.GetValueOrDefault();
            dataPrefix = config.ComCardReaderPrefix;
            dataSuffix = config.ComCardReaderSuffix;
            isDataHex = config.ComCardReaderHex;
            dataHexToDec = config.ComCardReaderHexToDec;
            isHardwareFlowControl = config.ComCardReaderIsHardwareFlowControl;

            string pattern;
            // A configured pattern is used as it stands and must name a track or trackBin group
            // itself; otherwise a default pattern of hex or decimal digits is built.
            if (!string.IsNullOrEmpty(trackPattern))
            {
                pattern = trackPattern;
            }
            else
            {
                pattern = isDataHex ? "(?<track>[0-9a-fA-F]+)" : "(?<track>\\d+)";
                if (!string.IsNullOrEmpty(dataPrefix) || !string.IsNullOrEmpty(dataSuffix))
                {
                    if (dataPrefix != null && dataPrefix.EndsWith("*"))
                        throw new BrarovoException(InputProcessorsLocalResources.CardProcessorInvalidPrefix);
                    if (dataSuffix != null && dataSuffix.StartsWith("*"))
                        throw new BrarovoException(InputProcessorsLocalResources.CardProcessorInvalidSuffix);
                    // Example: prefix "ID*=" and suffix "?" in decimal mode give
                    // ^ID.*=(?<track>\d+).$.
                    pattern = "^" + ConvertWildcards(dataPrefix) + pattern + ConvertWildcards(dataSuffix) + "$";
                }
            }

            try
            {
                // Singleline lets the dots from converted wildcards match line breaks as well.
                trackRegex = new Regex(pattern, RegexOptions.Compiled | RegexOptions.Singleline);
            }
            catch (ArgumentException ex)
            {
                Log.ErrorFormat("Invalid ComCardProcessor pattern: {0}", ex.Message);
                // An invalid pattern is reported with the invalid-prefix message.
                throw new BrarovoException(InputProcessorsLocalResources.CardProcessorInvalidPrefix);
            }
        }

        public bool Enabled
        {
            get { return port != null && port.IsOpen; }
        }

        public void Open()
        {
            // A port that is already open is kept; otherwise any old port is closed and a new one
            // is built.
            if (Enabled)
                return;

            Close();
            port = new SerialPort(comPort, baudRate);
            // Hardware flow control means RTS/CTS handshaking with DTR raised.
            if (isHardwareFlowControl)
            {
                port.Handshake = Handshake.RequestToSend;
                port.DtrEnable = true;
            }
            ClearBuffer();
            try
            {
                port.Open();
                Log.Info("Port opened");
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex is System.IO.IOException)
            {
                Log.Error("Cannot open port: " + ex.Message);
                // On failure the port stays unopened and no handlers are attached, so Enabled
                // stays false and a later Open tries again.
                return;
            }
            port.DataReceived += port_DataReceived;
            port.ErrorReceived += port_ErrorReceived;
        }

        public void Close()
        {
            if (port != null && port.IsOpen)
            {
                port.Close();
                Log.Info("Port is closed");
            }
            // Dropping the reference makes Enabled false even for a port that never opened.
            port = null;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // The field is copied because Close can set it to null while this handler runs.
            var currentPort = port;
            // Only character events are read; end-of-file events are ignored.
            if (currentPort == null || e.EventType != SerialData.Chars)
                return;
            int bytesToRead = currentPort.BytesToRead;
            if (bytesToRead <= 0)
                return;

            // Example: 5 bytes are held and the next bytes arrive 250 ms later, past the 200 ms
            // limit, so the 5 are logged and discarded before the new read.
            if (length > 0 && intercharacterTimer.ElapsedMilliseconds > IntercharacterTimeout)
            {
                Log.WarnFormat("{0} byte(s) in buffer discarded", length);
                ClearBuffer();
            }

            try
            {
                // The array only grows, to length plus the bytes now waiting; Read may return
                // fewer, so length adds the count actually read.
                if (data == null)
                    data = new byte[bytesToRead];
                else if (data.Length < length + bytesToRead)
                    Array.Resize(ref data, length + bytesToRead);
                length += currentPort.Read(data, length, bytesToRead);
                intercharacterTimer.Restart();
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is TimeoutException)
            {
                Log.ErrorFormat("Failed to read data from port: {0}", ex.Message);
                ClearBuffer();
                return;
            }

            // Each byte becomes the char with the same code, so byte values survive in the string.
            string line = new string(data.Take(length).Select<byte, char>(Convert.ToChar).ToArray());
            if (string.IsNullOrEmpty(trackPattern))
            {
                // Without a custom pattern, bytes wait until a CR or LF arrives or at least
                // minBytesToReceive bytes are held; with a minimum of 10, eight bytes and no line
                // end still wait, and the buffer is kept.
                if (!line.Contains("\r") && !line.Contains("\n") && !(minBytesToReceive > 0 && minBytesToReceive <= length))
                    return;
                // Trimming removes NUL, CR and LF from the two ends only.
                line = line.Trim('\0', '\r', '\n');
                Log.Debug("Line from reader scanned, length " + line.Length);
            }

            // With a custom pattern a match is tried on every read, and a buffer that does not
            // match is kept and grows until it matches or goes stale.
            Match match = trackRegex.Match(line);
            try
            {
                // track is taken as text; trackBin characters are turned back into bytes and
                // written as hex by HexStringHelper; if neither group matched, the buffer is kept.
                if (match.Groups[TrackGroupName].Success)
                    line = match.Groups[TrackGroupName].Value;
                else if (match.Groups[TrackBinGroupName].Success)
                    line = HexStringHelper.ToHexString(match.Groups[TrackBinGroupName].Value.Select<char, byte>(Convert.ToByte).ToArray());
                else
                    return;

                if (isDataHex && dataHexToDec.HasValue && dataHexToDec.Value > 0)
                {
                    Log.Debug("Line scanned, converting from HEX");
                    if (dataHexToDec.Value == 1)
                    {
                        // The leading 0 keeps a high first digit from being read as a negative
                        // two's-complement value: "FF" parses as 255 rather than -1.
                        line = BigInteger.Parse("0" + line, NumberStyles.AllowHexSpecifier).ToString(CultureInfo.InvariantCulture);
                    }
                    else if (dataHexToDec.Value == 2)
                    {
                        // Each hex byte becomes three decimal digits, so "0A1F" gives "010031"; a
                        // line of odd length stays in hex.
                        if (line.Length % 2 == 0)
                        {
                            string converted = string.Empty;
                            for (int i = 0; i <= line.Length - 2; i += 2)
                                converted += int.Parse(line.Substring(i, 2), NumberStyles.HexNumber).ToString("D3", CultureInfo.InvariantCulture);
                            if (!string.IsNullOrEmpty(converted))
                                line = converted;
                        }
                        else
                        {
                            Log.Warn("Conversion from HEX to DEC by bytes is impossible, line length is " + line.Length);
                        }
                    }
                }

                Log.Debug("Code scanned, length " + line.Length);
                CodeScanned?.Invoke(this, "", line);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is ArgumentOutOfRangeException)
            {
                Log.Error("Exception while parsing data: ", ex);
            }
            finally
            {
                // Also runs for the early return taken when no group matched.
                intercharacterTimer.Restart();
            }
            ClearBuffer();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void port_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            Log.Error("Port error: " + e.EventType);
            // A port error drops whatever partial read is held.
            ClearBuffer();
        }

        /// <summary>
        /// Resets only the count; the old bytes are overwritten by later reads. The port raises its
        /// data and error events on pool threads, so both handlers run one at a time.
        /// </summary>
        private void ClearBuffer()
        {
            length = 0;
        }

        private static string ConvertWildcards(string pattern)
        {
            // Null or empty gives an empty piece, so no prefix or suffix is required.
            if (string.IsNullOrEmpty(pattern))
                return string.Empty;
            // Only *, ? and square brackets are changed; every other character reaches the regex
            // unchanged and keeps any regex meaning it has.
            return pattern.Replace("*", ".*").Replace("?", ".").Replace("[", "\\[").Replace("]", "\\]");
        }
    }

    private static readonly log4net.ILog Log = LogFactory.Instance.GetLogger(typeof(ComCardProcessor));

    private CardComDriver driver;

    private bool addTrailingSlash;

    public override bool CheckIsActive(ICardReaderConfig config)
    {
        // A configured card port makes the processor active.
        return !string.IsNullOrEmpty(config.ComBraratroCardPort);
    }

    public override bool Enabled
    {
        get { return driver.Enabled; }
        // The setter ignores its value; the state always comes from the port.
        set { }
    }

    public override void Attach()
    {
        if (Enabled)
            return;
        if (driver != null)
            driver.Open();
    }

    public override void Configurate(ICardReaderConfig config)
    {
        driver = new CardComDriver(config);
        driver.CodeScanned += driver_CodeScanned;
        addTrailingSlash = config.ComCardReaderAddTrailingSlash;
    }

    public override void Detach()
    {
        if (driver != null)
            driver.Close();
    }

    private void driver_CodeScanned(object sender, string name, string data)
    {
        // With the trailing slash, the code is reported the way JettonSmartCardProcessor reports
        // tags: the code followed by "/", with "jetton".
        var trackData = addTrailingSlash
            ? new MagnetTrackData(string.Empty, data + "/", "jetton")
            : new MagnetTrackData(string.Empty, data, string.Empty);
        OnCardRollSucceeded(this, new EventArgs<MagnetTrackData>(trackData));
        Log.Info("OnCardRolledEvent(this, new EventArgs<IMagnetTrackData>(trackData))");
    }
}
