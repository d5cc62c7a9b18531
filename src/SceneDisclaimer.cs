/*
 * Shows the disclaimer and remembers in PlayerPrefs whether it was accepted. If it was not
 * accepted yet, only the agree and disagree buttons appear. Agreeing stores the flag and loads
 * SceneHome, and disagreeing quits. If it was accepted, only the back button and the state image
 * appear.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SceneDisclaimer : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		Transform trans_window = this.transform.Find("Window");
		Transform trans_content = trans_window.Find("Content");
		Button buttonOk = trans_content.Find("ButtonOk").GetComponent<Button>();
		Button buttonCancel = trans_content.Find("ButtonCancel").GetComponent<Button>();
		Button buttonBack = trans_content.Find("ButtonBack").GetComponent<Button>();
		Image imageState = trans_content.Find("ImageState").GetComponent<Image>();
		// Any stored value other than 1, including the default 0, is treated as not yet accepted.
		int state = PlayerPrefs.GetInt("HaveAcceptedTheDisclaimer", 0);
		if(state != 1)
		{
			//未阅读
			buttonCancel.onClick.AddListener(OnButtonDisagreePressed);
			buttonOk.onClick.AddListener(OnButtonAgreePressed);
			buttonOk.gameObject.SetActive(true);
			buttonCancel.gameObject.SetActive(true);
			buttonBack.gameObject.SetActive(false);
			imageState.gameObject.SetActive(false);
		}
		else
		{
			//已阅读
			buttonBack.onClick.AddListener(OnButtonBackPressed);
			buttonOk.gameObject.SetActive(false);
			buttonCancel.gameObject.SetActive(false);
			buttonBack.gameObject.SetActive(true);
			imageState.gameObject.SetActive(true);
		}
	}
	
	//按下返回按钮
	public void OnButtonBackPressed()
	{
		SceneManager.LoadScene("SceneHome");
	}
	//按下disagree按钮
	public void OnButtonDisagreePressed()
	{
		//退出程序
		Application.Quit();
	}
	//按下agree按钮
	public void OnButtonAgreePressed()
	{
		//保存 已同意
		PlayerPrefs.SetInt("HaveAcceptedTheDisclaimer", 1);
		// Reuses the back handler, so accepting leads to the same scene as the back button.
		OnButtonBackPressed();
	}
}
