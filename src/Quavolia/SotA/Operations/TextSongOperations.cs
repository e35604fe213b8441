namespace Quavolia.SotA.Operations
{
    using ExitGames.Client.Photon;
    using Quavolia.Shared.Collections;
    using Quavolia.Shared.Messaging.LifeCycle;
    using Quavolia.Shared.Messaging.Mime;
    using ShroudDatabase;

    /// <summary>
    /// A list under "i" whose entries carry a name and a URL.
    /// </summary>
    internal static class InternetURLsParameter
    {
        // key for list of message objects
        public const string kMessagesPropertyKey = "i";

        // key for friendly name of service site
        public const string kNamePropertyKey = "n";

        // key for url to the service site
        public const string kURLPropertyKey = "u";
    }

    internal static class InternetRadioStationParameter
    {
        /// <summary>
        /// Station name and stream URL keys.
        /// </summary>
        public const string kStationName = "a";
        public const string kStationURL = "b";
    }

    public static class TextSongParameter
    {
        // Controls the max compressed text song buffer size. If we exceed this amount there is an
        // exception thrown. Without limiting the size an exception will be thrown when reading and
        // writing this struct over photon because it is too large.
        public const int MaxCompressedDataSize = 65536;
    }
}
