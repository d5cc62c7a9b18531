using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Region-warp editor screen: the user picks an outer and an inner curve, then drags to move, scale
/// or rotate the grid vertices between them, with undo history of vertex arrays.
/// </summary>
public class SceneRegionWarp : MonoBehaviour
{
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

	private OperationHistory<Vector3[]> mHistoryList;

	private CatmullRomSpline mCurveOuter;

	private CatmullRomSpline mCurveInner;

	private RegionWarpThread mThread;

	private RenderTexture mRenderTextureDisplay;

	private Grid2D mGrid;

	private Mesh mMesh;

	private Material mMaterialGrid2D;

	private Texture2D mTextureOriginal;

	private Vector3[] mVerticesBefore;

	private Vector3[] mVerticesCurrent;

	private bool mIsNeedRecalculateData;

	private void Start()
	{
		// Child names are looked up by exact string; renaming any object in the hierarchy makes
		// Find return null and Start throws.
		Transform transform = base.transform.Find("Window");
		Transform transform2 = transform.Find("TitleBar");
		Transform transform3 = transform.Find("Content");
		Transform transform4 = transform3.Find("TopBar");
		Transform transform5 = transform3.Find("BottomBar");
		Transform transform6 = transform3.Find("View");
		mObjectZoomBar = transform5.Find("ZoomBar").gameObject;
		mRectTransformBottomBar = transform5.GetComponent<RectTransform>();
		mImageView = transform6.GetComponent<FreeImageView>();
		// The image view forwards pointer events here; each handler checks mMode itself, so events
		// in other modes are ignored.
		mImageView.mOnBeginDrag = OnBeginDrag;
		mImageView.mOnDrag = OnDrag;
		mImageView.mOnEndDrag = OnEndDrag;
		mImageView.mOnPointerDown = OnPointerDown;
		mSliderZoom = mObjectZoomBar.transform.Find("Slider").GetComponent<Slider>();
		mTextZoom = mObjectZoomBar.transform.Find("Text").GetComponent<LanguageClient>();
		mButtonClose = transform2.Find("ButtonClose").GetComponent<Button>();
		mButtonReset = transform4.Find("ButtonReset").GetComponent<CustomButton>();
		mButtonUndo = transform4.Find("ButtonUndo").GetComponent<CustomButton>();
		mButtonRedo = transform4.Find("ButtonRedo").GetComponent<CustomButton>();
		mButtonOk = transform4.Find("ButtonOk").GetComponent<CustomButton>();
		mButtonWarpMove = transform4.Find("ButtonWarpMove").GetComponent<CustomButton>();
		mButtonWarpRotate = transform4.Find("ButtonWarpRotate").GetComponent<CustomButton>();
		mButtonWarpScale = transform4.Find("ButtonWarpScale").GetComponent<CustomButton>();
		mButtonRegionSelectInner = transform4.Find("ButtonRegionInnerSelect").GetComponent<CustomButton>();
		mButtonRegionSelectOuter = transform4.Find("ButtonRegionOuterSelect").GetComponent<CustomButton>();
		mButtonView = transform4.Find("ButtonView").GetComponent<CustomButton>();
		mButtonRegionEdit = transform4.Find("ButtonRegionEdit").GetComponent<CustomButton>();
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
		// Holds at most 5 vertex snapshots; the initial undeformed grid is added as the first
		// entry in SetTexture.
		mHistoryList = new OperationHistory<Vector3[]>(5);
		SetTexture(App.Instance().mHistoryList.Current());
	}

	private void Update()
	{
		// Compares at whole-percent precision so pinch or wheel zoom in the view syncs the slider
		// without feeding tiny float differences back through OnSliderZoomValueChanged.
		if (mMode == Mode.View && Mathf.RoundToInt(mSliderZoom.value * 100f) != Mathf.RoundToInt(mImageView.GetImageScale() * 100f))
		{
			mSliderZoom.value = mImageView.GetImageScale();
		}
	}

