/*
 * Keeps a UI Text in step with the current language. It polls LanguageServer on a timer and acts
 * only when the current Language object differs from the one last applied. It then re-applies the
 * style's font and re-resolves the stored string key, reusing any saved format arguments. Text set
 * through SetString is stored as a key, so it survives later language switches.
 */
using UnityEngine;
using UnityEngine.UI;

// 多语言界面
public class LanguageClient : MonoBehaviour
{
	public string mStringKey;
	public string mStyleKey;

	public float mCheakTime = 1.0f;		// 检查间隔时间：秒。

	private Text mTextControl;
	private Language mLanguage;
	private Style mStyle;
	private string mString;
	private object[] mStringFormatArgs;
	/// <summary>
	/// Starting far above any interval makes the first Update check at once.
	/// </summary>
	private float mCheakTimeTemp = 1000.0f;		// 临时计时器

	private void Awake()
	{
		mTextControl = GetComponent<Text>();
		UpdateOnce();
	}

	private void Update()
	{
		mCheakTimeTemp += Time.deltaTime;

		if (mCheakTimeTemp < mCheakTime)		// 如果没到检查间隔时间。
			return;

		mCheakTimeTemp = 0.0f;
		UpdateOnce();
	}

	void UpdateOnce()
	{
		// With no style key set, the component never applies a language, a font or text.
		if (mTextControl == null || mStyleKey == null)
			return;

		Language thisLanguage = LanguageServer.GetLanguage();
		// Languages are compared by reference, so refilling the same Language instance does not
		// refresh the text.
		if (mLanguage == thisLanguage)
			return;

		mLanguage = thisLanguage;

		Style thisStyle = LanguageServer.GetStyle(mStyleKey);
		if (mStyle != thisStyle)
		{
			mStyle = thisStyle;
			if (thisStyle != null && thisStyle.mFont != null)
				mTextControl.font = thisStyle.mFont;
		}

		if (mStringFormatArgs == null)
			SetString(mStringKey);
		else
			SetString(mStringKey, mStringFormatArgs);
	}

	// 设置字符串。
	public void SetString(string stringKey)
	{
		if (stringKey == null)
            return;
        
		// A key missing from the current language is shown as the key itself.
		mString = LanguageServer.GetString(stringKey);
		mStringKey = stringKey;
		if (mString == null)
			mString = stringKey;
		mStringFormatArgs = null;

		if (mTextControl == null)    // 如果是添加控件时，控件还是空的则退出。
			return;

		SetTextString(mString);
	}

	// 设置字符串 格式化参数版。
	public void SetString(string stringKey, params object[] args)
	{
		if (stringKey == null)
            return;

		mString = LanguageServer.GetString(stringKey);
		mStringKey = stringKey;
		if (mString == null)
			mString = stringKey;
		// Kept so UpdateOnce can re-format with the same arguments after a language switch.
		mStringFormatArgs = args;

		if (mTextControl == null)    // 如果是添加控件时，控件还是空的则退出。
			return;

		string formatValue = null;

		if (mString != null)
			formatValue = string.Format(mString, args);

		SetTextString(formatValue);
	}

	// 设置字符串的格式化参数。
	public void SetStringFormatArgs(params object[] args)
	{
		mStringFormatArgs = args;

		if (mTextControl == null)    // 如果是添加控件时，控件还是空的则退出。
			return;

		string formatValue = null;

		if (mString != null)
			formatValue = string.Format(mString, args);

		SetTextString(formatValue);
	}

	// 设置文本字符串。
	void SetTextString(string value)
	{
		if (mTextControl.text != value && value != null)
			mTextControl.text = value;
	}
}
