/*
 * Runs the entity-cache cleaner on a given file, or otherwise runs the licensing client followed
 * by the input processors. The licensing part caches licence data in a temporary folder, plugs in
 * a main licence service, asks for a connection, and then optionally loads a licence file and
 * prints each module's expiry. The input part registers devices by name and builds one config. It
 * keeps the processors whose CheckIsActive passes and subscribes to their events. It then runs
 * Configurate, Attach and Claim on each, drives one read per device, waits a second, and finally
 * releases and detaches them.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Brarovo.Data;
using Brarovo.Framework.Common.CardProcessor;
using Brarovo.Framework.Data;
using Brarovo.Framework.POS;
using Brarovo.Input.Processors;
using Brarovo.Licensing.Client;
using Brarovo.Licensing.Core;
using Brarovo.UI;
using OposScanner_1_8_Lib;

namespace Brarovo.Example
{
    /// <summary>
    /// Uses each part once as its callers do.
    ///   Brarovo.Example.exe [--license FILE]   licensing client and input processors
    ///   Brarovo.Example.exe --clear-cache FILE entity cache cleaner (needs a display)
    /// </summary>
    internal static class Program
    {
        private const string JettonReader = "OMNIKEY CardMan 5x21-CL 0";

        [STAThread]
        private static void Main(string[] args)
        {
            // Only this exact two-argument form selects the cleaner; any other arguments fall
            // through to licensing, which uses a file only when given the exact --license form.
            if (args.Length == 2 && args[0] == "--clear-cache")
            {
                ClearCache(args[1]);
                return;
            }
            UseLicensing(args.Length == 2 && args[0] == "--license" ? args[1] : null);
            UseInputProcessors();
        }

        private static void UseLicensing(string licenseFile)
        {
            var folder = Path.Combine(Path.GetTempPath(), "brarovo-example-licence");
            var client = LicenseServiceClient.CreateFileCached(folder);
            // The main service is set before any query, so the connection request below already
            // goes through it.
            client.SetMainLicenseService(new RefusingMainLicenseService());
            Console.WriteLine("Licence cache: " + folder);
            Console.WriteLine("Back office connection: " + client.GetSingularConnections(ModuleId.BackOffice));

            if (licenseFile == null)
                return;
            var licenseData = File.ReadAllText(licenseFile);
            // The licence text is passed together with its string hash, and the state is given an
            // end time one day from now.
            client.SetLicenseAndRestrictionsState(licenseData, licenseData.GetHashCode(), null, 0, DateTime.Now.AddDays(1));
            var license = client.GetLicense();
            Console.WriteLine();
            Console.Write(license);
            Console.WriteLine();
            foreach (var moduleId in license.GetModuleIds())
            {
                var expires = client.GetModuleExpireDateTime(moduleId);
                // A null expiry prints as expired or not licensed, DateTime.MaxValue prints as
                // never, and any other value prints as a short date.
                Console.WriteLine("{0,-9} {1,-28} expires {2}", moduleId, ModuleId.GetName(moduleId),
                    expires == null ? "-- expired or not licensed" : expires == DateTime.MaxValue ? "never" : expires.Value.ToShortDateString());
            }
        }

        private static void UseInputProcessors()
        {
            var zCard = Path.Combine(Path.GetTempPath(), "brarovo-example-zcard");
            // This starts with no file at the path handed over through ZREADER_CARD_FILE;
            // File.Delete does not throw when the file is absent.
            File.Delete(zCard);
            Environment.SetEnvironmentVariable("ZREADER_CARD_FILE", zCard);
            OPOSScannerClass.Connect("Scanner 1");
            PCSCSmartCardReader.Connect(JettonReader);
            PCSCSmartCardReader.Connect("Contactless 1");
            MagneticStripeReader.Connect("MSR 1");
            var config = new CardReaderConfig
            {
                OPOSBarcodeScanerName = { "Scanner 1" },
                PCSCCardReaderName = "Contactless 1",
                IsPOSCardReader = true,
                ServiceObjectName = "MSR 1",
                ParsecReaderEnabled = true,
            };

            Console.WriteLine();
            // Where runs lazily, so each CheckIsActive call and its printed line happen during
            // ToList, once per processor in the loader's order.
            var active = Loader.GetFrontProcessors().Where(processor =>
            {
                bool isActive = processor.CheckIsActive(config);
                Console.WriteLine("{0,-26} {1}", processor.GetType().Name, isActive ? "active" : "inactive");
                return isActive;
            }).ToList();
            foreach (var processor in active)
            {
                var name = processor.GetType().Name;
                // Handlers are added before Attach, so a read that arrives as soon as a processor
                // starts is not missed.
                processor.CardRollStarted += (sender, e) => Console.WriteLine(name + ": card roll started");
                processor.CardRollSucceeded += (sender, e) => Console.WriteLine("{0}: read [{1}] [{2}] [{3}]", name, e.Value.Track1, e.Value.Track2, e.Value.Track3);
                processor.CardRollFailed += (sender, e) => Console.WriteLine(name + ": card roll failed: " + e.Value);
                processor.CardRollCompleted += (sender, e) => Console.WriteLine(name + ": card roll completed");
                processor.Configurate(config);
                processor.Attach();
                // The base Claim only sets Enabled to true; processors may override it.
                processor.Claim();
            }

            Console.WriteLine();
            OPOSScannerClass.Scan("Scanner 1", "4600000000017");
            PCSCSmartCardReader.PresentTag(JettonReader, new byte[] { 0x04, 0xA1, 0xB2, 0xC3, 0xD4, 0xE5, 0xF6 });
            PCSCSmartCardReader.PresentTag("Contactless 1", new byte[] { 0x5E, 0x11, 0x22, 0x33, 0x44 });
            MagneticStripeReader.Swipe("MSR 1", "%B4000^CARD HOLDER?", ";4000=2512?", "+77?");
            // The card number is written to the ZREADER_CARD_FILE path, and the one-second sleep
            // gives the 150 ms polling and the other readers time to report before shutdown.
            File.WriteAllText(zCard, "9876543210");
            Thread.Sleep(1000);

            foreach (var processor in active)
            {
                // Release runs before Detach, the reverse of Claim and Attach; ZReaderProcessor's
                // Detach waits for its polling thread, so this loop can pause briefly.
                processor.Release();
                processor.Detach();
            }
            File.Delete(zCard);
        }

        private static void ClearCache(string cacheFile)
        {
            // Without a cache file, no entity manager is set and the cleaner is not run.
            if (!File.Exists(cacheFile))
            {
                Console.WriteLine("No entities cache at " + cacheFile + ": nothing to clear.");
                return;
            }
            // INSTANCE is set before the cleaner is created, since the cleaner is given no path of
            // its own.
            EntityManager.INSTANCE = new RMSEntityManager(cacheFile);
            new EntitiesCacheCleaner().Clear();
            // Whether the file still exists afterwards is the only thing checked to tell whether
            // the cleaner deleted it.
            Console.WriteLine(File.Exists(cacheFile) ? "Entities cache kept." : "Entities cache deleted; restarting.");
        }
    }
}
