using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Brarovo.Framework.Common;
using Brarovo.Framework.Common.CardProcessor;
using Brarovo.Framework.POS;
using Brarovo.Front.Localization.Resources;
using Brarovo.Input.Processors;
using Brarovo.Input.Processors.Parsec;
using log4net.Appender;
using log4net.Config;
using OposScanner_1_8_Lib;
using Xunit;

namespace Brarovo.Tests
{
    public class InputProcessorsTests
    {
        /// <summary>
        /// Info and Debug events are dropped. Events are never cleared, so Logged can also match a
        /// message that another test logged earlier in the same process.
        /// </summary>
        private static readonly MemoryAppender Log = new MemoryAppender { Threshold = log4net.Core.Level.Warn };

        static InputProcessorsTests()
        {
            BasicConfigurator.Configure(Log);
        }

        private static bool Logged(string message)
        {
            // StartsWith lets a message that carries extra detail after the expected text still
            // match.
            return Log.GetEvents().Any(e => e.RenderedMessage.StartsWith(message));
        }

        private static object Field(object owner, string name)
        {
            // Only fields found on the runtime type with these flags are reached; a wrong name
            // makes GetField return null, and GetValue then throws NullReferenceException.
            return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Runs the processor as the front does and returns the reads it reports while present runs.
        /// </summary>
        private static List<MagnetTrackData> Run(Processor processor, ICardReaderConfig config, Action present, int expected = 1)
        {
            // The processor may raise its event on a device thread, so reads are handed over
            // through a blocking collection and taken with a timeout.
            var reads = new BlockingCollection<MagnetTrackData>();
            // Subscribing before Attach means no read is missed; the handler is never removed, so
            // a later Attach on the same processor still feeds this collection.
            processor.CardRollSucceeded += (sender, e) => reads.Add(e.Value);
            // A processor that sees itself as inactive fails the test here, before any device is
            // touched.
            Assert.True(processor.CheckIsActive(config));
            processor.Configurate(config);
            processor.Attach();
            processor.Claim();
            present();
            var result = new List<MagnetTrackData>();
            MagnetTrackData read;
            // Stops at the expected count or after the first 5 s with no read, whichever comes
            // first; with expected 2 and only one read, a list of one comes back after the wait,
            // and the caller's assertion reports it.
            while (result.Count < expected && reads.TryTake(out read, 5000))
                result.Add(read);
            processor.Release();
            processor.Detach();
            return result;
        }

        [Fact]
        public void LoaderCreatesTheFrontAndBackOfficeProcessors()
        {
            var backOffice = new[] { typeof(ParsecProcessor), typeof(BarcodeProcessor), typeof(ComCardProcessor), typeof(JettonSmartCardProcessor),
                typeof(KeysProcessor), typeof(KodosRDProcessor), typeof(POSProcessor), typeof(ProximusRDProcessor) };
            // Assert.Equal compares in order, so the back-office processors must come back in
            // exactly this sequence.
            Assert.Equal(backOffice, Loader.GetBackOfficeProcessors().Select(p => p.GetType()));
            var front = Loader.GetFrontProcessors().Select(p => p.GetType()).ToList();
            Assert.Equal(10, front.Count);
            // The front list holds the eight back-office types plus two more, compared sorted by
            // name, so their order there is free.
            Assert.Equal(backOffice.Concat(new[] { typeof(PCSCGeneralCardProcessor), typeof(ZReaderProcessor) }).OrderBy(t => t.Name), front.OrderBy(t => t.Name));

            var loader = Activator.CreateInstance(typeof(Loader), true);
            // TryLoad is called by reflection with a processor whose constructor throws; the test
            // expects the loader to catch it, add nothing to loadedProcessors and log the error,
            // since an escaping exception would surface as a TargetInvocationException.
            typeof(Loader).GetMethod("TryLoad", BindingFlags.NonPublic | BindingFlags.Instance).MakeGenericMethod(typeof(ThrowingProcessor)).Invoke(loader, null);
            Assert.Empty((IEnumerable<Processor>) Field(loader, "loadedProcessors"));
            Assert.True(Logged("Error loading processor ThrowingProcessor"));
        }

