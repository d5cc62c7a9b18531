/*
 * Bridges to the Android activity to pick and save photos, and reports results in a shared
 * DialogMessage. Picking asks the activity to open a gallery. A later OpenPhoto call with a file
 * path loads the image through WWW, stores it in App and loads SceneMain, or shows a failure
 * dialog. Saving writes a JPEG under persistentDataPath and hands its path to the activity.
 * mInstance is assigned only in Start, so it stays null until then.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/**
 * Android自定义接口.
 */
public class PNPlatform : MonoBehaviour
{
	/**
	 * 全局唯一对象实例.
	 */
	public static PNPlatform mInstance = null;

    // 全局消息对话框。
    public DialogMessage mDialogMessage;

	/**
	 * Unity初始化完成后回调接口.
	 */
	void Start()
	{
		mInstance = this;
	}

	/**
	 * 打开图库选图对话框.
	 */
	public void OpenPhotoDialog()
	{
		AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject> ("currentActivity");
		jo.Call("OpenPhoto", Application.persistentDataPath);
	}

	/**
	 * 保存图像到相册.
	 */
	public void SavePhotoDialog(Texture2D texture)
	{
		try
		{
			// Photo.jpg is overwritten on each save. Any exception from encoding, writing or the
			// Android call is swallowed.
			byte[] binary = texture.EncodeToJPG(100);

			string path = Application.persistentDataPath + "/Photo.jpg";
			System.IO.File.WriteAllBytes (path, binary);

			AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
			AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject> ("currentActivity");
			jo.Call("SavePhotoToSD", path);

		}catch(System.Exception)
		{
		}
	}

	// 设置广告Banner高度。由于广告Banner会拖动显示区域，所以要把显示区域往下移动一定像素。
	public void SetAdBannerHeight(string adBannerHeight)
	{
        // int.Parse throws on a non-integer string, and the banner flag is then left unset.
        App.Instance().mAdBannerHeight = int.Parse(adBannerHeight);
		App.Instance().mIsShowAdBanner = true;

		// Only a SceneCommon on this same GameObject is adjusted here; other instances apply the
		// stored height in their own Start.
		SceneCommon sceneCommon = GetComponent<SceneCommon>();			// 得到通用场景脚本。
		if (sceneCommon != null)
			sceneCommon.AdjustAdBannerUI();
	}

	/**
	 * 打开图库选图对话框时回调接口.
	 */
	public void OpenPhoto(string url)
	{
		StartCoroutine( ReadPhoto("file://" + url) );
	}

	IEnumerator ReadPhoto(string url)
	{
		WWW www = new WWW(url);
		yield return www;

		// Any load error takes the failure path, which carries the attempted URL.
		if(www.isDone && www.error == null)
		{
            SetPhoto(www.texture);
		}
		else
		{
            string message = string.Format("Read photo failed : {0}", url);
            ShowOpenPhotoFailedMessage(message);
		}
	}

	void SetPhoto(Texture2D texture)
	{
		// 设置图片。
		SceneCommon sceneCommon = GameObject.Find("UI").GetComponent<SceneCommon>();
		App.Instance().SetTextureOriginal(texture);

		UnityEngine.SceneManagement.SceneManager.LoadScene("SceneMain");
	}

    public void ShowOpenPhotoFailedMessage(string message)
    {
        // Without an assigned dialog, nothing is shown.
        if (mDialogMessage == null)
            return;

        string messageKey1 = "OpenPhotoFailedS1";
        string messageKey2 = "OpenPhotoFailedS2";
        string messageKey3 = "OpenPhotoFailedS3";
        string message1 = null;
        // The first button only hides the dialog, and no second-button handler is given.
        DialogMessage.ButtonPressedCallback buttonPressedEvent1 =
            delegate ()
            {
                mDialogMessage.Hide();
            };
        DialogMessage.ButtonPressedCallback buttonPressedEvent2 = null;

        mDialogMessage.Show(DialogMessage.MessageType.Error, messageKey1, messageKey2, messageKey3, message1, buttonPressedEvent1, buttonPressedEvent2);
    }

    public void ShowSavePhotoFailedMessage(string message)
    {
        if (mDialogMessage == null)
            return;

        string messageKey1 = "SavePhotoFailedS1";
        string messageKey2 = "SavePhotoFailedS2";
        string messageKey3 = "SavePhotoFailedS3";
        string message1 = null;
        DialogMessage.ButtonPressedCallback buttonPressedEvent1 =
            delegate ()
            {
                mDialogMessage.Hide();
            };
        DialogMessage.ButtonPressedCallback buttonPressedEvent2 = null;

        mDialogMessage.Show(DialogMessage.MessageType.Error, messageKey1, messageKey2, messageKey3, message1, buttonPressedEvent1, buttonPressedEvent2);
    }

    public void ShowSavePhotoSuccessMessage(string message)
    {
        if (mDialogMessage == null)
            return;

        // The current language must have "SavePhotoSuccessS2", since string.Format throws on a
        // null format. The formatted text goes in the slot where the failure dialogs pass a key.
        string message2 = LanguageServer.GetString("SavePhotoSuccessS2");
        message2 = string.Format(message2, message);

        string messageKey1 = "SavePhotoSuccessS1";
        string message1 = message2;
        string messageKey3 = "SavePhotoSuccessS3";
        string message3 = null;
        DialogMessage.ButtonPressedCallback buttonPressedEvent1 =
            delegate ()
            {
                mDialogMessage.Hide();
            };
        DialogMessage.ButtonPressedCallback buttonPressedEvent2 = null;

        mDialogMessage.Show(DialogMessage.MessageType.Success, messageKey1, message1, messageKey3, message3, buttonPressedEvent1, buttonPressedEvent2);
    }
}