	public void SetTexture(Texture2D texture)
	{
		// A 100 by 100 grid spanning the texture in pixel units; vertex positions are in image
		// pixels, matching ScreenPositionToImagePosition.
		mGrid = new Grid2D(100, 100, texture.width, texture.height);
		mMesh = new Mesh();
		mMesh.vertices = mGrid.mVertices;
		mMesh.uv = mGrid.mUvs;
		mMesh.triangles = mGrid.mTriangles;
		mMesh.MarkDynamic();
		// Cloned so edits to mVerticesCurrent never alter the grid's rest positions, which Prepare
		// reads.
		mVerticesCurrent = (mGrid.mVertices.Clone() as Vector3[]);
		mTextureOriginal = texture;
		mRenderTextureDisplay = new RenderTexture(texture.width, texture.height, 0, RenderTextureFormat.ARGB32);
		mRenderTextureDisplay.DiscardContents();
		// Shows the unwarped image immediately; warps later re-render from mTextureOriginal, never
		// from the display texture, so distortion does not accumulate.
		Graphics.Blit(texture, mRenderTextureDisplay);
		mImageView.SetImageTexture(mRenderTextureDisplay, 10f);
		mHistoryList.Clear();
		mHistoryList.Add(mVerticesCurrent);
		mSliderZoom.minValue = mImageView.GetImageMinScale();
		mSliderZoom.maxValue = 10f;
		// Adds a listener on every call, so calling SetTexture twice makes each slider change run
		// the handler twice.
		mSliderZoom.onValueChanged.AddListener(OnSliderZoomValueChanged);
		// Forces Prepare on the next warp tool selection, since region masks depend on grid and
		// curves.
		mIsNeedRecalculateData = true;
		mThread.mGrid = mGrid;
		OnButtonRegionSelectOuterPressed();
		OnButtonRegionRefreshPressed();
		UpdateButtonStates();
	}

	public void OnButtonCancelPressed()
	{
		SceneManager.LoadScene("SceneMain");
	}

	public void OnButtonOkPressed()
	{
		// ReadPixels reads from the active render texture, so it must be set before the read and
		// cleared after.
		RenderTexture.active = mRenderTextureDisplay;
		Texture2D texture2D = new Texture2D(mRenderTextureDisplay.width, mRenderTextureDisplay.height, TextureFormat.RGBA32, false);
		texture2D.wrapMode = TextureWrapMode.Clamp;
		texture2D.ReadPixels(new Rect(0f, 0f, mRenderTextureDisplay.width, mRenderTextureDisplay.height), 0, 0);
		texture2D.Apply();
		RenderTexture.active = null;
		App.Instance().AddHistory(texture2D);
		SceneManager.LoadScene("SceneMain");
	}

