/*
 * Reads card numbers from a serial-port reader configured by port name and by prefix and suffix
 * patterns. Attach opens the port, drops any text already waiting and subscribes to DataReceived.
 * Each event reads the buffered text and treats "No Card" as a failed roll. Otherwise it extracts
 * the part between the prefix and suffix, whose * and ? wildcards ConvertWildcards turns into a
 * regular expression.
 */
using System;
using System.IO.Ports;
using System.Text.RegularExpressions;
using System.Threading;
using log4net;
using Brarovo.Framework.Common;
using Brarovo.Framework.Common.CardProcessor;
using ICardReaderConfig = Brarovo.Framework.Common.CardProcessor.ICardReaderConfig;
using Brarovo.Front.Localization.Resources;

namespace Brarovo.Input.Processors
{
  public class KodosRDProcessor : Processor
  {
    private static readonly ILog LOG = LogFactory.Instance.GetLogger(typeof(KodosRDProcessor));

    private string comPortName = "COM3";
    private string prefix = "";
    private string suffix = "";
    private SerialPort serialPort;

    public override bool CheckIsActive(ICardReaderConfig config)
    {
      return !string.IsNullOrEmpty(config.KodosPortName);
    }

    public override void Configurate(ICardReaderConfig config)
    {
      comPortName = config.KodosPortName;
      prefix = config.KodosPrefix;
      suffix = config.KodosSuffix;
    }

    public override void Attach()
    {
      try
      {
        serialPort = new SerialPort
        {
          DiscardNull = true,
          PortName = comPortName
        };
        serialPort.Open();
        serialPort.ReadExisting();
        serialPort.DataReceived += SerialPortDataReceived;
      }
      catch (Exception ex)
      {
        LOG.Error("Cannot open Kodos RD device.", ex);
      }
    }

    public override void Detach()
    {
      try
      {
        serialPort.DataReceived -= SerialPortDataReceived;
        serialPort.Close();
      }
      catch (Exception ex)
      {
        LOG.Error("Cannot close Kodos RD device.", ex);
      }
    }

    private void SerialPortDataReceived(Object sender, SerialDataReceivedEventArgs e)
    {
      // Gives the rest of the reader's output time to arrive before ReadExisting takes whatever is
      // buffered.
      Thread.Sleep(50);
      string cardNumber = string.Empty;
      string data = string.Empty;
      bool cardRollFailed = false;
      try
      {
        if (serialPort.IsOpen)
        {
          data = serialPort.ReadExisting().Trim();
          cardRollFailed = string.Equals(data, "No Card", StringComparison.InvariantCultureIgnoreCase);
          if (!cardRollFailed)
          {
            // A prefix ending or a suffix starting with * would put an open wildcard directly
            // beside the track group, leaving its boundary undefined, so such settings are
            // rejected.
            if (prefix.EndsWith("*"))
              throw new BrarovoException(InputProcessorsLocalResources.KodosRDProcessor_SerialPortDataReceivedPrefix);
            if (suffix.StartsWith("*"))
              throw new BrarovoException(InputProcessorsLocalResources.KodosRDProcessor_SerialPortDataReceivedSuffix);
            // Example: prefix "K?" and suffix "E" give "^K.(?<track>.+)E$", so data "KX123E"
            // yields track "123". If nothing matches, cardNumber stays empty.
            var match = Regex.Match(data, "^" + ConvertWildcards(prefix) + "(?<track>.+)" + ConvertWildcards(suffix) + "$");
            if (match.Groups["track"].Success)
              cardNumber = match.Groups["track"].Value;
          }
        }
      }
      catch (Exception ex)
      {
        // Port I/O errors turn into a failed read. The configuration errors thrown above are
        // reported with their own message, as nothing can catch them on the port's thread.
        if (!IsSerialIoException(ex))
        {
          // Returns early, so the generic CardRollFailed message below is not raised as well.
          LOG.Error("Invalid Kodos RD settings.", ex);
          OnCardRollFailed(this, new Framework.Common.EventArgs<Object>(ex.Message));
          return;
        }
        LOG.Error("Cannot read data from Kodos RD device.", ex);
        cardRollFailed = true;
      }

      if(cardRollFailed)
      {
        LOG.Warn("Card roll failed");
        OnCardRollFailed(this, new Framework.Common.EventArgs<Object>(InputProcessorsLocalResources.CardRollFailed));
      }
      else if(!string.IsNullOrEmpty(cardNumber))
      {
        MagnetTrackData magnetData = new MagnetTrackData(string.Empty, cardNumber, string.Empty, data);
        OnCardRollSucceeded(this, new Framework.Common.EventArgs<MagnetTrackData>(magnetData));
      }
    }

    /// <summary>
    /// Example: "A*?" becomes "A.*."; every other character is left as it is.
    /// </summary>
    private static string ConvertWildcards(string pattern)
    {
      return pattern.Replace("*", ".*").Replace("?", ".");
    }

    /// <summary>
    /// Exceptions of these types count as read failures. Any other type, such as the
    /// BrarovoException thrown for bad wildcard settings, is reported with its own message.
    /// </summary>
    private static bool IsSerialIoException(Exception e)
    {
      return e is InvalidOperationException
             || e is ArgumentException
             || e is System.IO.IOException
             || e is UnauthorizedAccessException
             || e is TimeoutException;
    }
  }
}
