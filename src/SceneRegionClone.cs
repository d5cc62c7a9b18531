/*
 * Drives the region-clone screen, in which the user picks a curve drawn over the image, extracts
 * its pixels on a worker thread, and then drags the extracted copy around the image to move,
 * scale, rotate or flip it. The selected curve and mIsNeedRecalculateData decide when a new
 * extraction is needed. OnThreadComplete builds the clone texture and the corner handles from the
 * worker's bounding box. Each transform change rebuilds one TRS matrix around the clone's center,
 * which is used forward to place the handles and inverted for the combining material. Ok reads the
 * composited render texture back into the app history.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SceneRegionClone : MonoBehaviour
{
	private enum Mode
	{
		Clone,
		View,
		RegionSelect,
		None
	}

	/// <summary>
	/// Set when a drag starts and reset to None on pointer up, so OnDrag keeps applying the same
	/// operation for the whole gesture.
	/// </summary>
	private enum TransformMode
	{
		Move,
		Scale,
		ScaleAll,
		Rotate,
		Flip,
		None
	}

	private FreeImageView mImageView;
	private RectTransform mRectTransformBottomBar;

	private GameObject mObjectZoomBar;
	private GameObject mObjectFeatherBar;
	private Slider mSliderFeather;
	private Slider mSliderZoom;
	private LanguageClient mTextFeather;
	private LanguageClient mTextZoom;

	private Button mButtonClose;
	private CustomButton mButtonReset;
	private CustomButton mButtonOk;
	private CustomButton mButtonClone;
	private CustomButton mButtonView;
	private CustomButton mButtonRegionSelect;
	private CustomButton mButtonRegionEdit;

	private RectTransform mRectTransformHandleScale;
	private RectTransform mRectTransformHandleRotate;
	private RectTransform mRectTransformHandleScaleAll;
	private RectTransform mRectTransformHandleFlip;

	/// <summary>
	/// Starting in Clone means SetTexture's call to OnButtonRegionSelectPressed is not skipped by
	/// that method's early return.
	/// </summary>
	private Mode mMode = Mode.Clone;
	private TransformMode mTransformMode;

	private OperationHistory<Texture2D> mHistoryList;
	private CatmullRomSpline mCurve;
	private DialogProgress mDialogProgress;
	private RegionCloneThread mThread;

	private RenderTexture mRenderTextureDisplay;
	private Texture2D mTextureClone;
	private Texture2D mTextureOriginal;

	private Material mMaterialCombineImage;
	/// <summary>
	/// True whenever the image or the selected curve changes, and cleared only in OnThreadComplete;
	/// Clone runs the worker only while it is set, and Reset and Ok stay disabled while it is set.
	/// </summary>
	private bool mIsNeedRecalculateData;

	//Transform
	private Vector3 mTransformMove;
	/// <summary>
	/// The x angle is only changed by flips in steps of 180 degrees; the z angle holds the rotation
	/// dragged in degrees.
	/// </summary>
	private Vector3 mTransformRotate;
	private Vector3 mTransformScale;
	private Vector3 mPositionBegin;
	/// <summary>
	/// The *Old fields and mPositionBegin snapshot state when a drag starts, so each drag event
	/// computes its result from the start values rather than adding up per-event deltas.
	/// </summary>
	private Vector3 mTransformMoveOld;
	private Vector3 mTransformScaleOld;
	private Vector3 mTransformCenterOld;
	private Vector3 mTransformRotateOld;
	/// <summary>
	/// The center of the extracted rectangle in image pixels; every transform pivots about this
	/// point.
	/// </summary>
	private Vector3 mPositionOriginalCenter;
	private Vector3 mPositionOriginalHandleScale;
	private Vector3 mPositionOriginalHandleScaleAll;
	private Vector3 mPositionOriginalHandleRotate;
	private Vector3 mPositionOriginalHandleFlip;

	// Use this for initialization
	void Start ()
	{
		Transform window = transform.Find("Window");
		Transform titleBar = window.Find("TitleBar");
		Transform content = window.Find("Content");
		Transform topBar = content.Find("TopBar");
		Transform bottomBar = content.Find("BottomBar");
		Transform view = content.Find("View");
		Transform progress = window.Find("DialogProgress");

		mObjectZoomBar = bottomBar.Find("ZoomBar").gameObject;
		mObjectFeatherBar = bottomBar.Find("FeatherBar").gameObject;
		mRectTransformBottomBar = bottomBar.GetComponent<RectTransform>();
		mDialogProgress = progress.GetComponent<DialogProgress>();

		mImageView = view.GetComponent<FreeImageView>();
		mImageView.mOnBeginDrag = OnBeginDrag;
		mImageView.mOnDrag = OnDrag;
		mImageView.mOnEndDrag = OnEndDrag;
		mImageView.mOnPointerDown = OnPointerDown;
		mImageView.mOnPointerUp = OnPointerUp;
		mImageView.mOnImageScaleChanged = OnImageViewScaleChanged;

		mSliderFeather = mObjectFeatherBar.transform.Find("Slider").GetComponent<Slider>();
		mTextFeather = mObjectFeatherBar.transform.Find("Text").GetComponent<LanguageClient>();

		mSliderZoom = mObjectZoomBar.transform.Find("Slider").GetComponent<Slider>();
		mTextZoom = mObjectZoomBar.transform.Find("Text").GetComponent<LanguageClient>();

		mButtonClose = titleBar.Find("ButtonClose").GetComponent<Button>();
		mButtonReset = topBar.Find("ButtonReset").GetComponent<CustomButton>();
		mButtonOk = topBar.Find("ButtonOk").GetComponent<CustomButton>();
		mButtonClone = topBar.Find("ButtonClone").GetComponent<CustomButton>();
		mButtonRegionSelect = topBar.Find("ButtonRegionSelect").GetComponent<CustomButton>();
		mButtonView = topBar.Find("ButtonView").GetComponent<CustomButton>();
		mButtonRegionEdit = topBar.Find("ButtonRegionEdit").GetComponent<CustomButton>();
		mButtonClose.onClick.AddListener(OnButtonCancelPressed);
		mButtonReset.onClick.AddListener(OnButtonResetPressed);
		mButtonOk.onClick.AddListener(OnButtonOkPressed);
		mButtonClone.onClick.AddListener(OnButtonClonePressed);
		mButtonView.onClick.AddListener(OnButtonViewPressed);
		mButtonRegionSelect.onClick.AddListener(OnButtonRegionSelectPressed);
		mButtonRegionEdit.onClick.AddListener(OnButtonRegionEditPressed);

		mRectTransformHandleFlip = mImageView.mRectTransformImage.Find("HandleFlip").GetComponent<RectTransform>();
		mRectTransformHandleScale = mImageView.mRectTransformImage.Find("HandleScale").GetComponent<RectTransform>();
		mRectTransformHandleRotate = mImageView.mRectTransformImage.Find("HandleRotate").GetComponent<RectTransform>();
		mRectTransformHandleScaleAll = mImageView.mRectTransformImage.Find("HandleScaleAll").GetComponent<RectTransform>();

		mHistoryList = new OperationHistory<Texture2D>(5);
		mMaterialCombineImage = Resources.Load<Material>("SceneRegionClone/SceneRegionClone_Clone");
		// Editing starts from the image that is current in the app-wide history.
		SetTexture(App.Instance().mHistoryList.Current());
	}

	// Update is called once per frame
	void Update ()
	{
		if (mMode == Mode.View)
		{
			// Compares percentages to keep the zoom slider in step with the view's scale, and
			// writes the slider only when they differ, because that write fires
			// OnSliderZoomValueChanged, which sets the scale again.
			int value = Mathf.RoundToInt(mSliderZoom.value * 100.0f);
			int scale = Mathf.RoundToInt(mImageView.GetImageScale() * 100.0f);
			if (value != scale)
				mSliderZoom.value = mImageView.GetImageScale();      
		}
	}

	private void SetTexture(Texture2D texture)
	{
		mTextureOriginal = texture;
		// The display render texture starts as a copy of the image, and every later composite is
		// drawn into it.
		mRenderTextureDisplay = new RenderTexture(texture.width, texture.height, 0, RenderTextureFormat.ARGB32);
		mRenderTextureDisplay.DiscardContents();
		Graphics.Blit(texture, mRenderTextureDisplay);
		mImageView.SetImageTexture(mRenderTextureDisplay, 10f);
		mIsNeedRecalculateData = true;

		mHistoryList.Clear();
		mHistoryList.Add(texture);

		mSliderZoom.minValue = mImageView.GetImageMinScale();
		mSliderZoom.maxValue = 10f;
		mSliderZoom.onValueChanged.AddListener(OnSliderZoomValueChanged);
		mSliderFeather.onValueChanged.AddListener(OnSliderFeatherValueChanged);

		// Enters region selection first, then rebuilds the curves and clears the selection, so the
		// buttons are updated against a null curve.
		OnButtonRegionSelectPressed();
		OnButtonRegionRefreshPressed();
		UpdateButtonStates();
	}

	private void OnButtonCancelPressed()
	{
		SceneManager.LoadScene("SceneMain");        
	}

	private void OnButtonOkPressed()
	{
		// Reads the whole displayed composite back into a new texture and pushes it into the app
		// history before returning to the main scene.
		RenderTexture.active = mRenderTextureDisplay;
		Texture2D texture = new Texture2D(mRenderTextureDisplay.width, mRenderTextureDisplay.height, TextureFormat.ARGB32, false);
		texture.wrapMode = TextureWrapMode.Clamp;
		texture.ReadPixels(new Rect(0, 0, mRenderTextureDisplay.width, mRenderTextureDisplay.height), 0, 0);
		texture.Apply();
		RenderTexture.active = null;
		App.Instance().AddHistory(texture);
		SceneManager.LoadScene("SceneMain");     
	}

	private void OnButtonResetPressed()
	{
		// Redraws the display from the local history's current texture and drops the selected
		// curve, so a new region must be chosen and extracted again.
		mHistoryList.Reset();
		mRenderTextureDisplay.DiscardContents();
		Graphics.Blit(mHistoryList.Current(), mRenderTextureDisplay);
		mCurve = null;
		mIsNeedRecalculateData = true;
		OnButtonRegionSelectPressed();
		UpdateButtonStates();
	}

	private void OnButtonClonePressed()
	{
		if (mMode == Mode.Clone)
			return;
		mMode = Mode.Clone;
		OnToolModeChanged();

		// The worker reruns only if the curve or image changed since the last extraction;
		// otherwise the existing clone and its transform stay in place.
		if (mIsNeedRecalculateData)
		{
			StartThread();     
		}

	}

	private void OnButtonViewPressed()
	{
		if (mMode == Mode.View)
			return;
		mMode = Mode.View;
		OnToolModeChanged();
	}

	private void OnButtonRegionSelectPressed()
	{
		if (mMode == Mode.RegionSelect)
			return;
		mMode = Mode.RegionSelect;
		SceneCurveEdit.SelectCurve(mImageView, mCurve, false);
		OnToolModeChanged();
	}

	private void OnButtonRegionEditPressed()
	{
		// The curve editor is loaded additively on top of this scene and calls back into
		// OnButtonRegionRefreshPressed through mOnSceneUnload.
		SceneManager.LoadScene("SceneCurveEdit", LoadSceneMode.Additive);
		SceneCurveEdit.mOnSceneUnload = OnButtonRegionRefreshPressed;
	}

	public void OnButtonRegionRefreshPressed()
	{
		// Clearing the callback first makes the refresh a one-shot for each trip into the curve
		// editor.
		SceneCurveEdit.mOnSceneUnload = null;
		SceneCurveEdit.RecreateCurves(mImageView);
		mCurve = null;
		SceneCurveEdit.SelectCurve(mImageView, mCurve, false);
		UpdateButtonStates();
	}

	private void OnSliderFeatherValueChanged(float value)
	{
		mTextFeather.SetStringFormatArgs((int)value);
		// Re-feathers on the UI thread from the stored unfeathered pixels of the last worker run.
		UpdateFeatherTextureClone(); 
	}

	private void OnSliderZoomValueChanged(float value)
	{
		mTextZoom.SetStringFormatArgs((int)(value * 100.0f));

		Vector3 imagePosition = mImageView.GetImagePosition();
		float scaleOld = mImageView.GetImageScale();
		// Keeps the view center fixed while zooming: with center x 500, image x 300 and a scale
		// going from 1 to 2, the new image x is 500 - 200 * 2 = 100.
		float scaleRatio = value / scaleOld;

		Vector3 center = mImageView.mRectTransformView.rect.size * 0.5f; 
		mImageView.SetImageScale(value);
		mImageView.SetImagePosition(center - (center - imagePosition) * scaleRatio);
		mImageView.UpateAdjust();
	}

	private void OnImageViewScaleChanged(float scale)
	{
		Vector3 handleSize = new Vector3(40, 40);
		// Dividing by the image scale keeps the handles about 40 units on screen at any zoom; at
		// scale 2 each handle is 20 image units.
		handleSize = handleSize / scale;
		mRectTransformHandleScale.sizeDelta = handleSize;
		mRectTransformHandleScaleAll.sizeDelta = handleSize;
		mRectTransformHandleRotate.sizeDelta = handleSize;      
		mRectTransformHandleFlip.sizeDelta = handleSize;

	}

	private void OnPointerDown(PointerEventData eventData)
	{
		if (mMode == Mode.Clone)
		{
			if (RectTransformUtility.RectangleContainsScreenPoint(mRectTransformHandleFlip, Input.mousePosition, mImageView.mCanvas.worldCamera))
			{
				mTransformMode = TransformMode.Flip;
				// A 180-degree turn about x negates y around the clone's center, which mirrors the
				// clone top to bottom; it happens on pointer down, with no drag needed.
				mTransformRotate.x += 180.0f;
				UpdateCloneTextureDisplay();
				UpdateHandles();
			}
		}
		if (mMode == Mode.RegionSelect)
		{
			Vector3 imagePosition = mImageView.ScreenPositionToImagePosition(Input.mousePosition);
			// A pointer press picks the curve under the point, highlights it, and marks the
			// extraction stale.
			mCurve = SceneCurveEdit.CheakSelectCurve(imagePosition);
			SceneCurveEdit.SelectCurve(mImageView, mCurve, false);
			mIsNeedRecalculateData = true;
			UpdateButtonStates();
		}
	}

	private void OnBeginDrag(PointerEventData eventData)
	{
		if (mMode == Mode.Clone)
		{
			Vector3 imagePosition = mImageView.ScreenPositionToImagePosition(Input.mousePosition);
			mPositionBegin = imagePosition;
			// The Flip and ScaleAll handles sit on opposite corners, so their midpoint is the
			// current center of the transformed clone.
			mTransformCenterOld = (mRectTransformHandleFlip.anchoredPosition + mRectTransformHandleScaleAll.anchoredPosition) * 0.5f;

			// The handles are tested in a fixed order and the first hit wins; a press on Flip
			// leaves the mode unchanged, and a press anywhere else starts a move.
			if (RectTransformUtility.RectangleContainsScreenPoint(mRectTransformHandleScale, Input.mousePosition, mImageView.mCanvas.worldCamera))
			{
				mTransformMode = TransformMode.Scale;
				mTransformScaleOld = mTransformScale;
			}
			else if (RectTransformUtility.RectangleContainsScreenPoint(mRectTransformHandleScaleAll, Input.mousePosition, mImageView.mCanvas.worldCamera))
			{
				mTransformMode = TransformMode.ScaleAll;
				mTransformScaleOld = mTransformScale;
			}
			else if (RectTransformUtility.RectangleContainsScreenPoint(mRectTransformHandleRotate, Input.mousePosition, mImageView.mCanvas.worldCamera))
			{
				mTransformMode = TransformMode.Rotate;
				mTransformRotateOld = mTransformRotate;
			}
			else if (RectTransformUtility.RectangleContainsScreenPoint(mRectTransformHandleFlip, Input.mousePosition, mImageView.mCanvas.worldCamera))
			{

			}
			else
			{
				mTransformMode = TransformMode.Move;
				mTransformMoveOld = mTransformMove;
			}
		}
	}


	private void OnDrag(PointerEventData eventData)
	{
		if (mMode == Mode.Clone)
		{

			Vector3 imagePosition = mImageView.ScreenPositionToImagePosition(Input.mousePosition);

			if (mTransformMode == TransformMode.Move)
			{
				// The final move is mTransformMoveOld plus the image-space offset from the drag
				// start.
				Vector3 delta = imagePosition - mPositionBegin;
				mTransformMove.x += eventData.delta.x;
				mTransformMove.y += eventData.delta.y;
				mTransformMove = mTransformMoveOld + delta;
			}

			if (mTransformMode == TransformMode.Scale)
			{
				// Maps the start point, the current point and the center back through the inverse
				// transform, so each axis ratio is measured in the clone's own unrotated axes; a
				// start 50 px right of center dragged to 75 px gives ratiox 1.5.
				Matrix4x4 m = Matrix4x4.TRS(mTransformMove, Quaternion.Euler(mTransformRotate), mTransformScale);
				m = m.inverse;
				Vector3 p0 = m.MultiplyPoint(mPositionBegin - mPositionOriginalCenter) + mPositionOriginalCenter;
				Vector3 p1 = m.MultiplyPoint(imagePosition - mPositionOriginalCenter) + mPositionOriginalCenter;
				Vector3 p2 = m.MultiplyPoint(mTransformCenterOld - mPositionOriginalCenter) + mPositionOriginalCenter;
				float ratiox = (p1 - p2).x / (p0 - p2).x;
				float ratioy = (p1 - p2).y / (p0 - p2).y;
				mTransformScale.x = mTransformScaleOld.x * ratiox;
				mTransformScale.y = mTransformScaleOld.y * ratioy;
			}

			if (mTransformMode == TransformMode.ScaleAll)
			{
				// Uniform scale by the ratio of distances from the center: a drag that starts 100
				// px out and reaches 150 px scales the starting scale by 1.5.
				float length0 = Vector3.Distance(imagePosition, mTransformCenterOld);
				float length1 = (Vector3.Distance(mPositionBegin, mTransformCenterOld));
				float ratio = length0 / length1;
				mTransformScale = mTransformScaleOld * ratio;
			}

			if (mTransformMode == TransformMode.Rotate)
			{
				// Vector2.Angle is unsigned, so the direction comes from the negated
				// PNMath.GetSide result, and the angle is added to the z rotation stored at drag
				// start.
				float side = -PNMath.GetSide(mTransformCenterOld, mPositionBegin, imagePosition);
				float angle = side * Vector2.Angle(imagePosition - mTransformCenterOld, mPositionBegin - mTransformCenterOld);
				mTransformRotate.z = mTransformRotateOld.z + angle;
			}

			UpdateCloneTextureDisplay();
			UpdateHandles();
		}
	}

	private void OnEndDrag(PointerEventData eventData)
	{
		if (mMode == Mode.Clone)
		{

		}
	}

	private void OnPointerUp(PointerEventData eventData)
	{
		if (mMode == Mode.Clone)
		{
			mTransformMode = TransformMode.None;
		}
	}

	private void OnToolModeChanged()
	{
		mButtonClone.SetIsSelected(mMode == Mode.Clone);
		mButtonRegionSelect.SetIsSelected(mMode == Mode.RegionSelect);
		mButtonView.SetIsSelected(mMode == Mode.View);
		mImageView.mIsEnabledFreeView = (mMode == Mode.View);
		bool isView = mMode == Mode.View;
		bool isClone = mMode == Mode.Clone;
		bool isRegionSelect = mMode == Mode.RegionSelect;
		// Only Clone mode shows the transform handles and the feather bar; View shows the zoom bar
		// and enables free panning, and RegionSelect shows the curves.
		bool isEdit = isClone;

		if (mObjectZoomBar.activeSelf != isView)
			mObjectZoomBar.SetActive(isView);
		if (mObjectFeatherBar.activeSelf != isClone)
			mObjectFeatherBar.SetActive(isClone);
		float topBarHeight = 64;
		float bottomBarHeight = 54;
		if (mMode == Mode.RegionSelect)
			bottomBarHeight = 0;
		mImageView.mRectTransformView.offsetMin = new Vector2(0, bottomBarHeight);
		mImageView.mRectTransformView.offsetMax = new Vector2(0, -topBarHeight);
		mRectTransformBottomBar.sizeDelta = new Vector2(mRectTransformBottomBar.sizeDelta.x, bottomBarHeight);
		mRectTransformHandleScale.gameObject.SetActive(isEdit);
		mRectTransformHandleRotate.gameObject.SetActive(isEdit);
		mRectTransformHandleScaleAll.gameObject.SetActive(isEdit);
		mRectTransformHandleFlip.gameObject.SetActive(isEdit);

		SceneCurveEdit.ShowCurves(mImageView, isRegionSelect);
	}


	private void UpdateButtonStates()
	{
		// Reset and Ok need a selected curve and a finished extraction; Clone needs only a
		// selected curve.
		bool interactableReset = mCurve != null && mIsNeedRecalculateData == false;
		bool interactableOk = mCurve != null && mIsNeedRecalculateData == false;
		if (interactableReset != mButtonReset.interactable)
			mButtonReset.interactable = interactableReset;
		if (interactableOk != mButtonOk.interactable)
			mButtonOk.interactable = interactableOk;
		bool interactableClone = mCurve != null;
		if (interactableClone != mButtonClone.interactable)
			mButtonClone.interactable = interactableClone;
	}

	private void StartThread()
	{
		mThread = new RegionCloneThread();
		mThread.mCurve = mCurve;

		// The worker gets a pixel snapshot and the image size, since it only reads these arrays
		// and not the texture itself.
		mThread.mColorsSrc = mTextureOriginal.GetPixels();
		mThread.mWidth = mTextureOriginal.width;
		mThread.mHeight = mTextureOriginal.height;
		mThread.mFeather = (int)mSliderFeather.value;
		// OnThreadComplete is passed to the progress dialog along with the thread.
		mDialogProgress.StartThread(mThread, "SceneRegionCloneS9", DialogProgress.UIType.ProgressBar, OnThreadComplete);
	}

	private void OnThreadComplete()
	{
		mIsNeedRecalculateData = false;
		// Runs after the worker finishes, so its bounding box and feathered pixels are complete
		// and the transform restarts from identity.
		// The clone of an earlier extraction is let go before the new one is made.
		if (mTextureClone != null)
			Destroy(mTextureClone);
		// Sized to the worker's bounding box, so clone pixel (x, y) matches image pixel (mX + x,
		// mY + y).
		mTextureClone = new Texture2D(mThread.mW, mThread.mH, TextureFormat.ARGB32, false);

		// The handles start on the four box corners in image pixels: Flip bottom-left, Scale
		// bottom-right, ScaleAll top-right, Rotate top-left, with y increasing upward.
		mPositionOriginalHandleFlip = new Vector3(mThread.mX, mThread.mY);
		mPositionOriginalHandleScale = new Vector3(mThread.mX + mThread.mW, mThread.mY);
		mPositionOriginalHandleScaleAll = new Vector3(mThread.mX + mThread.mW, mThread.mY + mThread.mH);
		mPositionOriginalHandleRotate = new Vector3(mThread.mX, mThread.mY + mThread.mH);
		mPositionOriginalCenter = new Vector3(mThread.mX + mThread.mW * 0.5f, mThread.mY + mThread.mH * 0.5f);

		mTransformMove = new Vector3(0.0f, 0.0f, 0.0f);
		mTransformScale = new Vector3(1.0f, 1.0f, 1.0f);
		mTransformRotate = new Vector3(0.0f, 0.0f, 0.0f);

		mRectTransformHandleFlip.anchoredPosition = mPositionOriginalHandleFlip;
		mRectTransformHandleRotate.anchoredPosition = mPositionOriginalHandleRotate;
		mRectTransformHandleScale.anchoredPosition = mPositionOriginalHandleScale;
		mRectTransformHandleScaleAll.anchoredPosition = mPositionOriginalHandleScaleAll;

		mTextureClone.SetPixels(mThread.mColorsCloneFeather);
		mTextureClone.Apply();
		UpdateCloneTextureDisplay();
		UpdateHandles();
		UpdateButtonStates();
		mSliderFeather.minValue = 0.0f;
		// The feather limit is half the longer side; a 200 by 120 box allows up to 100. Setting
		// the value to 10 fires OnSliderFeatherValueChanged whenever the value changes, which
		// re-feathers the clone.
		mSliderFeather.maxValue = Mathf.Max(mThread.mW, mThread.mH) * 0.5f;
		mSliderFeather.value = 10.0f;

	}

	private void UpdateFeatherTextureClone()
	{
		float progress = 0.0f;
		// Uses a local progress counter with a total of 1, since no progress dialog is shown for
		// this call.
		mThread.FeatherTexture(mSliderFeather.value, 1f, ref progress);
		mTextureClone.SetPixels(mThread.mColorsCloneFeather);
		mTextureClone.Apply();
		UpdateCloneTextureDisplay();
	}

	private void UpdateCloneTextureDisplay()
	{
		// This is the same TRS matrix that UpdateHandles applies forward, and the material
		// receives its inverse along with the clone rectangle in image pixels.
		Matrix4x4 m = Matrix4x4.TRS(mTransformMove, Quaternion.Euler(mTransformRotate), mTransformScale);
		m = m.inverse;

		mMaterialCombineImage.SetTexture("uTextureMain", mHistoryList.Current());
		mMaterialCombineImage.SetTexture("uTextureClone", mTextureClone);
		mMaterialCombineImage.SetVector("uRectClone", new Vector4(mThread.mX, mThread.mY, mThread.mX + mThread.mW, mThread.mY + mThread.mH));
		mMaterialCombineImage.SetMatrix("uMatrix", m);

		mRenderTextureDisplay.DiscardContents();
		// The blit has no source texture, so the output comes wholly from the material's inputs,
		// composed over the local history's current image.
		Graphics.Blit(null, mRenderTextureDisplay, mMaterialCombineImage);
	}

	private void UpdateHandles()
	{
		// Each handle is placed at center + M * (corner - center); with identity it stays on its
		// corner, and a 90-degree z rotation turns a corner offset of (50, 0) into (0, 50).
		Matrix4x4 m = Matrix4x4.TRS(mTransformMove, Quaternion.Euler(mTransformRotate), mTransformScale);
		mRectTransformHandleFlip.anchoredPosition = m.MultiplyPoint(mPositionOriginalHandleFlip - mPositionOriginalCenter) + mPositionOriginalCenter;
		mRectTransformHandleRotate.anchoredPosition = m.MultiplyPoint(mPositionOriginalHandleRotate - mPositionOriginalCenter) + mPositionOriginalCenter;
		mRectTransformHandleScale.anchoredPosition = m.MultiplyPoint(mPositionOriginalHandleScale - mPositionOriginalCenter) + mPositionOriginalCenter;
		mRectTransformHandleScaleAll.anchoredPosition = m.MultiplyPoint(mPositionOriginalHandleScaleAll - mPositionOriginalCenter) + mPositionOriginalCenter;
	}
}