	public void OnButtonResetPressed()
	{
		// The history returns the stored array itself; OnBeginDrag clones before editing, so
		// stored snapshots are not mutated.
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

	public void OnButtonRegionEditPressed()
	{
		SceneManager.LoadScene("SceneCurveEdit", LoadSceneMode.Additive);
		// Set after loading additively so that when the curve editor unloads, curves are rebuilt
		// and the selection cleared.
		SceneCurveEdit.mOnSceneUnload = OnButtonRegionRefreshPressed;
	}

	public void OnButtonRegionRefreshPressed()
	{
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

	public void OnSliderZoomValueChanged(float value)
	{
		mTextZoom.SetStringFormatArgs((int)(value * 100f));
		Vector2 imagePosition = mImageView.GetImagePosition();
		float imageScale = mImageView.GetImageScale();
		// Ratio of new to old scale, applied about the view centre. Example: scale 1 to 2 with
		// centre (200,200) and image at (100,100) moves the image to (0,0), keeping the centre
		// point fixed.
		float num = value / imageScale;
		Vector2 a = mImageView.mRectTransformView.rect.size * 0.5f;
		mImageView.SetImageScale(value);
		mImageView.SetImagePosition(a - (a - imagePosition) * num);
		mImageView.UpateAdjust();
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		if (mMode == Mode.RegionSelectOuter)
		{
			Vector2 pos = mImageView.ScreenPositionToImagePosition(Input.mousePosition);
			// Any curve pick invalidates the precomputed masks; Prepare runs again when a warp
			// tool is next chosen.
			mIsNeedRecalculateData = true;
			CatmullRomSpline catmullRomSpline = SceneCurveEdit.CheakSelectCurve(pos);
			mCurveOuter = catmullRomSpline;
			SceneCurveEdit.SelectCurve(mImageView, catmullRomSpline, false);
			mThread.mCurveOuter = mCurveOuter;
			mThread.mCurveInner = mCurveInner;
			UpdateButtonStates();
		}
		if (mMode == Mode.RegionSelectInner)
		{
			Vector2 pos2 = mImageView.ScreenPositionToImagePosition(Input.mousePosition);
			mIsNeedRecalculateData = true;
			CatmullRomSpline catmullRomSpline2 = SceneCurveEdit.CheakSelectCurve(pos2);
			mCurveInner = catmullRomSpline2;
			SceneCurveEdit.SelectCurve(mImageView, catmullRomSpline2, false);
			mThread.mCurveOuter = mCurveOuter;
			mThread.mCurveInner = mCurveInner;
			UpdateButtonStates();
		}
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		if (mMode == Mode.Move || mMode == Mode.Scale || mMode == Mode.Rotate)
		{
			Vector2 mouseBegin = mImageView.ScreenPositionToImagePosition(Input.mousePosition);
			mThread.mMouseBegin = mouseBegin;
			// The drag always warps from the snapshot taken at drag start, so each OnDrag frame
			// recomputes from scratch instead of compounding increments.
			mVerticesBefore = mVerticesCurrent;
			mVerticesCurrent = (mVerticesBefore.Clone() as Vector3[]);
		}
	}

	public void OnDrag(PointerEventData eventData)
	{
		if (mMode == Mode.Move)
		{
			Vector2 mouseNow = mImageView.ScreenPositionToImagePosition(Input.mousePosition);
			mThread.mWarpType = 0;
			mThread.mMouseNow = mouseNow;
			mThread.Process(mVerticesBefore, mVerticesCurrent);
			mMesh.vertices = mVerticesCurrent;
			PNImageEffect.Blit(mTextureOriginal, mRenderTextureDisplay, mMesh, mMaterialGrid2D);
		}
		if (mMode == Mode.Scale)
		{
			Vector2 mouseNow2 = mImageView.ScreenPositionToImagePosition(Input.mousePosition);
			mThread.mWarpType = 1;
			mThread.mMouseNow = mouseNow2;
			mThread.Process(mVerticesBefore, mVerticesCurrent);
			mMesh.vertices = mVerticesCurrent;
			PNImageEffect.Blit(mTextureOriginal, mRenderTextureDisplay, mMesh, mMaterialGrid2D);
		}
		if (mMode == Mode.Rotate)
		{
			Vector2 mouseNow3 = mImageView.ScreenPositionToImagePosition(Input.mousePosition);
			mThread.mWarpType = 2;
			mThread.mMouseNow = mouseNow3;
			mThread.Process(mVerticesBefore, mVerticesCurrent);
			mMesh.vertices = mVerticesCurrent;
			PNImageEffect.Blit(mTextureOriginal, mRenderTextureDisplay, mMesh, mMaterialGrid2D);
		}
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		if (mMode == Mode.Move || mMode == Mode.Scale || mMode == Mode.Rotate)
		{
			// One history entry per completed drag, not per frame.
			mHistoryList.Add(mVerticesCurrent);
			UpdateButtonStates();
		}
	}

	private void OnToolModeChanged()
	{
		mButtonRegionSelectInner.SetIsSelected(mMode == Mode.RegionSelectInner);
		mButtonRegionSelectOuter.SetIsSelected(mMode == Mode.RegionSelectOuter);
		mButtonWarpMove.SetIsSelected(mMode == Mode.Move);
		mButtonWarpRotate.SetIsSelected(mMode == Mode.Rotate);
		mButtonWarpScale.SetIsSelected(mMode == Mode.Scale);
		mButtonView.SetIsSelected(mMode == Mode.View);
		mImageView.mIsEnabledFreeView = (mMode == Mode.View);
		bool flag = mMode == Mode.View;
		if (mObjectZoomBar.activeSelf != flag)
		{
			mObjectZoomBar.SetActive(flag);
		}
		// Top bar height 141 and bottom bar 54 in UI units; in curve-selection modes the bottom
		// bar collapses to 0 and the view grows to fill it.
		float num = 141f;
		float num2 = 54f;
		if (mMode == Mode.RegionSelectInner || mMode == Mode.RegionSelectOuter)
		{
			num2 = 0f;
		}
		mImageView.mRectTransformView.offsetMin = new Vector2(0f, num2);
		mImageView.mRectTransformView.offsetMax = new Vector2(0f, 0f - num);
		mRectTransformBottomBar.sizeDelta = new Vector2(mRectTransformBottomBar.sizeDelta.x, num2);
	}

	private void UpdateButtonStates()
	{
		bool num = mHistoryList.CanRedo();
		bool flag = mHistoryList.CanUndo();
		bool flag2 = true;
		bool flag3 = true;
		if (mButtonUndo.interactable != flag)
		{
			mButtonUndo.interactable = flag;
		}
		if (mButtonRedo.interactable != num)
		{
			mButtonRedo.interactable = num;
		}
		if (mButtonReset.interactable != flag2)
		{
			mButtonReset.interactable = flag2;
		}
		if (mButtonOk.interactable != flag3)
		{
			mButtonOk.interactable = flag3;
		}
		// Warp tools need both curves, since Prepare builds masks from both.
		bool flag4 = mCurveOuter != null && mCurveInner != null;
		if (mButtonWarpMove.interactable != flag4)
		{
			mButtonWarpMove.interactable = flag4;
		}
		if (mButtonWarpScale.interactable != flag4)
		{
			mButtonWarpScale.interactable = flag4;
		}
		if (mButtonWarpRotate.interactable != flag4)
		{
			mButtonWarpRotate.interactable = flag4;
		}
	}
}
