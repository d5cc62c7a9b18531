/*
 * Runs the spot-removal screen: in remove mode a click inpaints a disc of the slider's radius, and
 * in view mode the image can be panned and zoomed. A click builds a mask over a padded block
 * around the point and hands the block to RemoveAcneThread through the progress dialog.
 * OnThreadComplete then pastes the result into a new texture that becomes the newest entry of
 * mHistoryList. Undo, redo and reset move through that history, each followed by
 * UpdateButtonStates. Start wires the UI and must run before SetTexture, which it calls with the
 * app's current image.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class SceneRemoveAcne : MonoBehaviour
{
	private enum Mode
	{
		RemoveAcne,
		View,
		None,
	}
	
	private FreeImageView mImageView;
	private UICircle mUICircle;
	private Vector2 mCircleCenter;
	private GameObject mObjectZoomBar;
	private GameObject mObjectRadiusBar;
	private RectTransform mRectTransformBottomBar;
	
	//Control
	private Slider mSliderRadius;
	private Slider mSliderZoom;
	private LanguageClient mTextRadius;
	private LanguageClient mTextZoom;
	
	private Button mButtonClose;
	private CustomButton mButtonUndo;
	private CustomButton mButtonRedo;
	private CustomButton mButtonReset;
	private CustomButton mButtonOk;
	
	private CustomButton mButtonRemoveAcne;
	private CustomButton mButtonView;
	
	private Mode mMode;
	private OperationHistory<Texture2D> mHistoryList;
	private RemoveAcneThread mThread;
	private DialogProgress mDialogProgress;
	
	private void Start()
	{

		Transform tfWindow = transform.Find("Window");
		Transform tfTitleBar = tfWindow.Find("TitleBar");
		Transform tfContent = tfWindow.Find("Content");
		Transform tfTopBar = tfContent.Find("TopBar");
		Transform tfBottomBar = tfContent.Find("BottomBar");
		Transform tfView = tfContent.Find("View");
		Transform tfDialogProgress = tfWindow.Find("DialogProgress");
		
		mObjectZoomBar = tfBottomBar.Find("ZoomBar").gameObject;
		mObjectRadiusBar = tfBottomBar.Find("RadiusBar").gameObject;
		
		mRectTransformBottomBar = tfBottomBar.GetComponent<RectTransform>();
		mDialogProgress = tfDialogProgress.GetComponent<DialogProgress>();
		mImageView = tfView.GetComponent<FreeImageView>();
		mImageView.mOnPointerDown = this.OnPointerDown;
		mImageView.mOnPointerUp = this.OnPointerUp;
		mImageView.mOnPointerClick = this.OnPointerClick;
		mUICircle = tfView.Find("Circle").GetComponent<UICircle>();
		mSliderRadius = tfBottomBar.Find("RadiusBar").Find("Slider").GetComponent<Slider>();
		mSliderZoom = tfBottomBar.Find("ZoomBar").Find("Slider").GetComponent<Slider>();
		mTextRadius = tfBottomBar.Find("RadiusBar").Find("Text").GetComponent<LanguageClient>();
		mTextZoom = tfBottomBar.Find("ZoomBar").Find("Text").GetComponent<LanguageClient>();
		mButtonClose = tfTitleBar.Find("ButtonClose").GetComponent<Button>();
		
		mButtonReset = tfTopBar.Find("ButtonReset").GetComponent<CustomButton>();
		mButtonUndo = tfTopBar.Find("ButtonUndo").GetComponent<CustomButton>();
		mButtonRedo = tfTopBar.Find("ButtonRedo").GetComponent<CustomButton>();
		mButtonOk = tfTopBar.Find("ButtonOk").GetComponent<CustomButton>();
		mButtonRemoveAcne = tfTopBar.Find("ButtonRemoveAcne").GetComponent<CustomButton>();
		mButtonView = tfTopBar.Find("ButtonView").GetComponent<CustomButton>();
		
		mButtonClose.onClick.AddListener(OnButtonCancelPressed);
		mButtonReset.onClick.AddListener(OnButtonResetPressed);
		mButtonUndo.onClick.AddListener(OnButtonUndoPressed);
		mButtonRedo.onClick.AddListener(OnButtonRedoPressed);
		mButtonOk.onClick.AddListener(OnButtonOkPressed);
		mButtonRemoveAcne.onClick.AddListener(OnButtonRemoveAcnePressed);
		mButtonView.onClick.AddListener(OnButtonViewPressed);
		
		// None differs from both tool modes, so the OnButtonRemoveAcnePressed call at the end of
		// SetTexture passes its guard and lays out the bars.
		mMode = Mode.None;
		
		mHistoryList = new OperationHistory<Texture2D>(5);
		SetTexture(App.Instance().mHistoryList.Current());
	}
	
	private void Update()
	{
		//拖拽调整zoom的时候同步一下slider
		if(mMode == Mode.View)
		{
			// Comparing at whole percent limits slider writes: slider 1.004 against scale 1.006
			// rounds to 100 and 101, so one write happens. That write fires
			// OnSliderZoomValueChanged with the current scale, so its ratio is 1 and the position
			// stays.
			int oldValue = Mathf.RoundToInt(mSliderZoom.value * 100);
			int newValue = Mathf.RoundToInt(mImageView.GetImageScale() * 100);
			if(oldValue != newValue)
			{
				mSliderZoom.value = mImageView.GetImageScale();
			}
		}
		//同步缩放圈
		mUICircle.mGraphicScale = mImageView.GetImageScale();
	}
	
	//设置图像文件
	public void SetTexture(Texture2D texture)
	{

		//ImageView
		mImageView.SetImageTexture(texture, 10f);
		mHistoryList.Add(texture);
		
		// The listener is added before the value is set, so setting 20 fires it and initialises
		// the radius text and circle. The maximum is 30% of the longer side, e.g. 300 for a 1000 ×
		// 800 image.
		mSliderRadius.onValueChanged.AddListener(OnSliderRadiusValueChanged);
		mSliderRadius.minValue = 3;
		mSliderRadius.maxValue = Mathf.Max(texture.width, texture.height) * 0.3f;
		mSliderRadius.value = 20;
		mSliderZoom.minValue = mImageView.GetImageMinScale();
		mSliderZoom.maxValue = 10;
		mSliderZoom.onValueChanged.AddListener(OnSliderZoomValueChanged);
		
		OnButtonRemoveAcnePressed();
		UpdateButtonStates();
	}
	
	public void OnButtonCancelPressed()
	{

		SceneManager.LoadScene("SceneMain");
	}
	
	public void OnButtonOkPressed()
	{

		App.Instance().AddHistory(mHistoryList.Current());
		SceneManager.LoadScene("SceneMain");
	}
	
	public void OnButtonResetPressed()
	{

		mHistoryList.Reset();
		mImageView.mImage.texture = mHistoryList.Current();
		UpdateButtonStates();
	}
	
	public void OnButtonUndoPressed()
	{

		mHistoryList.Undo();
		mImageView.mImage.texture = mHistoryList.Current();
		UpdateButtonStates();
	}
	
	public void OnButtonRedoPressed()
	{

		mHistoryList.Redo();
		mImageView.mImage.texture = mHistoryList.Current();
		UpdateButtonStates();
	}
	
	public void OnButtonRemoveAcnePressed()
	{

		if(mMode == Mode.RemoveAcne)
		{
			return;
		}
		mMode = Mode.RemoveAcne;
		OnToolModeChanged();
	}
	
	public void OnButtonViewPressed()
	{

		if(mMode == Mode.View)
		{
			return;
		}
		mMode = Mode.View;
		OnToolModeChanged();
	}
	
	public void OnPointerDown(PointerEventData eventData)
	{

		if(mMode == Mode.RemoveAcne)
		{
			// The circle is placed in view coordinates, while a click maps to image pixel
			// coordinates for the edit.
			Vector2 mousePosition = mImageView.ScreenPositionToViewPosition(Input.mousePosition);
			mUICircle.ShowCircle(mousePosition);
		}
	}
	
	public void OnPointerUp(PointerEventData eventData)
	{

		if(mMode == Mode.RemoveAcne)
		{
			mUICircle.HideCircle();
		}
	}
	
	public void OnPointerClick(PointerEventData eventData)
	{

		if(mMode == Mode.RemoveAcne)
		{
			Vector2 mousePosition = mImageView.ScreenPositionToImagePosition(Input.mousePosition);
			RemoveAcne(mousePosition);
		}
	}
	
	public void OnSliderRadiusValueChanged(float value)
	{

		mTextRadius.SetStringFormatArgs((int)value);
		mUICircle.mRadius = value;
		mUICircle.mGraphicScale = mImageView.GetImageScale();
		mUICircle.ShowCircle(mImageView.mRectTransformView.rect.size * 0.5f);
	}

	public void OnSliderZoomValueChanged(float value)
	{
		mTextZoom.SetStringFormatArgs((int)(value * 100));
		
		// Keeps the point at the view's centre fixed while scaling: with centre (400, 300), old
		// position (100, 100) and zoom from 1 to 2, the new position is (400, 300) − (300, 200) ×
		// 2 = (−200, −100).
		Vector2 oldImagePosition = mImageView.GetImagePosition();
		float oldZoom = mImageView.GetImageScale();
		float ratio = value / oldZoom;
		Vector2 center = mImageView.mRectTransformView.rect.size * 0.5f;
		mImageView.SetImageScale(value);
		mImageView.SetImagePosition(center - (center - oldImagePosition) * ratio);
		mImageView.UpateAdjust();
	}
	
	private void OnToolModeChanged()
	{

		mButtonRemoveAcne.SetIsSelected(mMode == Mode.RemoveAcne);
		mButtonView.SetIsSelected(mMode == Mode.View);
		mImageView.mIsEnabledFreeView = mMode == Mode.View;
		
		bool isZoomBarEnabled = mMode == Mode.View;
		bool isRadiusBarEnabled = mMode == Mode.RemoveAcne;
		
		if(mObjectZoomBar.activeSelf != isZoomBarEnabled)
		{
			mObjectZoomBar.SetActive(isZoomBarEnabled);
		}
		if(mObjectRadiusBar.activeSelf != isRadiusBarEnabled)
		{
			mObjectRadiusBar.SetActive(isRadiusBarEnabled);
		}
		
		// Bar heights are the same in both modes; only which bar is shown changes.
		float topHeight = 64;
		float bottomHeight = 54;
		mImageView.mRectTransformView.offsetMin = new Vector2(0, bottomHeight);
		mImageView.mRectTransformView.offsetMax = new Vector2(0, -topHeight);
		mRectTransformBottomBar.sizeDelta = new Vector2(mRectTransformBottomBar.sizeDelta.x, bottomHeight);
		mUICircle.HideCircle();
	}
	
	//更新按钮的状态，比如为最大值，最小值后等等
	private void UpdateButtonStates()
	{

		bool canRedo = mHistoryList.CanRedo();
		bool canUndo = mHistoryList.CanUndo();
		bool canReset = mHistoryList.CanReset();
		bool canOk = mHistoryList.GetCurrentPointer() > 0;
		
		if(mButtonUndo.interactable != canUndo)
		{
			mButtonUndo.interactable = canUndo;
		}
		if(mButtonRedo.interactable != canRedo)
		{
			mButtonRedo.interactable = canRedo;
		}
		if(mButtonReset.interactable != canReset)
		{
			mButtonReset.interactable = canReset;
		}
		if(mButtonOk.interactable != canOk)
		{
			mButtonOk.interactable = canOk;
		}
	}

	void RemoveAcne(Vector2 mouse)
	{
		Texture2D texture = mHistoryList.Current();
		
		// The margin on each side is range plus 2 × extraRange; epsilon is also extraRange, so the
		// filter's outward limit of 2 × epsilon equals this 10-pixel margin.
		int extraRange = 5;	//边界范围
		
		float range = mSliderRadius.value;
		// Example: a click at (50, 50) with radius 20 gives x1 = 20 and x2 = 80, so width 61; a
		// click far outside the texture makes x1 exceed x2, and the check below returns.
		int x1 = (int)Mathf.Max(mouse.x - range - extraRange * 2, 0);
		int x2 = (int)Mathf.Min(mouse.x + range + extraRange * 2, texture.width - 1);
		int y1 = (int)Mathf.Max(mouse.y - range - extraRange * 2, 0);
		int y2 = (int)Mathf.Min(mouse.y + range + extraRange * 2, texture.height - 1);
		int width = x2 - x1 + 1;
		int height = y2 - y1 + 1;
		
		if(width <= 0 || height <= 0)
		{
			return;
		}
		
		//计算掩码
		int[] maskMap = new int[width * height];
		for(int y = 0; y < height; y++)
		{
			for(int x = 0; x < width; x++)
			{
				Vector2 imgPos = new Vector2(x + x1, y + y1);
				float dis = Vector2.Distance(imgPos, mouse);
				// Mask 0 marks pixels to fill: those strictly inside the circle and not on the
				// block's outer edge. Forcing the edge to 1 keeps a ring of known pixels around
				// the hole.
				if(dis >= range || x == 0 || y == 0 || x == width - 1 || y == height - 1)
				{
					maskMap[x + y * width] = 1;
				}
				else
				{
					maskMap[x + y * width] = 0;
				}
			}
		}

		mThread = new RemoveAcneThread();
		// GetPixels returns a copy of the block; the filter repairs that copy in place, and mMinX
		// and mMinY let OnThreadComplete paste it back.
		mThread.mColorsSrc = texture.GetPixels(x1, y1, width, height);
		mThread.mWidth = width;
		mThread.mHeight = height;
		mThread.mMinX = x1;
		mThread.mMinY = y1;
		mThread.mEpsilon = extraRange;
		mThread.mMaskMap = maskMap;
		mDialogProgress.StartThread(mThread, "SceneRemoveAcneS9", DialogProgress.UIType.RoundRotate, OnThreadComplete);
	}
	
	private void OnThreadComplete()
	{

		// A new texture is built from the current one plus the repaired block, so earlier history
		// entries stay unchanged for undo.
		Texture2D texture = mHistoryList.Current();
		Texture2D textureUndo = new Texture2D(texture.width, texture.height);
		textureUndo.SetPixels(texture.GetPixels());
		textureUndo.SetPixels(mThread.mMinX, mThread.mMinY, mThread.mWidth, mThread.mHeight, mThread.mColorsSrc);
		textureUndo.filterMode = FilterMode.Point;
		textureUndo.wrapMode = TextureWrapMode.Clamp;
		textureUndo.Apply();
		
		mImageView.mImage.texture = textureUndo;
		mHistoryList.Add(textureUndo);
		UpdateButtonStates();
	}
	
	//分块
	private class Tile
	{
		
		public int mX;
		public int mY;
		public Texture2D mTexture;
	}
}