        [Fact]
        public void BarcodeProcessorReportsOposScans()
        {
            OPOSScannerClass.Connect("Scanner 1");
            // The keyboard driver is configured beside it: a card prefix as typed, Shift first.
            var config = new CardReaderConfig { OPOSBarcodeScanerName = { "Scanner 1" }, UseKeyboardBarcodeScaner = true, CardReaderPrefix = { 16, 0x41, 0x42 } };
            var processor = new BarcodeProcessor();
            var reads = Run(processor, config, () =>
            {
                OPOSScannerClass.Scan("Scanner 1", "4600000000017");
                OPOSScannerClass.Scan("Scanner 1", "4600000000024");
            }, 2);
            // Each scan is reported separately and in scan order, its barcode in Track2.
            Assert.Equal(new[] { "4600000000017", "4600000000024" }, reads.Select(r => r.Track2));
            Assert.Equal("<OPOSDriver name=\"Scanner 1\"/>", reads[0].Track3);
            var keyboard = ((IEnumerable<object>) Field(processor, "drivers")).Last();
            // The configured prefix 16, 0x41, 0x42 is Shift then A then B; Shift (virtual key
            // 0x10) is folded into the next key as the 0x100 bit, giving 0x41 | 0x100 = 0x141,
            // then 0x42. Last() relies on the keyboard driver coming after the OPOS driver.
            Assert.Equal(new short[] { 0x141, 0x42 }, (short[]) Field(keyboard, "cardPrefixKeys"));

            var unplugged = new BarcodeProcessor();
            unplugged.Configurate(new CardReaderConfig { OPOSBarcodeScanerName = { "No such scanner" } });
            unplugged.Attach();
            unplugged.Claim();
            Assert.False(unplugged.Enabled);
            Assert.True(Logged("Cannot open driver result=109"));
            unplugged.Release();
            unplugged.Detach();

            // A keyboard scanner alone, with no name lists, is active and configures.
            var keyboardOnly = new CardReaderConfig { OPOSBarcodeScanerName = null, ComBarcodeScanerPort = null, UseKeyboardBarcodeScaner = true };
            Assert.True(processor.CheckIsActive(keyboardOnly));
            processor.Configurate(keyboardOnly);
            // The processor was already configured with two drivers, so a single driver here shows
            // Configurate replaces the list rather than adding to it.
            Assert.Single((IEnumerable<object>) Field(processor, "drivers"));
        }

        [Fact]
        public void SmartCardProcessorsReportTagsAsJettons()
        {
            const string jettonReader = "OMNIKEY CardMan 5x21-CL 0";
            var tag = new byte[] { 0x04, 0xA1, 0xB2, 0xC3, 0xD4, 0xE5, 0xF6 };
            var jetton = new JettonSmartCardProcessor();
            Assert.False(jetton.CheckIsActive(new CardReaderConfig()));
            PCSCSmartCardReader.Connect(jettonReader);
            // With no reader name in the config, the jetton processor is inactive until a reader
            // under this fixed name is plugged in.
            var read = Assert.Single(Run(jetton, new CardReaderConfig(), () => PCSCSmartCardReader.PresentTag(jettonReader, tag)));
            // All seven UID bytes appear as uppercase hex with a trailing slash.
            Assert.Equal("04A1B2C3D4E5F6/", read.Track2);
            Assert.Equal("jetton", read.Track3);

            var config = new CardReaderConfig { PCSCCardReaderName = "Contactless 1" };
            var general = new PCSCGeneralCardProcessor();
            Assert.False(general.CheckIsActive(config));
            PCSCSmartCardReader.Connect("Contactless 1");
            read = Assert.Single(Run(general, config, () => PCSCSmartCardReader.PresentTag("Contactless 1", tag)));
            // Four UID bytes unless the config gives another length.
            Assert.Equal("04A1B2C3/", read.Track2);
            // The general PC/SC processor marks its reads as jettons too.
            Assert.Equal("jetton", read.Track3);
        }

        [Fact]
        public void PosProcessorReportsTheSwipedTracks()
        {
            MagneticStripeReader.Connect("MSR 1");
            var config = new CardReaderConfig { IsPOSCardReader = true, ServiceObjectName = "MSR 1" };
            var processor = new POSProcessor();
            // The three tracks pass through unchanged, one for one.
            var read = Assert.Single(Run(processor, config, () => MagneticStripeReader.Swipe("MSR 1", "%B4000^CARD?", ";4000=2512?", "+77?")));
            Assert.Equal(new[] { "%B4000^CARD?", ";4000=2512?", "+77?" }, new[] { read.Track1, read.Track2, read.Track3 });

            // Attached again after Detach, each swipe is reported once.
            var reads = new List<MagnetTrackData>();
            // The handler added by Run is still attached and keeps feeding a collection nobody
            // reads, so only this list is checked.
            processor.CardRollSucceeded += (sender, e) => reads.Add(e.Value);
            processor.Attach();
            MagneticStripeReader.Swipe("MSR 1", "%B4001^CARD?", ";4001=2512?", "+78?");
            processor.Detach();
            Assert.Equal(";4001=2512?", Assert.Single(reads).Track2);
        }

