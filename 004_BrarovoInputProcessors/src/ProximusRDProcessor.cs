/*
 * Reads card numbers from a serial reader on the configured port at 9600 baud, 8 data bits and one
 * stop bit. Each DataReceived event reads the waiting text and cuts the number out of the first
 * "#F" tag. When a positive data length is configured, only that many trailing characters are kept
 * before a successful roll is raised. Read errors are logged and raise no event, and a reply
 * without the tag is ignored.
 */
using System;
using System.IO.Ports;
using System.Threading;
using log4net;
using Brarovo.Framework.Common;
using Brarovo.Framework.Common.CardProcessor;
using ICardReaderConfig = Brarovo.Framework.Common.CardProcessor.ICardReaderConfig;

namespace Brarovo.Input.Processors
{
  public sealed class ProximusRDProcessor : Processor
  {
    private static readonly ILog LOG = LogFactory.Instance.GetLogger(typeof (ProximusRDProcessor));

    private string comPortName = "COM3";

    private Int32? dataLength;
    private SerialPort serialPort;

    public override bool CheckIsActive(ICardReaderConfig config)
    {
      return !string.IsNullOrEmpty(config.ProximusPortName);
    }

    public override void Configurate(ICardReaderConfig config)
    {
      comPortName = config.ProximusPortName;
      dataLength = config.ProximusDataLength;
    }

    public override void Attach()
    {
      try
      {
        serialPort = new SerialPort
                       {
                         DiscardNull = true,
                         PortName = comPortName,
                         BaudRate = 9600,
                         DataBits = 8,
                         StopBits = StopBits.One
                       };
        serialPort.Open();
        serialPort.ReadExisting();
        serialPort.DataReceived += SerialPortDataReceived;
      }
      catch (Exception ex)
      {
        LOG.Error("Cannot open Proximus RD device.", ex);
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
        LOG.Error("Cannot close Proximus RD device.", ex);
      }
    }

    private void SerialPortDataReceived(Object sender, SerialDataReceivedEventArgs e)
    {
      Thread.Sleep(50);
      var cardNumber = string.Empty;
      const string rxCardIDPrefix = "#F";
      const string rxTagDelimeter = "#";

      var data = string.Empty;
      try
      {
        if (serialPort.IsOpen)
        {
          data = serialPort.ReadExisting().Trim();
          var tagBegin = 0;
          if ((tagBegin = data.IndexOf(rxCardIDPrefix)) != -1)
          {
            // The number starts four characters after the start of "#F" and ends at the next '#'
            // or at the end of the text. Example: "#F01123456#" gives tagBegin 4 and tagEnd 10, so
            // the card is "123456".
            tagBegin += 4;
            var tagEnd = data.IndexOf(rxTagDelimeter[0], tagBegin + 1);
            cardNumber = data.Substring(tagBegin, (tagEnd != -1 ? tagEnd : data.Length) - tagBegin);
          }
        }
      }
      catch (Exception ex)
      {
        LOG.Error("Cannot read data from Proximus RD device.", ex);
      }

      // An empty number, from a missing tag or a failed read, ends the handler with no event.
      if (!cardNumber.IsNullOrEmpty())
      {
        if (dataLength.HasValue)
        {
          var l = dataLength.Value;
          if (l > 0)
          {
            var clen = cardNumber.Length;
            // Example: dataLength 6 turns "00123456" (8 chars) into "123456". Shorter numbers are
            // kept whole, and a null or non-positive length disables trimming.
            if (clen > l)
            {
              cardNumber = cardNumber.Substring(clen - l, l);
            }
          }
        }
        // The first and third tracks are null. The number fills both the second track and the
        // fourth argument.
        var magnetData = new MagnetTrackData(null, cardNumber, null, cardNumber);
        OnCardRollSucceeded(this, new Framework.Common.EventArgs<MagnetTrackData>(magnetData));
      }
    }
  }
}
