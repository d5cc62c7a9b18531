/*
 * Runs an interactive region-warp screen: the user picks an outer and an inner curve on the image,
 * then drags to move, scale or rotate the area they enclose. Start finds the UI under a fixed
 * object hierarchy, wires the button and drag callbacks, and loads the app's current image through
 * SetTexture. Each drag step passes pointer positions to a RegionWarpThread, which rewrites the
 * mesh vertices. The mesh then redraws the original texture into a display render texture. A local
 * history of vertex arrays backs undo, redo and reset, and OK reads the render texture back into a
 * new texture for the app history.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SceneRegionWarp : MonoBehaviour
{
	/// <summary>
	/// Active tool: View enables free pan and zoom, the two region-select modes pick curves on
	/// pointer down, and Move, Rotate and Scale warp on drag.
	/// </summary>
	private enum Mode
	{
		Move,
		Rotate,
		Scale,
		View,
		RegionSelectInner,
		RegionSelectOuter,
		None
	}

	private FreeImageView mImageView;

	private GameObject mObjectZoomBar;

	private RectTransform mRectTransformBottomBar;

	private Button mButtonClose;

	private CustomButton mButtonUndo;

	private CustomButton mButtonRedo;

	private CustomButton mButtonReset;

	private CustomButton mButtonOk;

	private CustomButton mButtonWarpMove;

	private CustomButton mButtonWarpScale;

	private CustomButton mButtonWarpRotate;

	private CustomButton mButtonView;

	private CustomButton mButtonRegionSelectInner;

	private CustomButton mButtonRegionSelectOuter;

	private CustomButton mButtonRegionEdit;

	private Slider mSliderZoom;

	private LanguageClient mTextZoom;

	private Mode mMode;

	/// <summary>
	/// Vertex-array snapshots, one added per finished drag; undo, redo and reset replace
	/// mVerticesCurrent with one of them.
	/// </summary>
	private OperationHistory<Vector3[]> mHistoryList;

	private CatmullRomSpline mCurveOuter;

	private CatmullRomSpline mCurveInner;

	private RegionWarpThread mThread;

	private RenderTexture mRenderTextureDisplay;

	private Grid2D mGrid;

	private Mesh mMesh;

	private Material mMaterialGrid2D;

	/// <summary>
	/// Unwarped source image; every redraw renders it through the current mesh, so successive drags
	/// never resample already warped pixels.
	/// </summary>
	private Texture2D mTextureOriginal;

	/// <summary>
	/// Positions at drag start; each drag step is computed from these rather than accumulated onto
	/// the previous step.
	/// </summary>
	private Vector3[] mVerticesBefore;

	/// <summary>
	/// Positions currently shown by the mesh; a new clone is made at each drag start so the
	/// snapshot stored in history is not altered.
	/// </summary>
	private Vector3[] mVerticesCurrent;

	/// <summary>
	/// Set when a curve selection changes; the warp-tool buttons call Prepare while it is set.
	/// </summary>
	private bool mIsNeedRecalculateData;

	/// <summary>
	/// Wires the UI and creates the thread and history before SetTexture runs, because SetTexture
	/// uses the image view, slider, thread and history.
	/// </summary>
	private void Start()
	{
		Transform transformWindow = transform.Find("Window");
		Transform transformTitleBar = transformWindow.Find("TitleBar");
		Transform transformContent = transformWindow.Find("Content");
		Transform transformTopBar = transformContent.Find("TopBar");
		Transform transformBottomBar = transformContent.Find("BottomBar");
		Transform transformView = transformContent.Find("View");
		mObjectZoomBar = transformBottomBar.Find("ZoomBar").gameObject;
		mRectTransformBottomBar = transformBottomBar.GetComponent<RectTransform>();
		mImageView = transformView.GetComponent<FreeImageView>();
		mImageView.mOnBeginDrag = OnBeginDrag;
		mImageView.mOnDrag = OnDrag;
		mImageView.mOnEndDrag = OnEndDrag;
		mImageView.mOnPointerDown = OnPointerDown;
		mSliderZoom = mObjectZoomBar.transform.Find("Slider").GetComponent<Slider>();
		mTextZoom = mObjectZoomBar.transform.Find("Text").GetComponent<LanguageClient>();
		mButtonClose = transformTitleBar.Find("ButtonClose").GetComponent<Button>();
		mButtonReset = transformTopBar.Find("ButtonReset").GetComponent<CustomButton>();
		mButtonUndo = transformTopBar.Find("ButtonUndo").GetComponent<CustomButton>();
		mButtonRedo = transformTopBar.Find("ButtonRedo").GetComponent<CustomButton>();
		mButtonOk = transformTopBar.Find("ButtonOk").GetComponent<CustomButton>();
		mButtonWarpMove = transformTopBar.Find("ButtonWarpMove").GetComponent<CustomButton>();
		mButtonWarpRotate = transformTopBar.Find("ButtonWarpRotate").GetComponent<CustomButton>();
		mButtonWarpScale = transformTopBar.Find("ButtonWarpScale").GetComponent<CustomButton>();
		mButtonRegionSelectInner = transformTopBar.Find("ButtonRegionInnerSelect").GetComponent<CustomButton>();
		mButtonRegionSelectOuter = transformTopBar.Find("ButtonRegionOuterSelect").GetComponent<CustomButton>();
		mButtonView = transformTopBar.Find("ButtonView").GetComponent<CustomButton>();
		mButtonRegionEdit = transformTopBar.Find("ButtonRegionEdit").GetComponent<CustomButton>();
		mButtonClose.onClick.AddListener(OnButtonCancelPressed);
		mButtonReset.onClick.AddListener(OnButtonResetPressed);
		mButtonUndo.onClick.AddListener(OnButtonUndoPressed);
		mButtonRedo.onClick.AddListener(OnButtonRedoPressed);
		mButtonOk.onClick.AddListener(OnButtonOkPressed);
		mButtonWarpMove.onClick.AddListener(OnButtonWarpMovePressed);
		mButtonWarpScale.onClick.AddListener(OnButtonWarpScalePressed);
		mButtonWarpRotate.onClick.AddListener(OnButtonWarpRotatePressed);
		mButtonView.onClick.AddListener(OnButtonViewPressed);
		mButtonView.onClick.AddListener(OnButtonViewPressed);
		mButtonRegionSelectInner.onClick.AddListener(OnButtonRegionSelectInnerPressed);
		mButtonRegionSelectOuter.onClick.AddListener(OnButtonRegionSelectOuterPressed);
		mButtonRegionEdit.onClick.AddListener(OnButtonRegionEditPressed);
		mThread = new RegionWarpThread();
		mMaterialGrid2D = Resources.Load<Material>("SceneRegionWarp/SceneRegionWarp_Grid2D");
		mHistoryList = new OperationHistory<Vector3[]>(5);
		SetTexture(App.Instance().mHistoryList.Current());
	}

	/// <summary>
	/// In View mode keeps the zoom slider in step with zoom changes made directly on the image
	/// view, comparing at whole-percent precision; setting the value also fires
	/// OnSliderZoomValueChanged.
	/// </summary>
	private void Update()
	{
		if (mMode == Mode.View && Mathf.RoundToInt(mSliderZoom.value * 100f) != Mathf.RoundToInt(mImageView.GetImageScale() * 100f))
		{
			mSliderZoom.value = mImageView.GetImageScale();
		}
	}

	/// <summary>
	/// Builds a Grid2D mesh sized to the texture, copies the texture into the display render
	/// texture and seeds the history with the unwarped vertices.
	/// </summary>
	public void SetTexture(Texture2D texture)
	{
		mGrid = new Grid2D(100, 100, texture.width, texture.height);
		mMesh = new Mesh();
		mMesh.vertices = mGrid.mVertices;
		mMesh.uv = mGrid.mUvs;
		mMesh.triangles = mGrid.mTriangles;
		mMesh.MarkDynamic();
		// Cloning keeps later edits from touching the grid's own vertex array, which Prepare
		// samples as the unwarped positions.
		mVerticesCurrent = mGrid.mVertices.Clone() as Vector3[];
		mTextureOriginal = texture;
		mRenderTextureDisplay = new RenderTexture(texture.width, texture.height, 0, RenderTextureFormat.ARGB32);
		mRenderTextureDisplay.DiscardContents();
		Graphics.Blit(texture, mRenderTextureDisplay);
		mImageView.SetImageTexture(mRenderTextureDisplay, 10f);
		mHistoryList.Clear();
		mHistoryList.Add(mVerticesCurrent);
		mSliderZoom.minValue = mImageView.GetImageMinScale();
		mSliderZoom.maxValue = 10f;
		mSliderZoom.onValueChanged.AddListener(OnSliderZoomValueChanged);
		// New grid means the thread's vertex maps must be rebuilt before the next warp.
		mIsNeedRecalculateData = true;
		mThread.mGrid = mGrid;
		// Starts in outer-curve selection with both curves cleared, which leaves the warp buttons
		// disabled until two curves are picked.
		OnButtonRegionSelectOuterPressed();
		OnButtonRegionRefreshPressed();
		UpdateButtonStates();
	}

	public void OnButtonCancelPressed()
	{
		SceneManager.LoadScene("SceneMain");
	}

	/// <summary>
	/// Reads the display render texture back to the CPU by making it the active target, copying its
	/// pixels and then restoring the active target before passing the result to the app history.
	/// </summary>
	public void OnButtonOkPressed()
	{
		RenderTexture.active = mRenderTextureDisplay;
		Texture2D texture = new Texture2D(mRenderTextureDisplay.width, mRenderTextureDisplay.height, TextureFormat.RGBA32, false);
		texture.wrapMode = TextureWrapMode.Clamp;
		texture.ReadPixels(new Rect(0f, 0f, mRenderTextureDisplay.width, mRenderTextureDisplay.height), 0, 0);
		texture.Apply();
		RenderTexture.active = null;
		App.Instance().AddHistory(texture);
		SceneManager.LoadScene("SceneMain");
	}

	/// <summary>
	/// Swaps in the history's chosen vertex array and redraws the original through the mesh; undo
	/// and redo follow the same three steps.
	/// </summary>
	public void OnButtonResetPressed()
	{
		mVerticesCurrent = mHistoryList.Reset();
		mMesh.vertices = mVerticesCurrent;
		PNImageEffect.Blit(mTextureOriginal, mRenderTextureDisplay, mMesh, mMaterialGrid2D);
		UpdateButtonStates();
	}

	public void OnButtonUndoPressed()
	{
		mVerticesCurrent = mHistoryList.Undo();
		mMesh.vertices = mVerticesCurrent;
		PNImageEffect.Blit(mTextureOriginal, mRenderTextureDisplay, mMesh, mMaterialGrid2D);
		UpdateButtonStates();
	}

	public void OnButtonRedoPressed()
	{
		mVerticesCurrent = mHistoryList.Redo();
		mMesh.vertices = mVerticesCurrent;
		PNImageEffect.Blit(mTextureOriginal, mRenderTextureDisplay, mMesh, mMaterialGrid2D);
		UpdateButtonStates();
	}

	/// <summary>
	/// Switching into a warp mode rebuilds the thread's maps only when the flag is set; reselecting
	/// the same mode does nothing.
	/// </summary>
	public void OnButtonWarpMovePressed()
	{
		if (mMode != Mode.Move)
		{
			mMode = Mode.Move;
			OnToolModeChanged();
			if (mIsNeedRecalculateData)
			{
				mThread.Prepare();
			}
		}
	}

	public void OnButtonWarpRotatePressed()
	{
		if (mMode != Mode.Rotate)
		{
			mMode = Mode.Rotate;
			OnToolModeChanged();
			if (mIsNeedRecalculateData)
			{
				mThread.Prepare();
			}
		}
	}

	public void OnButtonWarpScalePressed()
	{
		if (mMode != Mode.Scale)
		{
			mMode = Mode.Scale;
			OnToolModeChanged();
			if (mIsNeedRecalculateData)
			{
				mThread.Prepare();
			}
		}
	}

	public void OnButtonViewPressed()
	{
		if (mMode != Mode.View)
		{
			mMode = Mode.View;
			OnToolModeChanged();
		}
	}

	public void OnButtonRegionSelectInnerPressed()
	{
		if (mMode != Mode.RegionSelectInner)
		{
			mMode = Mode.RegionSelectInner;
			OnToolModeChanged();
		}
	}

	public void OnButtonRegionSelectOuterPressed()
	{
		if (mMode != Mode.RegionSelectOuter)
		{
			mMode = Mode.RegionSelectOuter;
			OnToolModeChanged();
		}
	}

	/// <summary>
	/// Opens the curve editor on top of this scene and registers a refresh to run when it unloads.
	/// </summary>
	public void OnButtonRegionEditPressed()
	{
		SceneManager.LoadScene("SceneCurveEdit", LoadSceneMode.Additive);
		SceneCurveEdit.mOnSceneUnload = OnButtonRegionRefreshPressed;
	}

	public void OnButtonRegionRefreshPressed()
	{
		// Clears the unload callback so the refresh runs once per editor session.
		SceneCurveEdit.mOnSceneUnload = null;
		SceneCurveEdit.RecreateCurves(mImageView);
		// Clears both selections because recreated curves are new objects, and goes back to
		// picking the outer curve.
		mCurveOuter = null;
		mCurveInner = null;
		SceneCurveEdit.SelectCurve(mImageView, mCurveOuter, false);
		OnButtonRegionSelectOuterPressed();
		UpdateButtonStates();
	}

	/// <summary>
	/// Zooms about the view centre c: a position p becomes c - (c - p) * ratio, so ratio 2 with c =
	/// (100,100) and p = (60,80) gives (20,60).
	/// </summary>
	public void OnSliderZoomValueChanged(float value)
	{
		mTextZoom.SetStringFormatArgs((int)(value * 100f));
		Vector2 imagePosition = mImageView.GetImagePosition();
		float imageScale = mImageView.GetImageScale();
		float fChangeRate = value / imageScale;
		Vector2 nCenter = mImageView.mRectTransformView.rect.size * 0.5f;
		mImageView.SetImageScale(value);
		mImageView.SetImagePosition(nCenter - (nCenter - imagePosition) * fChangeRate);
		mImageView.UpateAdjust();
	}

	/// <summary>
	/// In a selection mode, picks the curve under the pointer, highlights it, marks the maps stale
	/// and passes both current curves to the thread.
	/// </summary>
	public void OnPointerDown(PointerEventData eventData)
	{
		if (mMode == Mode.RegionSelectOuter)
		{
			Vector2 nMousePosition = mImageView.ScreenPositionToImagePosition(Input.mousePosition);
			mIsNeedRecalculateData = true;
			mCurveOuter = SceneCurveEdit.CheakSelectCurve(nMousePosition);
			SceneCurveEdit.SelectCurve(mImageView, mCurveOuter, false);
			mThread.mCurveOuter = mCurveOuter;
			mThread.mCurveInner = mCurveInner;
			UpdateButtonStates();
		}
		if (mMode == Mode.RegionSelectInner)
		{
			Vector2 nMousePosition = mImageView.ScreenPositionToImagePosition(Input.mousePosition);
			mIsNeedRecalculateData = true;
			mCurveInner = SceneCurveEdit.CheakSelectCurve(nMousePosition);
			SceneCurveEdit.SelectCurve(mImageView, mCurveInner, false);
			mThread.mCurveOuter = mCurveOuter;
			mThread.mCurveInner = mCurveInner;
			UpdateButtonStates();
		}
	}

	/// <summary>
	/// Freezes the current vertices as this drag's source and works on a clone, so Process writes
	/// into a fresh array.
	/// </summary>
	public void OnBeginDrag(PointerEventData eventData)
	{
		if (mMode == Mode.Move || mMode == Mode.Scale || mMode == Mode.Rotate)
		{
			Vector2 nMousePosition = mImageView.ScreenPositionToImagePosition(Input.mousePosition);
			mThread.mMouseBegin = nMousePosition;
			mVerticesBefore = mVerticesCurrent;
			mVerticesCurrent = mVerticesBefore.Clone() as Vector3[];
		}
	}

	/// <summary>
	/// Each event recomputes the whole warp from the drag-start vertices and redraws; the three
	/// branches differ only in the warp type they set.
	/// </summary>
	public void OnDrag(PointerEventData eventData)
	{
		if (mMode == Mode.Move)
		{
			Vector2 nMousePosition = mImageView.ScreenPositionToImagePosition(Input.mousePosition);
			mThread.mWarpType = 0;
			mThread.mMouseNow = nMousePosition;
			mThread.Process(mVerticesBefore, mVerticesCurrent);
			mMesh.vertices = mVerticesCurrent;
			PNImageEffect.Blit(mTextureOriginal, mRenderTextureDisplay, mMesh, mMaterialGrid2D);
		}
		if (mMode == Mode.Scale)
		{
			Vector2 nMousePosition = mImageView.ScreenPositionToImagePosition(Input.mousePosition);
			mThread.mWarpType = 1;
			mThread.mMouseNow = nMousePosition;
			mThread.Process(mVerticesBefore, mVerticesCurrent);
			mMesh.vertices = mVerticesCurrent;
			PNImageEffect.Blit(mTextureOriginal, mRenderTextureDisplay, mMesh, mMaterialGrid2D);
		}
		if (mMode == Mode.Rotate)
		{
			Vector2 nMousePosition = mImageView.ScreenPositionToImagePosition(Input.mousePosition);
			mThread.mWarpType = 2;
			mThread.mMouseNow = nMousePosition;
			mThread.Process(mVerticesBefore, mVerticesCurrent);
			mMesh.vertices = mVerticesCurrent;
			PNImageEffect.Blit(mTextureOriginal, mRenderTextureDisplay, mMesh, mMaterialGrid2D);
		}
	}

	/// <summary>
	/// Records the finished drag's vertices as a new history entry and refreshes the undo and redo
	/// buttons.
	/// </summary>
	public void OnEndDrag(PointerEventData eventData)
	{
		if (mMode == Mode.Move || mMode == Mode.Scale || mMode == Mode.Rotate)
		{
			mHistoryList.Add(mVerticesCurrent);
			UpdateButtonStates();
		}
	}

	/// <summary>
	/// Syncs button highlights, free view, zoom bar visibility and the view's margins with mMode.
	/// </summary>
	private void OnToolModeChanged()
	{
		mButtonRegionSelectInner.SetIsSelected(mMode == Mode.RegionSelectInner);
		mButtonRegionSelectOuter.SetIsSelected(mMode == Mode.RegionSelectOuter);
		mButtonWarpMove.SetIsSelected(mMode == Mode.Move);
		mButtonWarpRotate.SetIsSelected(mMode == Mode.Rotate);
		mButtonWarpScale.SetIsSelected(mMode == Mode.Scale);
		mButtonView.SetIsSelected(mMode == Mode.View);
		mImageView.mIsEnabledFreeView = (mMode == Mode.View);
		bool enableZoomView = mMode == Mode.View;
		if (mObjectZoomBar.activeSelf != enableZoomView)
		{
			mObjectZoomBar.SetActive(enableZoomView);
		}
		float fTopMargin = 141f;
		float fBottomMargin = 54f;
		if (mMode == Mode.RegionSelectInner || mMode == Mode.RegionSelectOuter)
		{
			// Selection modes use no bottom margin, which also collapses the bottom bar to zero
			// height.
			fBottomMargin = 0f;
		}
		mImageView.mRectTransformView.offsetMin = new Vector2(0f, fBottomMargin);
		mImageView.mRectTransformView.offsetMax = new Vector2(0f, -fTopMargin);
		mRectTransformBottomBar.sizeDelta = new Vector2(mRectTransformBottomBar.sizeDelta.x, fBottomMargin);
	}

	/// <summary>
	/// Assigns interactable only when it differs; reset and OK stay enabled.
	/// </summary>
	private void UpdateButtonStates()
	{
		bool nCanRedo = mHistoryList.CanRedo();
		bool nCanUndo = mHistoryList.CanUndo();
		bool nCanReset = true;
		bool nCanOk = true;
		if (mButtonUndo.interactable != nCanUndo)
		{
			mButtonUndo.interactable = nCanUndo;
		}
		if (mButtonRedo.interactable != nCanRedo)
		{
			mButtonRedo.interactable = nCanRedo;
		}
		if (mButtonReset.interactable != nCanReset)
		{
			mButtonReset.interactable = nCanReset;
		}
		if (mButtonOk.interactable != nCanOk)
		{
			mButtonOk.interactable = nCanOk;
		}
		// Warp tools need both curves selected, since Prepare classifies vertices against both.
		bool nEnableMenuButton = mCurveOuter != null && mCurveInner != null;
		if (mButtonWarpMove.interactable != nEnableMenuButton)
		{
			mButtonWarpMove.interactable = nEnableMenuButton;
		}
		if (mButtonWarpScale.interactable != nEnableMenuButton)
		{
			mButtonWarpScale.interactable = nEnableMenuButton;
		}
		if (mButtonWarpRotate.interactable != nEnableMenuButton)
		{
			mButtonWarpRotate.interactable = nEnableMenuButton;
		}
	}
}
