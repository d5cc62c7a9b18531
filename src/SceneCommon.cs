/*
 * Shrinks the child "Window" from the top by the ad banner height when App reports a shown banner.
 * This runs on Start and whenever PNPlatform reports a height.
 */
using UnityEngine;

public class SceneCommon : MonoBehaviour
{
	// Use this for initialization
	private void Start()
	{
		AdjustAdBannerUI();
	}

	// 调整当前界面。当广告Banner显示时，要调整显示
	public void AdjustAdBannerUI()
	{
		if (App.Instance().mIsShowAdBanner && App.Instance().mAdBannerHeight > 0)
		{
			float adBannerHeight = App.Instance().mAdBannerHeight;
			// Converts pixels to units of a 480-wide layout, so 100 pixels on a 960-wide screen
			// become 50.
			float scaleFactor = Screen.width / 480.0f;
			adBannerHeight /= scaleFactor;
			
			RectTransform windowTransform =  transform.Find("Window").GetComponent<RectTransform>();
			windowTransform.offsetMin = new Vector2(0.0f, 0.0f);
			windowTransform.offsetMax = new Vector2(0.0f, -adBannerHeight);
		}
	}
}
