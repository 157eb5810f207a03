/*
 * Collects the barcode scanner drivers chosen by the card reader configuration and presents them
 * as one processor. Configurate closes and drops the current drivers. It then creates one OPOS
 * driver per scanner name, one COM driver per port and, if the flag is set, a keyboard driver,
 * subscribing to each driver's events. Attach, Detach and Enabled act on all drivers together, and
 * every scan, error or roll event from any driver is raised again with this processor as sender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Framework.Common;
using Brarovo.Framework.Common.CardProcessor;
using Brarovo.Input.Processors.BarcodeDrivers;

namespace Brarovo.Input.Processors;

public sealed class BarcodeProcessor : Processor
{
    private static readonly log4net.ILog Log = LogFactory.Instance.GetLogger(typeof(BarcodeProcessor));

    private readonly List<BarcodeDriver> drivers = new List<BarcodeDriver>();

    public override bool CheckIsActive(ICardReaderConfig config)
    {
        // Any scanner name, any COM port or the keyboard flag makes the processor active.
        if (config.OPOSBarcodeScanerName != null && config.OPOSBarcodeScanerName.Count > 0)
            return true;
        if (config.ComBarcodeScanerPort != null && config.ComBarcodeScanerPort.Count > 0)
            return true;
        return config.UseKeyboardBarcodeScaner;
    }

    public override bool Enabled
    {
        // All over an empty list is true, so with no drivers the processor reports enabled and
        // Attach does nothing.
        get { return drivers.All(driver => driver.Enabled); }
        set { drivers.ForEach(driver => driver.Enabled = value); }
    }

    public override void Attach()
    {
        // Drivers are opened only when at least one is not enabled, and then Open is called on
        // each of them.
        if (Enabled)
            return;

        Log.Info("Attach");
        foreach (var driver in drivers)
            driver.Open();
    }

    public override void Configurate(ICardReaderConfig config)
    {
        Log.Info("Configurate");
        // Existing drivers are closed before they are dropped, so reconfiguring does not leave
        // open devices behind.
        ClearDrivers();

        // CheckIsActive allows either name list to be null; a null list adds no driver.
        foreach (string scannerName in config.OPOSBarcodeScanerName ?? new List<string>())
        {
            var driver = new BarcodeOPOSDriver(scannerName);
            driver.BarcodeScanned += driver_BarcodeScanned;
            driver.ScanerError += driver_ScanerError;
            drivers.Add(driver);
            Log.Info("Add Driver " + driver.Name);
        }

        foreach (string portName in config.ComBarcodeScanerPort ?? new List<string>())
        {
            var driver = new BarcodeComDriver(portName);
            driver.CardRollStarted += driver_CardRollStarted;
            driver.CardRollCompleted += driver_CardRollCompleted;
            driver.CardRollFailed += driver_CardRollFailed;
            driver.BarcodeScanned += driver_BarcodeScanned;
            drivers.Add(driver);
            Log.Info("Add Driver COM-port");
        }

        if (config.UseKeyboardBarcodeScaner)
        {
            // The keyboard driver needs the prefix and suffix from INonPOSCardReaderConfig; a
            // config without that interface makes this cast throw.
            var nonPosConfig = (INonPOSCardReaderConfig)config;
            var driver = new BarcodeKeyboardDriver(config.Configured, nonPosConfig.CardReaderPrefix, nonPosConfig.CardReaderSuffix, config.BarcodeReaderTimeout);
            driver.CardRollStarted += driver_CardRollStarted;
            driver.CardRollFailed += driver_CardRollFailed;
            driver.CardRollCompleted += driver_CardRollCompleted;
            driver.BarcodeScanned += driver_BarcodeScanned;
            drivers.Add(driver);
            Log.Info("Add Driver Keyboard");
        }
    }

    public override void Detach()
    {
        Log.Info("Detach");
        foreach (var driver in drivers)
            driver.Close();
    }

    public override void Claim()
    {
        base.Claim();
        Log.Info("Claim");
    }

    public override void Release()
    {
        base.Release();
        Log.Info("Release");
    }

    private void ClearDrivers()
    {
        Detach();
        drivers.Clear();
    }

    private void driver_BarcodeScanned(object sender, string name, string data)
    {
        Log.Info("BarcodeScanned - name=" + name + "; data=" + data);
        // The sender's ToString goes into the first argument, and the scanned data is passed
        // twice.
        var trackData = new MagnetTrackData("<barcode class=\"" + sender + "\"/>", data, name, data);
        OnCardRollSucceeded(this, new EventArgs<MagnetTrackData>(trackData));
    }

    private void driver_ScanerError(object sender, string data)
    {
        // Only OPOS drivers raise ScanerError; the error text becomes the payload of a failed
        // roll.
        Log.Error("ScanerError - data=" + data);
        OnCardRollFailed(this, new EventArgs<object>(data));
    }

    private void driver_CardRollFailed(object sender, EventArgs<object> eventArgs)
    {
        OnCardRollFailed(this, eventArgs);
    }

    private void driver_CardRollCompleted(object sender, EventArgs eventArgs)
    {
        OnCardRollCompleted(this, EventArgs.Empty);
    }

    private void driver_CardRollStarted(object sender, EventArgs eventArgs)
    {
        OnCardRollStarted(this, EventArgs.Empty);
    }
}
