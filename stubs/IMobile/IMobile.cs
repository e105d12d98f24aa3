// Stand-in for the ad service's plug-in: it shows no ads, and keeps whether its icons are shown.
namespace IMobileSdkAdsUnityPlugin
{
	public enum AdAlignPosition { AD_ALIGN_POSITION_LEFT, AD_ALIGN_POSITION_CENTER, AD_ALIGN_POSITION_RIGHT }
	public enum AdValignPosition { AD_VALIGN_POSITION_TOP, AD_VALIGN_POSITION_MIDDLE, AD_VALIGN_POSITION_BOTTOM }

	public static class IMobile
	{
		public static bool IconsShown { get; private set; }

		public static void ShowIcons(AdAlignPosition align, AdValignPosition valign)
		{
			IconsShown = true;
		}

		public static void HideIcons() { IconsShown = false; }
	}
}
