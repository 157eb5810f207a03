/*
 * Gives typed access to the localized messages of the input processors. Each static property looks
 * up its string through one Localizer shared by the class, using the property's own name as the
 * key. The Localizer is built from the resource embedded in the executing assembly, and a new
 * lookup is made on every read.
 */
namespace Brarovo.Front.Localization.Resources;

public class InputProcessorsLocalResources
{
    /// <summary>
    /// Created once, when the class is first used, and shared by all properties.
    /// </summary>
    private static readonly Brarovo.Framework.Localization.Localizer Localizer = Brarovo.Framework.Localization.Localizer.Create("InputProcessorsLocalResources.resx", "Brarovo.Input.Processors.Resources.InputProcessorsLocalResources", System.Reflection.Assembly.GetExecutingAssembly());

    public static string BarcodeSimilarCard
    {
        get { return Localizer.GetStringFromResources("BarcodeSimilarCard"); }
    }

    public static string BufferOverflow
    {
        get { return Localizer.GetStringFromResources("BufferOverflow"); }
    }

    /// <summary>
    /// ComCardProcessor throws with this message for a prefix ending in a wildcard and for any
    /// pattern the regex engine rejects.
    /// </summary>
    public static string CardProcessorInvalidPrefix
    {
        get { return Localizer.GetStringFromResources("CardProcessorInvalidPrefix"); }
    }

    /// <summary>
    /// ComCardProcessor throws with this message for a suffix starting with a wildcard.
    /// </summary>
    public static string CardProcessorInvalidSuffix
    {
        get { return Localizer.GetStringFromResources("CardProcessorInvalidSuffix"); }
    }

    public static string CardRollFailed
    {
        get { return Localizer.GetStringFromResources("CardRollFailed"); }
    }

    public static string ConnectionError
    {
        get { return Localizer.GetStringFromResources("ConnectionError"); }
    }

    public static string KodosRDProcessor_SerialPortDataReceivedPrefix
    {
        get { return Localizer.GetStringFromResources("KodosRDProcessor_SerialPortDataReceivedPrefix"); }
    }

    public static string KodosRDProcessor_SerialPortDataReceivedSuffix
    {
        get { return Localizer.GetStringFromResources("KodosRDProcessor_SerialPortDataReceivedSuffix"); }
    }

    public static string TimeoutBarcodeReader
    {
        get { return Localizer.GetStringFromResources("TimeoutBarcodeReader"); }
    }

    public static string CardRollTimeout
    {
        get { return Localizer.GetStringFromResources("CardRollTimeout"); }
    }

    /// <summary>
    /// Instances hold no state; all members are static.
    /// </summary>
    public InputProcessorsLocalResources()
    {
    }
}
