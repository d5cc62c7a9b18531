/*
 * Implements a circular clone tool on the app's current image. In Copy mode, a press renders a
 * feathered circle of the current history texture into a small buffer. Dragging stamps that buffer
 * onto a display render texture at the cursor, and the end of a drag reads the display back into a
 * new Texture2D that is added to a local undo history. View mode lets the image view pan and zoom,
 * and Update keeps the zoom slider in step. Start wires the UI and then calls SetTexture, which
 * creates the display texture and enters Copy mode, so it must run before any pointer handler.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class SceneCircleCopy : MonoBehaviour {

	/// <summary>
	/// None is only the starting value; it keeps the first OnButtonCopyPressed call from returning
	/// early.
	/// </summary>
	enum Mode {
		Copy,
		View,
		None
	};

	FreeImageView		mImageView;
	UICircle			mUICircle;
	RectTransform		mRectTransformBottomBar;
	GameObject			mObjectZoomBar;
	GameObject			mObjectRadiusBar;
	GameObject			mObjectFeatherBar;
	Button				mButtonClose;
	CustomButton		mButtonUndo;
	CustomButton		mButtonReset;
	CustomButton		mButtonOk;
	CustomButton		mButtonCopy;
	CustomButton		mButtonView;
	
	Slider		mSliderRadius;
	Slider		mSliderZoom;
	Slider		mSliderFeather;
	LanguageClient		mTextFeather;
	LanguageClient		mTextRadius;
	LanguageClient		mTextZoom;

	Mode mMode;
	/// <summary>
	/// Holds Texture2D snapshots, with the texture given to SetTexture as the base entry; Current
	/// is both the copy source and the base each stamp is drawn onto.
	/// </summary>
	OperationHistory<Texture2D>		mHistoryList;

	/// <summary>
	/// Shown by the image view, and read back by OnEndDrag and OnButtonOkPressed.
	/// </summary>
	RenderTexture		mRenderTextureDisplay;
	/// <summary>
	/// Stays null until the first press in Copy mode, so OnDrag depends on OnPointerDown having run
	/// first.
	/// </summary>
	RenderTexture		mRenderTextureCopyFrom;
	Material			mMaterialCopyFrom;
	Material			mMaterialCopyTo;

	Vector2				mCircleCenter;

	// Use this for initialization
	void Start () {
		
		var transformWindow = transform.Find("Window");
		var transformTitleBar = transformWindow.Find ("TitleBar");
		var transformContent = transformWindow.Find ("Content");
		var transformTopBar = transformContent.Find ("TopBar");
		var transformBottomBar = transformContent.Find ("BottomBar");
		var transformViewBase = transformContent.Find ("View");

		mRectTransformBottomBar = transformBottomBar.GetComponent<RectTransform> ();
		mObjectZoomBar = transformBottomBar.Find("ZoomBar").gameObject;
		mObjectRadiusBar = transformBottomBar.Find ("RadiusBar").gameObject;
		mObjectFeatherBar = transformBottomBar.Find ("FeatherBar").gameObject;
		
		mImageView = transformViewBase.GetComponent<FreeImageView> ();
		// The image view forwards its pointer events here; all of these handlers except pointer-up
		// act only in Copy mode.
		mImageView.mOnDrag = OnDrag;
		mImageView.mOnEndDrag = OnEndDrag;
		mImageView.mOnPointerDown = OnPointerDown;
		mImageView.mOnPointerUp = OnPointerUp;

		mUICircle = transformViewBase.Find ("Circle").GetComponent<UICircle>();

		mSliderRadius		= transformBottomBar.Find ("RadiusBar").Find ("Slider").GetComponent<Slider> ();
		mSliderZoom			= transformBottomBar.Find ("ZoomBar").Find ("Slider").GetComponent<Slider> ();
		mSliderFeather		= transformBottomBar.Find ("FeatherBar").Find ("Slider").GetComponent<Slider> ();
		mTextFeather		= transformBottomBar.Find ("FeatherBar").Find ("Text").GetComponent<LanguageClient> ();
		mTextRadius			= transformBottomBar.Find ("RadiusBar").Find ("Text").GetComponent<LanguageClient> ();
		mTextZoom			= transformBottomBar.Find ("ZoomBar").Find ("Text").GetComponent<LanguageClient> ();

		mButtonClose 		= transformTitleBar.Find ("ButtonClose").GetComponent<Button> ();
		mButtonReset		= transformTopBar.Find ("ButtonReset").GetComponent<CustomButton> ();
		mButtonUndo			= transformTopBar.Find ("ButtonUndo").GetComponent<CustomButton> ();
		mButtonOk			= transformTopBar.Find ("ButtonOk").GetComponent<CustomButton> ();
		mButtonCopy			= transformTopBar.Find ("ButtonCopy").GetComponent<CustomButton> ();
		mButtonView			= transformTopBar.Find ("ButtonView").GetComponent<CustomButton> ();
		mButtonClose.onClick.AddListener (OnButtonCancelPressed);
		mButtonReset.onClick.AddListener (OnButtonResetPressed);
		mButtonUndo.onClick.AddListener (OnButtonUndoPressed);
		mButtonOk.onClick.AddListener (OnButtonOkPressed);
		mButtonCopy.onClick.AddListener (OnButtonCopyPressed);
		mButtonView.onClick.AddListener (OnButtonViewPressed);

		mMode = Mode.None;
		mHistoryList = new OperationHistory<Texture2D> (3);
		
		mMaterialCopyFrom = Resources.Load<Material> ("SceneCircleCopy/SceneCircleCopy_CopyFrom");
		mMaterialCopyTo = Resources.Load<Material> ("SceneCircleCopy/SceneCircleCopy_CopyTo");

		// Loads the app's current image, which also sets up the sliders and the tool mode.
		SetTexture(App.Instance ().mHistoryList.Current ());
	}

	void Update () {

		// Zooming in the view changes the scale directly, so the slider is synced back. The values
		// are compared as rounded percents, so 1.004 and 1.0 (both 100) do not rewrite the slider
		// every frame.
		if (mMode == Mode.View) {
			int scalePercentSlider = Mathf.RoundToInt (mSliderZoom.value * 100);
			int scalePercentImageView = Mathf.RoundToInt (mImageView.GetImageScale () * 100);
			if (scalePercentSlider != scalePercentImageView) {
				// Writing the slider fires OnSliderZoomValueChanged with the scale the image
				// already has, so the ratio is 1 and the position stays put.
				mSliderZoom.value = mImageView.GetImageScale ();
			}
		}
		
		mUICircle.mGraphicScale = mImageView.GetImageScale ();
	}

	public void SetTexture(Texture2D texture) {

		// The display texture matches the source size, and the blit copies the source pixels into
		// it.
		mRenderTextureDisplay = new RenderTexture (texture.width, texture.height, 
			0, RenderTextureFormat.ARGB32);
		mRenderTextureDisplay.filterMode = FilterMode.Bilinear;
		mRenderTextureDisplay.wrapMode = TextureWrapMode.Clamp;
		mRenderTextureDisplay.DiscardContents ();
		Graphics.Blit (texture, mRenderTextureDisplay);
		mImageView.SetImageTexture (mRenderTextureDisplay, 10.0f);

		// After this the source is entry 0, and Ok stays disabled until a stroke adds another
		// entry.
		mHistoryList.Clear ();
		mHistoryList.Add (texture);

		mSliderRadius.onValueChanged.AddListener (OnSliderRadiusValueChanged);
		mSliderRadius.minValue = 5;
		mSliderRadius.maxValue = Mathf.Max (texture.width, texture.height);
		mSliderRadius.value = Mathf.Min (texture.width, texture.height) * 0.25f;

		// The zoom range runs from the image view's minimum scale up to 10.
		mSliderZoom.minValue = mImageView.GetImageMinScale();
		mSliderZoom.maxValue = 10.0f;
		mSliderZoom.onValueChanged.AddListener (OnSliderZoomValueChanged);

		mSliderFeather.onValueChanged.AddListener (OnSliderFeatherValueChanged);
		mSliderFeather.value = mSliderRadius.value * 0.5f;

		OnButtonCopyPressed ();
	}

	public void OnButtonCancelPressed() {
		SceneManager.LoadScene ("SceneMain");
	}
	
	public void OnButtonOkPressed() {
		// ReadPixels reads from the active render texture, so the display must be made active
		// first and cleared afterwards.
		RenderTexture.active = mRenderTextureDisplay;
		Texture2D texResult = new Texture2D (mRenderTextureDisplay.width, mRenderTextureDisplay.height, TextureFormat.ARGB32, false);
		texResult.wrapMode = TextureWrapMode.Clamp;
		texResult.ReadPixels (new Rect(0, 0, mRenderTextureDisplay.width, mRenderTextureDisplay.height), 0, 0);
		texResult.Apply();
		RenderTexture.active = null;
		
		App.Instance ().AddHistory (texResult);
		SceneManager.LoadScene ("SceneMain");
	}

	public void OnButtonResetPressed() {
		// After the history moves, the display is rebuilt from its current entry, because strokes
		// are only ever drawn onto the display.
		mHistoryList.Reset ();
		mRenderTextureDisplay.DiscardContents();
		Graphics.Blit (mHistoryList.Current(), mRenderTextureDisplay);
		UpdateUIStates ();
	}
	public void OnButtonUndoPressed() {
		mHistoryList.Undo ();
		mRenderTextureDisplay.DiscardContents();
		Graphics.Blit (mHistoryList.Current(), mRenderTextureDisplay);
		UpdateUIStates ();
	}
	public void OnButtonRedoPressed() {
		mHistoryList.Redo ();
		mRenderTextureDisplay.DiscardContents();
		Graphics.Blit (mHistoryList.Current(), mRenderTextureDisplay);
		UpdateUIStates ();
	}
	public void OnButtonCopyPressed() {
		// The early return keeps a repeated press from redoing the layout and hiding the circle.
		if (mMode == Mode.Copy)
			return;
		mMode = Mode.Copy;
		OnToolModeChanged();
		UpdateUIStates ();
	}
	public void OnButtonViewPressed() {
		if (mMode == Mode.View)
			return;

		mMode = Mode.View;
		OnToolModeChanged();
		UpdateUIStates ();
	}

	public void OnSliderRadiusValueChanged(float value) {
		// The feather maximum follows the radius, and Unity's Slider clamps the feather value into
		// the new range. The circle is then shown at the view center as a size preview.
		mTextRadius.SetStringFormatArgs((int)value);
		mSliderFeather.minValue = 5;
		mSliderFeather.maxValue = value;
		mUICircle.mRadius = value;
		mUICircle.ShowCircle (mImageView.mRectTransformView.rect.size * 0.5f);
	}

	public void OnSliderFeatherValueChanged(float value) {
		mTextFeather.SetStringFormatArgs((int)value);
	}

	/// <summary>
	/// Zooms about the view center. With the center at (400,300), the image at (100,100) and the
	/// scale going from 1 to 2 (ratio 2), the new position is (400,300) - (300,200) * 2 =
	/// (-200,-100). The image point under the center stays there.
	/// </summary>
	public void OnSliderZoomValueChanged(float value) {
		mTextZoom.SetStringFormatArgs((int)(value * 100));

		var posCur = mImageView.GetImagePosition ();
		
		var scalePre = mImageView.GetImageScale ();
		var ratio = value / scalePre;

		var posCenter = mImageView.mRectTransformView.rect.size * 0.5f;

		mImageView.SetImageScale (value);
		mImageView.SetImagePosition (posCenter - (posCenter - posCur) * ratio);
		mImageView.UpateAdjust ();
	}

	public void OnPointerDown(PointerEventData eventData) {

		if (mMode == Mode.Copy) {

			// The diameter in pixels: the copy buffer must hold the whole circle, so a radius of 40
			// gives an 80x80 texture.
			int diameter = Mathf.RoundToInt(mSliderRadius.value * 2);
			// The copy buffer is reused across presses and is only recreated, the old one let go,
			// when the radius slider has changed its size.
			if (mRenderTextureCopyFrom == null || 
				mRenderTextureCopyFrom.width != diameter || 
				mRenderTextureCopyFrom.height != diameter) {
				if (mRenderTextureCopyFrom != null)
					Destroy (mRenderTextureCopyFrom);
				mRenderTextureCopyFrom = new RenderTexture( diameter, diameter, 
					0, RenderTextureFormat.ARGB32);
				mRenderTextureCopyFrom.filterMode = FilterMode.Bilinear;
				mRenderTextureCopyFrom.wrapMode = TextureWrapMode.Clamp;
			}
			
			// Two conversions are needed: an image position for the shader and a view position for
			// the circle overlay.
			var centerPos = mImageView.ScreenPositionToImagePosition(Input.mousePosition);
			
			mMaterialCopyFrom.SetTexture ("uTexture", mHistoryList.Current ());
			mMaterialCopyFrom.SetVector ("uCenter", centerPos);
			mMaterialCopyFrom.SetFloat ("uRadius", mSliderRadius.value);
			mMaterialCopyFrom.SetFloat ("uFeather", mSliderFeather.value);
			mRenderTextureCopyFrom.DiscardContents();
			Graphics.Blit(null, mRenderTextureCopyFrom, mMaterialCopyFrom);

			var pos = mImageView.ScreenPositionToViewPosition(Input.mousePosition);
			mUICircle.ShowCircle(pos);
		}
		
	}

	public void OnDrag(PointerEventData eventData) {
		
		if (mMode == Mode.Copy) {


			var centerPos = mImageView.ScreenPositionToImagePosition(Input.mousePosition);

			// Each drag event redraws the whole display from the history's current entry, not from
			// the display itself, with the buffer placed at the cursor.
			mMaterialCopyTo.SetTexture ("uTextureMain", mHistoryList.Current ());
			mMaterialCopyTo.SetTexture ("uTextureCopy", mRenderTextureCopyFrom);
			mMaterialCopyTo.SetVector ("uCenter", centerPos);
			mMaterialCopyTo.SetFloat ("uRadius", mSliderRadius.value);

			mRenderTextureDisplay.DiscardContents();
			Graphics.Blit(null, mRenderTextureDisplay, mMaterialCopyTo);


			var posCursorView = mImageView.ScreenPositionToViewPosition(Input.mousePosition);
			
			mUICircle.ShowCircle(posCursorView);
		}
		
	}
	
	public void OnEndDrag(PointerEventData eventData) {
		
		if (mMode == Mode.Copy) {
			
			// Reads the finished stroke back and adds it to the history, so it becomes the base
			// for the next press and for Undo.
			RenderTexture.active = mRenderTextureDisplay;
			Texture2D texResult = new Texture2D (mRenderTextureDisplay.width, mRenderTextureDisplay.height, 
				TextureFormat.ARGB32, false);
			texResult.wrapMode = TextureWrapMode.Clamp;
			texResult.ReadPixels (new Rect(0, 0, mRenderTextureDisplay.width,
				mRenderTextureDisplay.height), 0, 0);
			texResult.Apply();
			RenderTexture.active = null;
			
			mHistoryList.Add (texResult);
			UpdateUIStates ();
		}
	
	}
	
	public void OnPointerUp(PointerEventData eventData) {


		// Hides the circle in every mode.
		mUICircle.HideCircle ();
	}
	
	private void OnToolModeChanged() {

		// Free pan and zoom are turned on only in View mode.
		mButtonCopy.SetIsSelected (mMode == Mode.Copy);
		mButtonView.SetIsSelected (mMode == Mode.View);
		mImageView.mIsEnabledFreeView = (mMode == Mode.View);
		
		bool isBottomZoom = (mMode == Mode.View);
		bool isBottomRadius = (mMode == Mode.Copy);
		bool isBottomFeather = (mMode == Mode.Copy);

		// SetActive is called only on a change.
		if (mObjectZoomBar.activeSelf != isBottomZoom) {
			mObjectZoomBar.SetActive (isBottomZoom);
		}
		if (mObjectRadiusBar.activeSelf != isBottomRadius) {
			mObjectRadiusBar.SetActive (isBottomRadius);
		}
		if (mObjectFeatherBar.activeSelf != isBottomFeather) {
			mObjectFeatherBar.SetActive (isBottomFeather);
		}

		// The bottom bar is 54 high with the zoom bar, or 108 in Copy mode with both the radius
		// and feather bars. The view is inset by that height and by the 64-high top bar.
		float topHeight = 64;
		float bottomHeight = 54;

		if (mMode == Mode.Copy)
			bottomHeight = 108;

		mImageView.mRectTransformView.offsetMin = new Vector2 (0, bottomHeight);
		mImageView.mRectTransformView.offsetMax = new Vector2 (0, -topHeight);
		
		mRectTransformBottomBar.sizeDelta = new Vector2 (mRectTransformBottomBar.sizeDelta.x, bottomHeight);
		mUICircle.HideCircle ();
	}

	void UpdateUIStates() {
		bool canUndo = mHistoryList.CanUndo ();
		bool canReset = mHistoryList.CanReset ();
		// Ok is enabled only when the current entry is not the base one. After one stroke the
		// pointer is 1 and Ok is enabled; undoing back to 0 disables it again.
		bool isModified = mHistoryList.GetCurrentPointer () > 0;

		if (mButtonUndo.interactable != canUndo)
			mButtonUndo.interactable = canUndo;
		if (mButtonReset.interactable != canReset)
			mButtonReset.interactable = canReset;
		if (mButtonOk.interactable != isModified)
			mButtonOk.interactable = isModified;
	}

}
