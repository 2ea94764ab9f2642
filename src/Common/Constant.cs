using System.Windows.Media;

namespace FaceParty.Common
{
    /// <summary>
    /// The app's share keys are not known: they are left empty.
    /// </summary>
    public static class Constant
    {
        public static readonly Color MobileAnimationColor = Color.FromArgb(0xFF, 0xE5, 0x14, 0x00);

        public const string FacebookAppId = "", FacebookAppSecret = "", TwitterAppCallBack = "", TwitterAppSecret = "",
            TwipicAppKey = "", SinaWeiboAppId = "", SinaWeiboAppSecret = "", SinaWeiboAppCallBack = "", WindowsLiveAppId = "",
            WinsowsLiveAppSecret = "";
    }
}
