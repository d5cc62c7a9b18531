/*
 * Brightness, contrast and saturation editor. Three sliders feed a material that reads the
 * unchanged source texture and writes the adjusted result into a display render texture on every
 * slider change. Start finds the UI by hierarchy path, sets the slider ranges and loads the
 * material. SetTexture then wires the sliders and sets them to 1, the value that reset restores
 * and that the button test treats as unchanged. Ok reads the render texture back into a new
 * texture, appends it to the app history and returns to the main scene; close leaves without
 * saving.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.UI;

public class SceneColorAdjust : MonoBehaviour 
{
	FreeImageView mImageView;

	Slider mSliderBrightness;
	Slider mSliderContrast;
	Slider mSliderSaturation;
	LanguageClient mTextBrightness;
	LanguageClient mTextContrast;
	LanguageClient mTextSaturation;

	Button mButtonClose;
	CustomButton mButtonReset;
	CustomButton mButtonOk;
	
	Texture2D mTextureOriginal;
	RenderTexture mRenderTextureDisplay;

	Material mMaterialColorAdjust;
	
	void Start () 
	{
		Transform window = transform.Find("Window");
		Transform titleBar = window.Find("TitleBar");
		Transform content = window.Find("Content");
		Transform topBar = content.Find("TopBar");
		Transform bottomBar = content.Find("BottomBar");
		Transform view = content.Find("View");
		
		mImageView = view.GetComponent<FreeImageView>();

		mSliderBrightness = bottomBar.Find("BrightnessBar").Find("Slider").GetComponent<Slider>();
		mSliderContrast = bottomBar.Find("ContrastBar").Find("Slider").GetComponent<Slider>();
		mSliderSaturation = bottomBar.Find("SaturationBar").Find("Slider").GetComponent<Slider>();
		// The ranges are 0 to 2 for brightness, 0 to 3 for contrast and 0 to 2 for saturation,
		// each with 1 as the starting value.
		mSliderBrightness.minValue = 0;
		mSliderBrightness.maxValue = 2;
		mSliderContrast.minValue = 0;
		mSliderContrast.maxValue = 3;
		mSliderSaturation.minValue = 0;
		mSliderSaturation.maxValue = 2;
		mTextBrightness = bottomBar.Find("BrightnessBar").Find("Text").GetComponent<LanguageClient>();
		mTextContrast = bottomBar.Find("ContrastBar").Find("Text").GetComponent<LanguageClient>();
		mTextSaturation = bottomBar.Find("SaturationBar").Find("Text").GetComponent<LanguageClient>();

		mButtonClose = titleBar.Find("ButtonClose").GetComponent<Button>();
		mButtonReset = topBar.Find("ButtonReset").GetComponent<CustomButton>();
		mButtonOk = topBar.Find("ButtonOk").GetComponent<CustomButton>();
		
		mButtonClose.onClick.AddListener(OnButtonCancelPressed);
		mButtonReset.onClick.AddListener(OnButtonResetPressed);
		mButtonOk.onClick.AddListener(OnButtonOkPressed);

		mMaterialColorAdjust = Resources.Load<Material>("SceneColorAdjust/SceneColorAdjust");

		SetTexture(App.Instance().mHistoryList.Current());
	}
	
	public void SetTexture(Texture2D texture)
	{
		mRenderTextureDisplay = new RenderTexture(texture.width, texture.height, 0, RenderTextureFormat.ARGB32);
		mRenderTextureDisplay.DiscardContents();
		// The display starts as a plain copy of the source before any slider adjustment is drawn.
		Graphics.Blit(texture, mRenderTextureDisplay);
		
		mTextureOriginal = texture;
		mImageView.SetImageTexture(mRenderTextureDisplay, 30.0f);

		// Listeners are attached before the values are set to 1, so any change that causes updates
		// the labels, the buttons and the image.
		mSliderBrightness.onValueChanged.AddListener(OnSliderBrightnessValueChanged);
		mSliderContrast.onValueChanged.AddListener(OnSliderContrastValueChanged);
		mSliderSaturation.onValueChanged.AddListener(OnSliderSaturationValueChanged);
		
		mSliderBrightness.value = 1.0f;
		mSliderContrast.value = 1.0f;
		mSliderSaturation.value = 1.0f;

		UpdateButtonStates();
	}
	
	public void OnButtonCancelPressed()
	{
		SceneManager.LoadScene("SceneMain");
	}
	
	public void OnButtonOkPressed()
	{
		// ReadPixels reads from the active render texture, so the display target is made active
		// for the read and cleared afterward.
		RenderTexture.active = mRenderTextureDisplay;
		Texture2D textureTemp = new Texture2D(mRenderTextureDisplay.width, mRenderTextureDisplay.height, TextureFormat.ARGB32, false);
		textureTemp.wrapMode = TextureWrapMode.Clamp;
		textureTemp.ReadPixels(new Rect(0, 0, mRenderTextureDisplay.width, mRenderTextureDisplay.height), 0, 0);
		textureTemp.Apply();
		RenderTexture.active = null;
		
		App.Instance().AddHistory(textureTemp);
		SceneManager.LoadScene("SceneMain");
	}

	public void OnButtonResetPressed()
	{
		// Setting a value fires its handler only if the value changes. The explicit call below
		// keeps the buttons right even when every slider was already at 1.
		mSliderBrightness.value = 1.0f;
		mSliderContrast.value = 1.0f;
		mSliderSaturation.value = 1.0f;

		UpdateButtonStates();
	}

	public void OnSliderBrightnessValueChanged(float value)
	{
		// Labels show truncated percent, so 1.357 shows as 135.
		mTextBrightness.SetStringFormatArgs((int)(mSliderBrightness.value * 100.0f));

		UpdateButtonStates();
		UpdateImage();
	}
	
	public void OnSliderContrastValueChanged(float value)
	{
		mTextContrast.SetStringFormatArgs((int)(mSliderContrast.value * 100.0f));

		UpdateButtonStates();
		UpdateImage();
	}
	
	public void OnSliderSaturationValueChanged(float value)
	{
		mTextSaturation.SetStringFormatArgs((int)(mSliderSaturation.value * 100.0f));
		
		UpdateButtonStates();
		UpdateImage();
	}

	void UpdateButtonStates()
	{
		// This is an exact comparison, so any value other than 1 counts as a change. Reset and Ok
		// share the same condition.
		bool isSliderChanged = (mSliderBrightness.value != 1.0f || mSliderContrast.value != 1.0f || mSliderSaturation.value != 1.0f);
		bool hasOk = isSliderChanged;

		if (mButtonReset.interactable != isSliderChanged)
		{
			mButtonReset.interactable = isSliderChanged;
		}

		if (mButtonOk.interactable != hasOk)
		{
			mButtonOk.interactable = hasOk;
		}
	}

	void UpdateImage()
	{
		mMaterialColorAdjust.SetFloat("mBrightness", mSliderBrightness.value);
		mMaterialColorAdjust.SetFloat("mContrast", mSliderContrast.value);
		mMaterialColorAdjust.SetFloat("mSaturation", mSliderSaturation.value);
		// The source is always the original texture, so adjustments never stack across slider
		// moves.
		mMaterialColorAdjust.SetTexture("_MainTex", mTextureOriginal);
		
		mRenderTextureDisplay.DiscardContents();
		// A null source keeps Blit from overwriting _MainTex, so the material samples the texture
		// set just above. The target is discarded first because the pass rewrites all of it.
		Graphics.Blit(null, mRenderTextureDisplay, mMaterialColorAdjust);
	}
}
