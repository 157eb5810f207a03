/*
 * Builds the list of card processors for the front or the back office. Each call creates new
 * instances in a fixed order. A processor whose constructor throws is logged and left out, so one
 * failing device type does not stop the rest. The front list also includes the PC/SC general and
 * ZReader processors.
 */
using System;
using System.Collections.Generic;
using Brarovo.Framework.Common;
using Brarovo.Framework.Common.CardProcessor;
using Brarovo.Input.Processors.Parsec;

namespace Brarovo.Input.Processors;

public class Loader
{
    private static readonly LogWrapper LogWrapper = new LogWrapper(typeof(Loader));

    private readonly List<Processor> loadedProcessors = new List<Processor>();

    /// <summary>
    /// Only the static factories create loaders.
    /// </summary>
    private Loader()
    {
    }

    public static IEnumerable<Processor> GetFrontProcessors()
    {
        return new Loader()
            .TryLoad<ParsecProcessor>()
            .TryLoad<BarcodeProcessor>()
            .TryLoad<ComCardProcessor>()
            .TryLoad<JettonSmartCardProcessor>()
            .TryLoad<KeysProcessor>()
            .TryLoad<KodosRDProcessor>()
            .TryLoad<PCSCGeneralCardProcessor>()
            .TryLoad<POSProcessor>()
            .TryLoad<ProximusRDProcessor>()
            .TryLoad<ZReaderProcessor>()
            .loadedProcessors;
    }

    public static IEnumerable<Processor> GetBackOfficeProcessors()
    {
        return new Loader()
            .TryLoad<ParsecProcessor>()
            .TryLoad<BarcodeProcessor>()
            .TryLoad<ComCardProcessor>()
            .TryLoad<JettonSmartCardProcessor>()
            .TryLoad<KeysProcessor>()
            .TryLoad<KodosRDProcessor>()
            .TryLoad<POSProcessor>()
            .TryLoad<ProximusRDProcessor>()
            .loadedProcessors;
    }

    private Loader TryLoad<T>() where T : Processor, new()
    {
        try
        {
            // For example, JettonSmartCardProcessor creates its PC/SC reader in its constructor,
            // so a failure there ends up in this catch.
            loadedProcessors.Add(new T());
        }
        catch (Exception ex)
        {
            LogWrapper.Log.Error(string.Format("Error loading processor {0}", typeof(T).Name), ex);
        }
        // Returning the loader lets the calls chain.
        return this;
    }
}
