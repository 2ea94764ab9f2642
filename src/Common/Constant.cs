using System.Windows.Media;

namespace FaceParty.Common
{
    /// <summary>
    /// The app's share keys are not known: they are left empty.
    /// </summary>
    public static class Constant
    {
        public static readonly Color MobileAnimationColor = Color.FromArgb(0xFF, 0xE5, 0x14, 0x00);

        public const string FacebookAppId = "";
        public const string FacebookAppSecret = "";
        public const string TwitterAppCallBack = "";
        public const string TwitterAppSecret = "";
        public const string TwipicAppKey = "";
        public const string SinaWeiboAppId = "";
        public const string SinaWeiboAppSecret = "";
        public const string SinaWeiboAppCallBack = "";
        public const string WindowsLiveAppId = "";
        public const string WinsowsLiveAppSecret = "";
    }
}
