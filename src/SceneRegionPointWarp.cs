/*
 * Drives the region warp screen. It loads the current image from the app history, covers it with a
 * Grid2D mesh, and lets the user pick a curve region and then drag to move, scale or rotate the
 * vertices inside it. At drag start the shared RegionPointWarpThread is prepared, and on each drag
 * event it rewarps from the drag-start vertices. The mesh is then re-rendered over the original
 * texture into a display RenderTexture. Finished drags go into a local vertex history used by
 * undo, redo and reset, and Ok reads the display back into a texture that is added to the app
 * history.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SceneRegionPointWarp : MonoBehaviour
{
    /// <summary>
    /// Move, Scale and Rotate map to thread warp types 0, 1 and 2 in OnDrag; View turns on free pan
    /// and zoom.
    /// </summary>
    private enum Mode
    {
        Move,
        Rotate,
        Scale,
        View,
        RegionSelect,
        None,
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
	private CustomButton mButtonRegionSelect;
	private CustomButton mButtonView;
	private CustomButton mButtonRegionEdit;	
    private Slider mSliderZoom;
    private LanguageClient mTextZoom;

	private Mode mMode;
	
    /// <summary>
    /// The history holds vertex arrays by reference, so a stored array must not be edited
    /// afterwards; OnBeginDrag clones before warping for this reason.
    /// </summary>
    private OperationHistory<Vector3[]> mHistoryList;
	private CatmullRomSpline mCurve;
	private RegionPointWarpThread mThread;
    private RenderTexture mRenderTextureDisplay;
	private Grid2D mGrid;
    private Mesh mMesh;
	private Material mMaterialGrid2D;

	private Texture2D mTextureOriginal;
    /// <summary>
    /// mVerticesBefore is the array the current drag starts from; mVerticesCurrent is what the mesh
    /// shows and what the next history entry will be.
    /// </summary>
    private Vector3[] mVerticesBefore;
    private Vector3[] mVerticesCurrent;

    /// <summary>
    /// Set when a texture is loaded or a curve is picked; while it is set, choosing a warp tool
    /// runs Prepare.
    /// </summary>
    private bool mIsNeedRecalculateData;

	void Start()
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
		mButtonRegionSelect = transformTopBar.Find("ButtonRegionSelect").GetComponent<CustomButton>();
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
        mButtonRegionSelect.onClick.AddListener(OnButtonRegionSelectPressed);
        mButtonRegionEdit.onClick.AddListener(OnButtonRegionEditPressed);

		// The thread and the history must exist before SetTexture, which assigns the grid to the
		// thread and clears and seeds the history.
		mThread = new RegionPointWarpThread();
		mMaterialGrid2D = Resources.Load<Material>("SceneRegionPointWarp/SceneRegionPointWarp_Grid2D");
        mHistoryList = new OperationHistory<Vector3[]>(5);
        SetTexture(App.Instance().mHistoryList.Current());
    }

    void Update()
    {
        if (mMode == Mode.View)
        {
            // Zoom values are compared as rounded percentages so tiny float differences do not
            // keep rewriting the slider; 1.234 and 1.2349 both give 123. Setting the slider value
            // also fires onValueChanged.
            int nImageSliderZoom = Mathf.RoundToInt(mSliderZoom.value * 100.0f);
            int nImageViewZoom = Mathf.RoundToInt(mImageView.GetImageScale() * 100.0f);
            if (nImageSliderZoom != nImageViewZoom)
            {
                mSliderZoom.value = mImageView.GetImageScale();
            }
        }
    }

    public void SetTexture(Texture2D texture)
    {
        mTextureOriginal = texture;
		// The display target matches the image size, and Blit copies the image in so it shows
		// undistorted before any warp.
		mRenderTextureDisplay = new RenderTexture(texture.width, texture.height, 0, RenderTextureFormat.ARGB32);
        mRenderTextureDisplay.DiscardContents();
		Graphics.Blit(texture, mRenderTextureDisplay);


        mImageView.SetImageTexture(mRenderTextureDisplay, 10);

    	mGrid = new Grid2D(100, 100, texture.width, texture.height);
        mMesh = new Mesh();
        mMesh.vertices = mGrid.mVertices;
        mMesh.uv = mGrid.mUvs;
        mMesh.triangles = mGrid.mTriangles;
        mMesh.MarkDynamic();

        // The clone keeps the history entry separate from the grid's own vertex array.
        mVerticesCurrent = mGrid.mVertices.Clone() as Vector3[];
	    mHistoryList.Clear();
        mHistoryList.Add(mVerticesCurrent);

		mSliderZoom.minValue = mImageView.GetImageMinScale();
        mSliderZoom.maxValue = 10;
        mSliderZoom.onValueChanged.AddListener(OnSliderZoomValueChanged);

        mIsNeedRecalculateData = true;

		mThread.mGrid = mGrid;

		// The screen starts in region select with a freshly rebuilt curve set and no selection, so
		// the warp buttons begin disabled.
		OnButtonRegionSelectPressed();
        OnButtonRegionRefreshPressed();

        UpdateButtonStates();
	}

    private void OnToolModeChanged()
    {
        mButtonRegionSelect.SetIsSelected(mMode == Mode.RegionSelect);
        mButtonWarpMove.SetIsSelected(mMode == Mode.Move);
        mButtonWarpRotate.SetIsSelected(mMode == Mode.Rotate);
        mButtonWarpScale.SetIsSelected(mMode == Mode.Scale);
        mButtonView.SetIsSelected(mMode == Mode.View);

        // Free pan and zoom are on only in View mode. That mode also shows the zoom bar and gives
        // the view a 54 unit bottom margin under the fixed 128 unit top margin.
        mImageView.mIsEnabledFreeView = mMode == Mode.View;
		
		bool enableZoomView = mMode == Mode.View;
		if (mObjectZoomBar.activeSelf != enableZoomView)
        {
            mObjectZoomBar.SetActive(enableZoomView);
        }
		
        float fTopMargin = 128;
        float fBottomMargin = 0;
        if (mMode == Mode.View)
        {
            fBottomMargin = 54;
        }
        mImageView.mRectTransformView.offsetMin = new Vector2(0, fBottomMargin);
        mImageView.mRectTransformView.offsetMax = new Vector2(0, -fTopMargin);
        mRectTransformBottomBar.sizeDelta = new Vector2(mRectTransformBottomBar.sizeDelta.x, fBottomMargin);
    }

    private void UpdateButtonStates()
    {
        bool nCanRedo = mHistoryList.CanRedo();
        bool nCanUndo = mHistoryList.CanUndo();
        bool nCanReset = true;
        bool nCanOk = true;

        // Each property is written only when its value changes.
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

        // The warp tools stay disabled while no curve is selected.
        bool nEnableMenuButton = mCurve != null;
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

    public void OnButtonCancelPressed()
    {
        SceneManager.LoadScene("SceneMain");
    }

    public void OnButtonOkPressed()
    {
        // ReadPixels reads from the active RenderTexture, so the display target is made active for
        // the read and cleared afterwards.
        RenderTexture.active = mRenderTextureDisplay;
        Texture2D texture = new Texture2D(mRenderTextureDisplay.width, mRenderTextureDisplay.height, TextureFormat.ARGB32, false);
        texture.wrapMode = TextureWrapMode.Clamp;
        texture.ReadPixels(new Rect(0, 0, mRenderTextureDisplay.width, mRenderTextureDisplay.height), 0, 0);
        texture.Apply();
        RenderTexture.active = null;

        // The warped image becomes a new app history entry before the main scene is loaded.
        App.Instance().AddHistory(texture);
        SceneManager.LoadScene("SceneMain");
	}

    public void OnButtonResetPressed()
    {
        // Reset, undo and redo each swap in a stored vertex array and redraw from the original
        // texture through the mesh, not from the last display.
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
		// Pressing the active tool again returns early, so Prepare is not rerun.
		if (mMode == Mode.Move)
        {
            return;
        }
        mMode = Mode.Move;
        OnToolModeChanged();

        if (mIsNeedRecalculateData)
		{
			mThread.Prepare();
		}
    }

	public void OnButtonWarpRotatePressed()
    {
		if (mMode == Mode.Rotate)
        {
            return;
        }
        mMode = Mode.Rotate;
        OnToolModeChanged();

        if (mIsNeedRecalculateData)
		{
			mThread.Prepare();
		}
    }

	public void OnButtonWarpScalePressed()
    {
		if (mMode == Mode.Scale)
        {
            return;
        }
        mMode = Mode.Scale;
        OnToolModeChanged();

        if (mIsNeedRecalculateData)
		{
			mThread.Prepare();
		}
    }

    public void OnButtonViewPressed()
    {
        if (mMode == Mode.View)
        {
            return;
        }
        mMode = Mode.View;
        OnToolModeChanged();
    }

	public void OnButtonRegionSelectPressed()
    {
        if (mMode == Mode.RegionSelect)
        {
            return;
        }
        mMode = Mode.RegionSelect;
        OnToolModeChanged();
    }

	public void OnButtonRegionEditPressed()
	{
		// The curve editor loads on top of this scene, and its unload callback refreshes the
		// curves here.
		SceneManager.LoadScene("SceneCurveEdit", LoadSceneMode.Additive);
		SceneCurveEdit.mOnSceneUnload = OnButtonRegionRefreshPressed;
	}

    public void OnButtonRegionRefreshPressed()
    {
        // Clearing the callback here keeps it set only between an edit press and this refresh.
        SceneCurveEdit.mOnSceneUnload = null;
        SceneCurveEdit.RecreateCurves(mImageView);
        // Curves may have been recreated, so the old selection is dropped and the warp tools
        // disabled until a new pick, which region select is back on for.
        mCurve = null;
        SceneCurveEdit.SelectCurve(mImageView, mCurve, false);
        OnButtonRegionSelectPressed();

        UpdateButtonStates();
    }

    public void OnSliderZoomValueChanged(float value)
    {
        mTextZoom.SetStringFormatArgs((int)(value * 100));

        Vector2 nImagePosition = mImageView.GetImagePosition();
        float fCurrentScale = mImageView.GetImageScale();
        // The view center stays fixed during zoom: with center (400,300), image position (100,100)
        // and the zoom doubling, the new position is (400,300) - (300,200)*2 = (-200,-100).
        float fChangeRate = value / fCurrentScale;
        Vector2 nCenter = mImageView.mRectTransformView.rect.size * 0.5f;
        mImageView.SetImageScale(value);
        mImageView.SetImagePosition(nCenter - (nCenter - nImagePosition) * fChangeRate);
        mImageView.UpateAdjust();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (mMode == Mode.RegionSelect)
        {
            Vector2 nMousePosition = mImageView.ScreenPositionToImagePosition(Input.mousePosition);
            mIsNeedRecalculateData = true;
			// The picked curve goes both to the highlight and to the thread, and the flag set just
			// above marks the thread's maps as stale.
			mCurve = SceneCurveEdit.CheakSelectCurve(nMousePosition);
            SceneCurveEdit.SelectCurve(mImageView, mCurve, false);
			mThread.mCurve = mCurve;

            UpdateButtonStates();
        }
    }

	public void OnBeginDrag(PointerEventData eventData)
    {
        if (mMode == Mode.Move ||
			mMode == Mode.Scale ||
			mMode == Mode.Rotate)
        {
            Vector2 nMousePosition = mImageView.ScreenPositionToImagePosition(Input.mousePosition);
			mThread.mMouseBegin = nMousePosition;
			// Prepare reruns at each drag start because mMouseBegin feeds the per-vertex weights.
			mThread.Prepare();
            // The array already in history becomes the drag's fixed source, and a clone receives
            // the warp, so Process leaves the stored entry unchanged.
            mVerticesBefore = mVerticesCurrent;
            mVerticesCurrent = mVerticesBefore.Clone() as Vector3[];
        }
    }

	public void OnDrag(PointerEventData eventData)
    {
        // Each drag event warps from mVerticesBefore, so the result shows the total displacement
        // since drag start.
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

    public void OnEndDrag(PointerEventData eventData)
    {
		if (mMode == Mode.Move ||
			mMode == Mode.Scale ||
			mMode == Mode.Rotate)
        {
            // The clone made at drag start is stored here; the next drag clones again before
            // writing.
            mHistoryList.Add(mVerticesCurrent);
            UpdateButtonStates();
        }
    }
}
