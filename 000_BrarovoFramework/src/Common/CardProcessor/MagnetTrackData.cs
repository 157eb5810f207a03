namespace Brarovo.Framework.Common.CardProcessor
{
    /// <summary>
    /// The tracks of one card read, and optionally the raw data they were taken from.
    /// </summary>
    public sealed class MagnetTrackData
    {
        public MagnetTrackData(string track1, string track2, string track3, string rawData = null)
        {
            Track1 = track1;
            Track2 = track2;
            Track3 = track3;
            RawData = rawData;
        }

        public string Track1 { get; private set; }

        public string Track2 { get; private set; }

        public string Track3 { get; private set; }

        public string RawData { get; private set; }
    }
}