        [Fact]
        public void ComCardProcessorBuildsItsPatternFromWildcards()
        {
            Func<CardReaderConfig, string> pattern = config =>
            {
                var processor = new ComCardProcessor();
                processor.Configurate(config);
                // Reaches the compiled pattern inside the processor's private driver.
                return ((Regex) Field(Field(processor, "driver"), "trackRegex")).ToString();
            };
            // In the prefix and suffix, '*' becomes '.*' and '?' becomes '.', and anchors are
            // added; "*A?" gives "^.*A." and "?Z*" gives ".Z.*$" around the digit group.
            Assert.Equal(@"^.*A.(?<track>\d+).Z.*$", pattern(new CardReaderConfig { ComCardReaderPrefix = "*A?", ComCardReaderSuffix = "?Z*" }));
            // Regex characters such as brackets are escaped, and the hex setting widens the track
            // group to hex digits.
            Assert.Equal(@"^\[1\](?<track>[0-9a-fA-F]+)$", pattern(new CardReaderConfig { ComCardReaderPrefix = "[1]", ComCardReaderHex = true }));
            // With neither prefix nor suffix, no anchors are added.
            Assert.Equal("(?<track>\\d+)", pattern(new CardReaderConfig()));

            var prefix = Assert.Throws<BrarovoException>(() => pattern(new CardReaderConfig { ComCardReaderPrefix = "A*" }));
            Assert.Equal("The card reader prefix must not end with '*'.", prefix.Message);
            var suffix = Assert.Throws<BrarovoException>(() => pattern(new CardReaderConfig { ComCardReaderSuffix = "*Z" }));
            // The prefix error is a fixed English text, while the suffix error comes from the
            // localized resources.
            Assert.Equal(InputProcessorsLocalResources.CardProcessorInvalidSuffix, suffix.Message);
        }

        [Fact]
        public void SerialReadersAttachAndDetachWhenThePortCannotOpen()
        {
            // A port path that does not exist still counts as active; Attach and Detach must then
            // complete without throwing and log a warning for each reader.
            var config = new CardReaderConfig { KodosPortName = "/dev/brarovo-no-port", ProximusPortName = "/dev/brarovo-no-port" };
            foreach (var processor in new Processor[] { new KodosRDProcessor(), new ProximusRDProcessor() })
            {
                Assert.True(processor.CheckIsActive(config));
                processor.Configurate(config);
                processor.Attach();
                processor.Detach();
            }
            Assert.True(Logged("Cannot open Kodos RD device."));
            Assert.True(Logged("Cannot open Proximus RD device."));
        }

        [Fact]
        public void ParsecReportsCardsInDecimalOrHex()
        {
            var cardFile = Path.GetTempFileName();
            File.WriteAllText(cardFile, "12345678");
            // The variable is process-wide and is not reset after the test.
            Environment.SetEnvironmentVariable("PRX08_CARD_FILE", cardFile);
            try
            {
                Assert.Equal("12345678", ReadParsec(false));
                // 12345678 in decimal is 0xBC614E, reported without leading zeros.
                Assert.Equal("BC614E", ReadParsec(true));
            }
            finally
            {
                File.Delete(cardFile);
            }
        }

        private static string ReadParsec(bool hex)
        {
            var parsec = new ParsecProcessor();
            var reads = new BlockingCollection<MagnetTrackData>();
            parsec.CardRollSucceeded += (sender, e) => reads.Add(e.Value);
            // A 64-bit process has no Parsec reader; the check still takes the hex setting.
            Assert.False(parsec.CheckIsActive(new CardReaderConfig { ParsecReaderEnabled = true, ParsecReaderHex = hex }));
            parsec.Attach();
            MagnetTrackData read;
            // Attach alone, with no Configurate or Claim, starts the reads here.
            Assert.True(reads.TryTake(out read, 5000));
            parsec.Detach();
            // The Parsec helper's background thread must end within 5 s of Detach, or the test
            // fails.
            Assert.True(((Thread) Field(Field(parsec, "parsecUtil"), "background")).Join(5000));
            return read.Track2;
        }

        [Fact]
        public void ZReaderReportsThePresentedCard()
        {
            // A unique path that does not exist yet; the reader reports only once the file is
            // written inside Run, after Claim.
            var cardFile = Path.Combine(Path.GetTempPath(), "brarovo-zreader-" + Guid.NewGuid());
            Environment.SetEnvironmentVariable("ZREADER_CARD_FILE", cardFile);
            var reader = new ZReaderProcessor();
            try
            {
                var read = Assert.Single(Run(reader, new CardReaderConfig(), () => File.WriteAllText(cardFile, "9876543210")));
                Assert.Equal("9876543210", read.Track2);
                // Checked at once with no Join, so the reader's thread must already be finished
                // once Release and Detach return.
                Assert.False(((Thread) Field(reader, "background")).IsAlive);
            }
            finally
            {
                File.Delete(cardFile);
            }
        }

        /// <summary>
        /// Its constructor throws so that the loader's failure path is exercised; the overrides
        /// only make the class concrete.
        /// </summary>
        private sealed class ThrowingProcessor : Processor
        {
            public ThrowingProcessor()
            {
                throw new InvalidOperationException("No device.");
            }

            public override bool CheckIsActive(ICardReaderConfig config) { return false; }
            public override void Attach() { }
            public override void Detach() { }
        }
    }
}
