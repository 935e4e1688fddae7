/*
 * Writes device info into the shared settings and fires their events: RTP only when none is stored
 * yet or it is empty, Lang on every call.
 */
using ZalmeNo;

namespace SolreTec.Common.SystemSrc
{
    public static class GameUtils
    {
        public static void UpdateDeviceInfo(string rtp)
        {
            if (string.IsNullOrEmpty(Settings.Model.GetString("RTP", null)))
                Settings.Model.Set("RTP", rtp);
        }

        public static void UpdateLang(string lang)
        {
            Settings.Model.Set("Lang", lang);
        }
    }
}
