using slf4net;
using System.Collections.Generic;

namespace OBNELIN.Marker.RtcPlugin
{
    /// <summary>
    /// This class is a singelton class which is responsible about BoardProvider management and allowss to other plugins to access boardprovider.
    /// Access BoardProvider via RtcBoardProvider.Instance.GetBoardProvider() method.
    /// </summary>
    public sealed class RtcBoardProvider
    {
        /// <summary>
        /// Single shared instance, so every plugin asking for the same board type gets the same
        /// cached provider.
        /// </summary>
        public static RtcBoardProvider Instance { get; } = new RtcBoardProvider();

        private Dictionary<RtcType, BoardProvider> RtcDictionary { get; set; } = new Dictionary<RtcType, BoardProvider>();

        public RtcBoardProvider()
        {
        }

        public BoardProvider GetBoardProvider(ILogger logger, RtcType rtcType)
        {
            // One provider per board type: the first request builds it and later requests reuse
            // it. The dictionary has no locking, so concurrent first calls for the same type could
            // both reach Add, and the second Add would throw.
            if (RtcDictionary.TryGetValue(rtcType, out var result))
            {
                return result;
            }
            else
            {
                // The package manager is built from the base path that logger is passed to, so
                // only the logger of the first call for each type is used.
                RtcPackageManager temp = RtcService.createRtcPackageManager(rtcType, Utilities.GetBasePathUTF8(logger));
                BoardProvider provider = RtcService.createBoardProvider(temp);
                RtcDictionary.Add(rtcType, provider);
                return provider;
            }
        }
    }
}
