/*
 * Reports tag reads from a PC/SC contactless reader with a fixed device name as card rolls. Attach
 * subscribes to the reader's events and opens it, and Claim then enables the device and its data
 * events. Release and Detach undo these steps in reverse order. Each data event reports the
 * current tag id followed by "/" as a "jetton" track, and each error string becomes a failed roll.
 */
using System;
using Microsoft.PointOfService;
using Brarovo.Framework.Common;
using Brarovo.Framework.Common.CardProcessor;
using log4net;

namespace Brarovo.Input.Processors;

public sealed class JettonSmartCardProcessor : Processor
{
    private const string DeviceName = "OMNIKEY CardMan 5x21-CL 0";

    private readonly Brarovo.Framework.POS.PCSCSmartCardReader scanner;

    private readonly LogWrapper logWrapper = new LogWrapper(typeof(JettonSmartCardProcessor));

    public JettonSmartCardProcessor()
    {
        scanner = new Brarovo.Framework.POS.PCSCSmartCardReader(DeviceName);
    }

    private ILog LOG
    {
        get { return logWrapper.Log; }
    }

    public override bool CheckIsActive(ICardReaderConfig config)
    {
        // Active only when a reader with exactly this name is available.
        return IsAvailable(DeviceName);
    }

    public override void Attach()
    {
        // Handlers are added on every call, so Attach and Detach must be called in pairs.
        scanner.DataEvent += scanner_DataEvent;
        scanner.ErrorStringEvent += scanner_ErrorStringEvent;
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
        // base.Claim runs only after the device is claimed and enabled; a failure is logged and
        // leaves the base state as it was.
        try
        {
            scanner.Claim(1000);
            scanner.DeviceEnabled = true;
            scanner.DataEventEnabled = true;
            base.Claim();
        }
        catch (Exception ex)
        {
            LOG.Warn("Cannot claim jetton card reader.", ex);
        }
    }

    public override void Release()
    {
        try
        {
            // Data events and the device are disabled before the claim is released.
            scanner.DataEventEnabled = false;
            scanner.DeviceEnabled = false;
            scanner.Release();
            base.Release();
        }
        catch (Exception ex)
        {
            LOG.Warn("Cannot release jetton card reader (claimed by another application?).", ex);
        }
    }

    public static bool IsAvailable(string device)
    {
        return Brarovo.Framework.POS.PCSCSmartCardReader.IsAvailable(device);
    }

    private void scanner_DataEvent(object sender, DataEventArgs e)
    {
        // The tag id is read from the scanner at the moment the event arrives.
        var trackData = new MagnetTrackData(string.Empty, scanner.CurrentTagIdString + "/", "jetton");
        OnCardRollSucceeded(this, new EventArgs<MagnetTrackData>(trackData));
    }

    private void scanner_ErrorStringEvent(object sender, EventArgs<string> e)
    {
        OnCardRollFailed(this, new EventArgs<object>(e.Value));
    }
}
