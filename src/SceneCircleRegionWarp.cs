/*
 * Lets the user pick a closed curve on the image and then push, scale or twist the pixels inside
 * or outside it with a circular brush. A region tap marks the data stale. The next tool or Setting
 * press then runs a RegionCircleWarpThread on the current history pixels, which yields feathered
 * inner and outer colour arrays. Each array is uploaded to a texture and drawn through its own
 * 100×100 grid mesh into a layer render texture. Dragging moves that mesh's vertices, and a
 * combine material stacks the two layers into the display texture. OK reads the display back into
 * the app history. Drags only work after the thread has completed, because OnThreadComplete is
 * what fills the vertex arrays.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class SceneCircleRegionWarp : MonoBehaviour {
	/// <summary>
	/// Move, Rotate and Scale deform a mesh in Warp. View turns on free pan and zoom. RegionSelect
	/// picks a curve by tapping. Setting shows the feather slider and the layer buttons.
	/// </summary>
	private enum Mode {
		Move,
		Rotate,
		Scale,
		Setting,
		View,
		RegionSelect,
		None
	}
	
	private FreeImageView		mImageView;
	/// <summary>
	/// Brush outline shown at the pointer; Update keeps its scale equal to the image zoom.
	/// </summary>
	private UICircle			mUICircle;
	private GameObject			mObjectZoomBar;
	private GameObject			mObjectRadiusBar;
	private GameObject			mObjectSettingBar;
	private GameObject			mObjectFeatherBar;
	private RectTransform		mRectTransformBottomBar;
	private RectTransform		mRectTransformTopBar;
	
	private Button				mButtonClose;
	private CustomButton		mButtonReset;
	private CustomButton		mButtonOk;
	private CustomButton		mButtonWarpMove;
	private CustomButton		mButtonWarpScale;
	private CustomButton		mButtonWarpRotate;
	private CustomButton		mButtonSetting;
	private CustomButton		mButtonRegionSelect;
	private CustomButton		mButtonRegionEdit;
	private CustomButton		mButtonView;
	
	private CustomButton		mButtonRegionInner;
	private CustomButton		mButtonRegionOuter;
	private CustomButton		mButtonRegionInnerTop;
	private CustomButton		mButtonRegionInnerBottom;
	
	private Slider				mSliderRadius;
	private Slider				mSliderZoom;
	private Slider				mSliderFeather;
	
	private LanguageClient		mTextRadius;
	private LanguageClient		mTextZoom;
	private LanguageClient		mTextFeather;
	
	private Mode				mMode;
	/// <summary>
	/// Cleared and given the starting texture in SetTexture; StartThread takes its source pixels
	/// from Current().
	/// </summary>
	private OperationHistory<Texture2D> mHistoryList;
	/// <summary>
	/// Selected region; null means nothing is selected, which disables the tool and setting
	/// buttons.
	/// </summary>
	private CatmullRomSpline	mCurve;
	private DialogProgress		mDialogProgress;	
	/// <summary>
	/// Replaced by each StartThread; its colour arrays and bounding box feed the feather slider and
	/// the layer textures.
	/// </summary>
	private RegionCircleWarpThread mThread;
	
	
	private Material			mMaterialCombineImage;
	private Material			mMaterialGrid2D;
	/// <summary>
	/// CPU copies of the thread's feathered inner and outer colours, used as sources for the mesh
	/// blits.
	/// </summary>
	private Texture2D			mTextureInner;
	private Texture2D			mTextureOuter;	
	private Texture2D			mTextureOriginal;
	/// <summary>
	/// The display texture holds the composite shown and saved, while the inner and outer textures
	/// hold each layer after its mesh warp.
	/// </summary>
	private RenderTexture		mRenderTextureDisplay;
	private RenderTexture		mRenderTextureInner;
	private RenderTexture		mRenderTextureOuter;
	/// <summary>
	/// Chooses which layer a drag deforms and which layer the feather slider applies to.
	/// </summary>
	private bool				mIsRegionInner;
	/// <summary>
	/// True stacks the inner layer above the outer one in UpdateDisplayTexture.
	/// </summary>
	private bool				mIsRegionInnerTop;
	
	/// <summary>
	/// Set at start and on every region tap; tool buttons start the thread only while it is true,
	/// and OnThreadComplete clears it.
	/// </summary>
	private bool				mIsNeedRecalculateData;
	private Grid2D				mGridInner;
	private Grid2D				mGridOuter;
	private Mesh				mMeshInner;
	private Mesh				mMeshOuter;
	private Vector2				mWarpCenter;
	/// <summary>
	/// Before is the snapshot taken at drag start and Current is the array being written. Each drag
	/// event recomputes the warp from Before, so moving the pointer does not compound the
	/// deformation frame by frame.
	/// </summary>
	private Vector3[]			mVerticesInnerBefore;
	private Vector3[]			mVerticesInnerCurrent;
	private Vector3[]			mVerticesOuterBefore;
	private Vector3[]			mVerticesOuterCurrent;
	
	// Use this for initialization
	void Start () {
		// UI parts are found by child name; a renamed object makes Find return null and the
		// chained calls throw.
		Transform transWindow			= transform.Find("Window");
		Transform transTitleBar 		= transWindow.Find("TitleBar");
		Transform transContent 			= transWindow.Find("Content");
		Transform transTopBar 			= transContent.Find("TopBar");
		Transform transBottomBar 		= transContent.Find("BottomBar");
		Transform transView 			= transContent.Find("View");
		Transform transDialogProgress 	= transWindow.Find("DialogProgress");
		Transform transSettingBar 		= transTopBar.Find("SettingBar");
		
		mRectTransformBottomBar 		= transBottomBar.GetComponent<RectTransform>();
		mRectTransformTopBar 			= transTopBar.GetComponent<RectTransform>();
		mDialogProgress 				= transDialogProgress.GetComponent<DialogProgress>();
		
		mObjectZoomBar 					= transBottomBar.Find("ZoomBar").gameObject;
		mObjectRadiusBar 				= transBottomBar.Find("RadiusBar").gameObject;
		mObjectFeatherBar 				= transBottomBar.Find("FeatherBar").gameObject;
		mObjectSettingBar 				= transSettingBar.gameObject;
		
		// Pointer events from the image view are routed here, and every handler decides what to do
		// from mMode.
		mImageView						= transView.GetComponent<FreeImageView>();
		mImageView.mOnBeginDrag         = OnBeginDrag;
		mImageView.mOnDrag              = OnDrag;
		mImageView.mOnEndDrag           = OnEndDrag;
		mImageView.mOnPointerDown       = OnPointerDown;
		mImageView.mOnPointerUp         = OnPointerUp;
		
		mUICircle                       = transView.Find("Circle").GetComponent<UICircle>();
		mSliderRadius 					= mObjectRadiusBar.transform.Find("Slider").GetComponent<Slider>();
		mSliderZoom 					= mObjectZoomBar.transform.Find("Slider").GetComponent<Slider>();
		mSliderFeather 					= transBottomBar.Find("FeatherBar").Find("Slider").GetComponent<Slider>();
		
		mTextRadius						= mObjectRadiusBar.transform.Find("Text").GetComponent<LanguageClient>();
		mTextZoom						= mObjectZoomBar.transform.Find("Text").GetComponent<LanguageClient>();
		mTextFeather					= transBottomBar.Find("FeatherBar").Find("Text").GetComponent<LanguageClient>();
		
		mButtonClose 					= transTitleBar.Find("ButtonClose").GetComponent<Button>();
		mButtonReset 					= transTopBar.Find("ButtonReset").GetComponent<CustomButton>();
		mButtonOk						= transTopBar.Find("ButtonOk").GetComponent<CustomButton>();
		mButtonWarpMove 				= transTopBar.Find("ButtonWarpMove").GetComponent<CustomButton>();
		mButtonWarpScale 				= transTopBar.Find("ButtonWarpScale").GetComponent<CustomButton>();
		mButtonWarpRotate 				= transTopBar.Find("ButtonWarpRotate").GetComponent<CustomButton>();
		mButtonRegionSelect 			= transTopBar.Find("ButtonRegionSelect").GetComponent<CustomButton>();
		mButtonRegionEdit 				= transTopBar.Find("ButtonRegionEdit").GetComponent<CustomButton>();
		mButtonSetting 					= transTopBar.Find("ButtonSetting").GetComponent<CustomButton>();
		mButtonView 					= transTopBar.Find("ButtonView").GetComponent<CustomButton>();
		
		mButtonRegionInner 				= transSettingBar.Find("ButtonRegionInner").GetComponent<CustomButton>();
		mButtonRegionOuter 				= transSettingBar.Find("ButtonRegionOuter").GetComponent<CustomButton>();
		mButtonRegionInnerTop 			= transSettingBar.Find("ButtonRegionInnerTop").GetComponent<CustomButton>();
		mButtonRegionInnerBottom 		= transSettingBar.Find("ButtonRegionInnerBottom").GetComponent<CustomButton>();
		
		mButtonClose.onClick.AddListener(OnButtonCancelPressed);
		mButtonReset.onClick.AddListener(OnButtonResetPressed);
		mButtonOk.onClick.AddListener(OnButtonOkPressed);
		mButtonWarpMove.onClick.AddListener(OnButtonWarpMovePressed);
		mButtonWarpScale.onClick.AddListener(OnButtonWarpScalePressed);
		mButtonWarpRotate.onClick.AddListener(OnButtonWarpRotatePressed);
		mButtonSetting.onClick.AddListener(OnButtonSettingPressed);
		mButtonView.onClick.AddListener(OnButtonViewPressed);
		mButtonRegionSelect.onClick.AddListener(OnButtonRegionSelectPressed);
		mButtonRegionEdit.onClick.AddListener(OnButtonRegionEditPressed);
		
		mButtonRegionInner.onClick.AddListener(OnButtonRegionInnerPressed);
		mButtonRegionOuter.onClick.AddListener(OnButtonRegionOuterPressed);
		mButtonRegionInnerTop.onClick.AddListener(OnButtonRegionInnerTopPressed);
		mButtonRegionInnerBottom.onClick.AddListener(OnButtonRegionInnerBottomPressed);
		
		mHistoryList					= new OperationHistory<Texture2D>(5);
		
		// The combine material is expected to expose uTextureTop and uTextureBottom, which
		// UpdateDisplayTexture sets.
		mMaterialCombineImage			= Resources.Load<Material>("SceneCircleRegionWarp/SceneCircleRegionWarp_Combine");
		mMaterialGrid2D					= Resources.Load<Material>("SceneCircleRegionWarp/SceneCircleRegionWarp_Grid2D");
		
		// Runs last because SetTexture uses the sliders, buttons, image view and history found
		// above.
		SetTexture(App.Instance().mHistoryList.Current());
	}
	
	// Update is called once per frame
	void Update () {
		// In View mode the image can be zoomed directly, so the slider is synced back when the two
		// values differ at whole-percent resolution. For example, a slider at 1.234 (123) against
		// an image at 1.236 (124) triggers an update. Writing the slider fires
		// OnSliderZoomValueChanged with the image's own scale, so the ratio there is 1.
		if(mMode == Mode.View) {
			int sliderScale		= Mathf.RoundToInt(mSliderZoom.value * 100.0f);
			int imageScale		= Mathf.RoundToInt(mImageView.GetImageScale() * 100.0f);
			if(sliderScale != imageScale) {
				mSliderZoom.value = mImageView.GetImageScale();
			}
		}
		mUICircle.mGraphicScale = mImageView.GetImageScale();
	}
	
	private void SetTexture(Texture2D texture) {
		mTextureOriginal				= texture;
		// All buffers match the source size, so grid vertices, mouse image positions and pixel
		// arrays share one coordinate space.
		mRenderTextureDisplay 			= new RenderTexture(texture.width, texture.height, 0, RenderTextureFormat.ARGB32);
		mRenderTextureInner 			= new RenderTexture(texture.width, texture.height, 0, RenderTextureFormat.ARGB32);
		mRenderTextureOuter 			= new RenderTexture(texture.width, texture.height, 0, RenderTextureFormat.ARGB32);
		
		mTextureInner					= new Texture2D(texture.width, texture.height, TextureFormat.ARGB32, false);
		mTextureOuter					= new Texture2D(texture.width, texture.height, TextureFormat.ARGB32, false);
		
		mRenderTextureDisplay.DiscardContents();
		// The display starts as an unmodified copy of the source.
		Graphics.Blit(texture, mRenderTextureDisplay);
		
		mImageView.SetImageTexture(mRenderTextureDisplay, 10.0f);
		
		// history
		mHistoryList.Clear();
		mHistoryList.Add(texture);
		
		// The listener is added before the value is set, so the next lines already update the
		// label and circle. The default is a quarter of the shorter side; an 800×600 image gives a
		// range of 5..800 and a start of 150.
		mSliderRadius.onValueChanged.AddListener(OnSliderRadiusValueChanged);
		mSliderRadius.minValue			= 5.0f;
		mSliderRadius.maxValue			= Mathf.Max(texture.width, texture.height);
		mSliderRadius.value				= Mathf.Min(texture.width, texture.height) * 0.25f;
		
		mSliderZoom.minValue			= mImageView.GetImageMinScale();
		mSliderZoom.maxValue			= 10.0f;
		mSliderZoom.onValueChanged.AddListener(OnSliderZoomValueChanged);
		
		mSliderFeather.onValueChanged.AddListener(OnSliderFeatherValueChanged);
		
		// Each mesh uses its grid's vertex, uv and triangle arrays and is marked dynamic because
		// drags rewrite the vertices on every event.
		mGridInner						= new Grid2D(100, 100, texture.width, texture.height);
		mMeshInner						= new Mesh();
		mMeshInner.vertices				= mGridInner.mVertices;
		mMeshInner.uv					= mGridInner.mUvs;
		mMeshInner.triangles			= mGridInner.mTriangles;
		mMeshInner.MarkDynamic();
		
		mGridOuter						= new Grid2D(100, 100, texture.width, texture.height);
		mMeshOuter						= new Mesh();		
		mMeshOuter.vertices				= mGridOuter.mVertices;
		mMeshOuter.uv					= mGridOuter.mUvs;
		mMeshOuter.triangles			= mGridOuter.mTriangles;
		mMeshOuter.MarkDynamic();
		
		mIsRegionInner					= true;
		mIsRegionInnerTop				= true;
		
		mIsNeedRecalculateData			= true;
		
		// mMode starts as Move, the enum's first member, so this call is not skipped by its
		// same-mode check.
		OnButtonRegionSelectPressed();
		
		// Rebuilds the curves and clears any selection, which leaves the tool buttons disabled
		// until a region is tapped.
		OnButtonRegionRefreshPressed();
		
		UpdateButtonStates();
	}
	
	private void OnButtonCancelPressed() {
		SceneManager.LoadScene("SceneMain");
	}
	
	private void OnButtonOkPressed() {
		// ReadPixels copies from the active render texture, so the display is made active for the
		// read and reset to null afterwards.
		RenderTexture.active 			= mRenderTextureDisplay;
		Texture2D texture				= new Texture2D(mRenderTextureDisplay.width, mRenderTextureDisplay.height, TextureFormat.ARGB32, false);
		texture.wrapMode				= TextureWrapMode.Clamp;
		texture.ReadPixels(new Rect(0, 0, mRenderTextureDisplay.width, mRenderTextureDisplay.height), 0, 0);
		texture.Apply();
		RenderTexture.active 			= null;
		
		App.Instance().AddHistory(texture);
		SceneManager.LoadScene("SceneMain");
	}
	
	/// <summary>
	/// Restores only the displayed composite and clears the selection, returning to region picking.
	/// </summary>
	private void OnButtonResetPressed() {
		mRenderTextureDisplay.DiscardContents();
		Graphics.Blit(mTextureOriginal, mRenderTextureDisplay);
		mCurve							= null;
		OnButtonRegionSelectPressed();
		UpdateButtonStates();
	}
	private void OnButtonUndoPressed() {
	}
	private void OnButtonRedoPressed() {
	}
	/// <summary>
	/// Each tool button ignores a press of the mode that is already active. Otherwise it switches
	/// mode and updates the layout before starting a recalculation, but only when the region has
	/// changed since the last run.
	/// </summary>
	private void OnButtonWarpMovePressed() {
		if(mMode == Mode.Move) {
			return;
		}
		mMode							= Mode.Move;
		OnToolModeChanged();
		if(mIsNeedRecalculateData) {
			StartThread();
		}
	}
	private void OnButtonWarpRotatePressed() {
		if(mMode == Mode.Rotate) {
			return;
		}
		mMode							= Mode.Rotate;
		OnToolModeChanged();
		if(mIsNeedRecalculateData) {
			StartThread();
		}
	}
	
	private void OnButtonWarpScalePressed() {
		if(mMode == Mode.Scale) {
			return;
		}
		mMode							= Mode.Scale;
		OnToolModeChanged();
		if(mIsNeedRecalculateData) {
			StartThread();
		}
	}
	
	private void OnButtonViewPressed() {
		if(mMode == Mode.View) {
			return;
		}
		mMode							= Mode.View;
		OnToolModeChanged();
	}
	
	private void OnButtonRegionSelectPressed() {
		if(mMode == Mode.RegionSelect) {
			return;
		}
		mMode							= Mode.RegionSelect;
		OnToolModeChanged();
		// Curves are shown again for picking; OnThreadComplete hides them.
		SceneCurveEdit.ShowCurves(mImageView, true);
	}
	
	private void OnButtonSettingPressed() {
		if(mMode == Mode.Setting) {
			return;
		}
		mMode							= Mode.Setting;
		OnToolModeChanged();
		if(mIsNeedRecalculateData) {
			StartThread();
		}
	}
	
	/// <summary>
	/// The curve editor is loaded on top of this scene and calls OnButtonRegionRefreshPressed when
	/// it unloads.
	/// </summary>
	private void OnButtonRegionEditPressed() {
		SceneManager.LoadScene("SceneCurveEdit", LoadSceneMode.Additive);
		SceneCurveEdit.mOnSceneUnload	= OnButtonRegionRefreshPressed;
	}
	
	private void OnButtonRegionRefreshPressed() {
		// The callback is cleared so it runs once per edit session; the curves are rebuilt and no
		// curve stays selected.
		SceneCurveEdit.mOnSceneUnload	= null;
		SceneCurveEdit.RecreateCurves(mImageView);
		mCurve							= null;
		SceneCurveEdit.SelectCurve(mImageView, mCurve, false);
		UpdateButtonStates();
	}
	
	/// <summary>
	/// Only redirects later drags and feathering; nothing is recomposited here.
	/// </summary>
	private void OnButtonRegionInnerPressed() {
		mIsRegionInner					= true;
		mButtonRegionInner.SetIsSelected(true);
		mButtonRegionOuter.SetIsSelected(false);
		
	}
	private void OnButtonRegionOuterPressed() {
		mIsRegionInner					= false;
		mButtonRegionInner.SetIsSelected(false);
		mButtonRegionOuter.SetIsSelected(true);
	}
	/// <summary>
	/// Changing the stacking order recomposites at once.
	/// </summary>
	private void OnButtonRegionInnerTopPressed() {
		mIsRegionInnerTop				= true;
		mButtonRegionInnerTop.SetIsSelected(true);
		mButtonRegionInnerBottom.SetIsSelected(false);
		UpdateDisplayTexture();
	}
	private void OnButtonRegionInnerBottomPressed() {
		mIsRegionInnerTop				= false;
		mButtonRegionInnerTop.SetIsSelected(false);
		mButtonRegionInnerBottom.SetIsSelected(true);
		UpdateDisplayTexture();
	}
	
	private void OnSliderRadiusValueChanged(float value) {
		mTextRadius.SetStringFormatArgs((int)value);
		mUICircle.mRadius				= value;
		// Previews the new radius as a circle at the centre of the view.
		mUICircle.ShowCircle(mImageView.mRectTransformView.rect.size * 0.5f);
	}
	
	private void OnSliderFeatherValueChanged(float value) {
		mTextFeather.SetStringFormatArgs((int)value);
		// Feathers the layer picked by mIsRegionInner, then re-uploads both layers and
		// recomposites.
		mThread.mFeather				= (int)value;
		mThread.FeatherInnerOuterTextures(0.0f, mIsRegionInner);
		UpdateInnerOuterTextures();
		UpdateDisplayTexture();
	}
	
	/// <summary>
	/// Zooms about the view centre. With the centre at (400,300), the position at (100,100) and
	/// scale 1→2, the position becomes (400,300)−(300,200)·2 = (−200,−100), so the pixel under the
	/// centre stays put.
	/// </summary>
	private void OnSliderZoomValueChanged(float value) {
		mTextZoom.SetStringFormatArgs((int)(value * 100.0f));
		Vector2 position				= mImageView.GetImagePosition();
		float oldScale					= mImageView.GetImageScale();
		float changeScale				= value / oldScale;
		Vector2 center					= mImageView.mRectTransformView.rect.size * 0.5f;
		mImageView.SetImageScale(value);
		mImageView.SetImagePosition(center - (center - position) * changeScale);
		mImageView.UpateAdjust();
	}
	
	private void OnPointerDown(PointerEventData eventData) {
		if(mMode == Mode.Move || mMode == Mode.Scale || mMode == Mode.Rotate) {
			// The circle is placed in view coordinates, while warping below uses image
			// coordinates.
			Vector2 mouse				= mImageView.ScreenPositionToViewPosition(Input.mousePosition);
			mUICircle.ShowCircle(mouse);
		}
		
		// Any tap marks the data stale, even a tap on the same curve or on empty space, where
		// CheakSelectCurve's result becomes mCurve.
		if(mMode == Mode.RegionSelect) {
			Vector2 mouse				= mImageView.ScreenPositionToImagePosition(Input.mousePosition);
			mIsNeedRecalculateData		= true;
			mCurve						= SceneCurveEdit.CheakSelectCurve(mouse);
			SceneCurveEdit.SelectCurve(mImageView, mCurve, false);
			UpdateButtonStates();
		}
	}
	
	private void OnBeginDrag(PointerEventData eventData) {
		if(mMode == Mode.Move || mMode == Mode.Scale || mMode == Mode.Rotate) {
			Vector2 mouse				= mImageView.ScreenPositionToImagePosition(Input.mousePosition);
			// The drag-start point becomes the fixed warp centre for the whole drag.
			mWarpCenter					= mouse;
			if(mIsRegionInner) {
				// Only the active layer rotates its arrays. The last result becomes the base, so
				// successive drags build on one another.
				mVerticesInnerBefore	= mVerticesInnerCurrent;
				mVerticesInnerCurrent	= (Vector3[])mVerticesInnerBefore.Clone();
			} else {
				mVerticesOuterBefore	= mVerticesOuterCurrent;
				mVerticesOuterCurrent	= (Vector3[])mVerticesOuterBefore.Clone();
			}
		}
		
	}
	
	private void OnDrag(PointerEventData eventData) {
		if(mMode == Mode.Move || mMode == Mode.Scale || mMode == Mode.Rotate) {
			Vector2 mouse				= mImageView.ScreenPositionToImagePosition(Input.mousePosition);
			
			if(mIsRegionInner) {
				// Warps from Before into Current, renders that layer through its mesh and
				// recomposites on every drag event.
				Warp(mGridInner, mouse, mVerticesInnerBefore, mVerticesInnerCurrent);
				mMeshInner.vertices			= mVerticesInnerCurrent;
				PNImageEffect.Blit(mTextureInner, mRenderTextureInner, mMeshInner, mMaterialGrid2D);
			} else {
				Warp(mGridOuter, mouse, mVerticesOuterBefore, mVerticesOuterCurrent);
				mMeshOuter.vertices			= mVerticesOuterCurrent;
				PNImageEffect.Blit(mTextureOuter, mRenderTextureOuter, mMeshOuter, mMaterialGrid2D);
			}
			
			UpdateDisplayTexture();
			
		}
	}
	
	private void OnEndDrag(PointerEventData eventData) {
		if(mMode == Mode.Move || mMode == Mode.Scale || mMode == Mode.Rotate) {
		}
	}
	
	private void OnPointerUp(PointerEventData eventData) {
		// In View mode no circle was shown; every other mode hides it on release.
		if(mMode != Mode.View) {
			mUICircle.HideCircle();
		}
		
	}
	
	private void OnToolModeChanged() {
		mButtonWarpMove.SetIsSelected(mMode == Mode.Move);
		mButtonWarpScale.SetIsSelected(mMode == Mode.Scale);
		mButtonWarpRotate.SetIsSelected(mMode == Mode.Rotate);
		mButtonRegionSelect.SetIsSelected(mMode == Mode.RegionSelect);
		mButtonSetting.SetIsSelected(mMode == Mode.Setting);
		mButtonView.SetIsSelected(mMode == Mode.View);
		
		// Free pan and zoom are allowed only in View mode so that drags in the other modes reach
		// the handlers here.
		mImageView.mIsEnabledFreeView	= mMode == Mode.View;
		
		bool isActiveZoomBar		= mMode == Mode.View;
		bool isActiveRadiusBar		= mMode == Mode.Move || mMode == Mode.Scale || mMode == Mode.Rotate;
		bool isActiveSettingBar		= mMode == Mode.Setting;
		
		// Bars are toggled only when their state differs. The feather bar and setting bar share
		// the Setting flag.
		if(mObjectZoomBar.activeSelf != isActiveZoomBar) {
			mObjectZoomBar.SetActive(isActiveZoomBar);
		}
		if(mObjectRadiusBar.activeSelf != isActiveRadiusBar) {
			mObjectRadiusBar.SetActive(isActiveRadiusBar);
		}
		if(mObjectFeatherBar.activeSelf != isActiveSettingBar) {
			mObjectFeatherBar.SetActive(isActiveSettingBar);
		}
		if(mObjectSettingBar.activeSelf != isActiveSettingBar) {
			mObjectSettingBar.SetActive(isActiveSettingBar);
		}
		
		// The top bar grows from 128 to 214 in Setting mode to fit the setting bar. The bottom bar
		// is 54 in every mode except RegionSelect, where it collapses to 0.
		float topBarHeight			= 128.0f;
		float bottomBarHeight		= 0.0f;
		
		if(mMode == Mode.Setting) {
			topBarHeight			= 214.0f;
		}
		
		if(mMode == Mode.Move || mMode == Mode.Rotate || mMode == Mode.Scale || mMode == Mode.View || mMode == Mode.Setting) {
			bottomBarHeight			= 54.0f;
		}
		
		// The view is inset by the bar heights so the image is not drawn under either bar.
		mImageView.mRectTransformView.offsetMin = new Vector2(0.0f, bottomBarHeight);
		mImageView.mRectTransformView.offsetMax = new Vector2(0.0f, -topBarHeight);
		
		mRectTransformBottomBar.sizeDelta		= new Vector2(mRectTransformBottomBar.sizeDelta.x, bottomBarHeight);
		mRectTransformTopBar.sizeDelta			= new Vector2(mRectTransformTopBar.sizeDelta.x, topBarHeight);
		
		mUICircle.HideCircle();
	}
	
	/// <summary>
	/// Copies the thread's feathered colours into the layer textures. It then redraws both meshes
	/// with their current vertices, so a feather change keeps the warps already made.
	/// </summary>
	private void UpdateInnerOuterTextures() {
		mTextureInner.SetPixels(mThread.mColorsInnerFeather);
		mTextureInner.filterMode			= FilterMode.Bilinear;
		mTextureInner.wrapMode				= TextureWrapMode.Clamp;
		mTextureInner.Apply();
		
		mTextureOuter.SetPixels(mThread.mColorsOuterFeather);
		mTextureOuter.filterMode		= FilterMode.Bilinear;
		mTextureOuter.wrapMode			= TextureWrapMode.Clamp;
		mTextureOuter.Apply();
		
		mMeshInner.vertices			= mVerticesInnerCurrent;
		mMeshOuter.vertices			= mVerticesOuterCurrent;
		
		PNImageEffect.Blit(mTextureInner, mRenderTextureInner, mMeshInner, mMaterialGrid2D);
		PNImageEffect.Blit(mTextureOuter, mRenderTextureOuter, mMeshOuter, mMaterialGrid2D);
	}
	/// <summary>
	/// Chooses the top and bottom layers from mIsRegionInnerTop. The Blit has a null source because
	/// the material samples the two layer textures it was given.
	/// </summary>
	private void UpdateDisplayTexture() {
		if(mIsRegionInnerTop) {
			mMaterialCombineImage.SetTexture("uTextureTop", mRenderTextureInner);
			mMaterialCombineImage.SetTexture("uTextureBottom", mRenderTextureOuter);
		} else {
			mMaterialCombineImage.SetTexture("uTextureTop", mRenderTextureOuter);
			mMaterialCombineImage.SetTexture("uTextureBottom", mRenderTextureInner);
		}
		mRenderTextureDisplay.DiscardContents();
		Graphics.Blit(null, mRenderTextureDisplay, mMaterialCombineImage, 0);
	}
	/// <summary>
	/// Reset and OK are always enabled; warping and settings need a selected curve. Region select,
	/// edit and view are not changed here.
	/// </summary>
	private void UpdateButtonStates() {
		bool resetInteractable			= true;
		bool okInteractable				= true;
		bool toolButtonsInteractable	= (mCurve != null);
		bool editingButtonsInteractable	= (mCurve != null);
		
		mButtonReset.interactable		= resetInteractable;
		mButtonOk.interactable			= okInteractable;
		mButtonWarpMove.interactable	= toolButtonsInteractable;
		mButtonWarpScale.interactable	= toolButtonsInteractable;
		mButtonWarpRotate.interactable	= toolButtonsInteractable;
		mButtonSetting.interactable		= editingButtonsInteractable;
	}
	
	private void StartThread() {
		mThread							= new RegionCircleWarpThread();
		mThread.mCurve					= mCurve;
		// The thread receives a pixel snapshot of the current history texture plus its size, and
		// the progress dialog calls OnThreadComplete when the thread finishes.
		mThread.mColorsSrc				= mHistoryList.Current().GetPixels();
		mThread.mWidth					= mHistoryList.Current().width;
		mThread.mHeight					= mHistoryList.Current().height;
		mThread.mFeather				= (int)mSliderFeather.value;
		mDialogProgress.StartThread(mThread, "SceneCircleRegionWarpS20", DialogProgress.UIType.ProgressBar, OnThreadComplete);
	}
	
	private void OnThreadComplete() {
		mIsNeedRecalculateData			= false;
		// Both vertex arrays restart from the undeformed grid, so warps made on a previous region
		// are discarded.
		mVerticesInnerCurrent			= (Vector3[])mGridInner.mVertices.Clone();
		mVerticesOuterCurrent			= (Vector3[])mGridOuter.mVertices.Clone();
		SceneCurveEdit.ShowCurves(mImageView, false);
		
		mSliderFeather.minValue			= 0.0f;
		// The feather range is half the shorter side of the region's bounding box, so a 300×200
		// box gives 0..100. The handler is called directly because setting an unchanged slider
		// value does not raise onValueChanged.
		mSliderFeather.maxValue			= Mathf.Min(mThread.mBoundBox.width, mThread.mBoundBox.height) * 0.5f;
		mSliderFeather.value			= 0.0f;
		OnSliderFeatherValueChanged(mSliderFeather.value);
		
		// Selects the inner layer for editing and stacks it on top, which also recomposites.
		OnButtonRegionInnerPressed();
		OnButtonRegionInnerTopPressed();
	}
	
	private void Warp(Grid2D grid, Vector2 mouse, Vector3[] verticesBefore, Vector3[] verticesAfter) {
		// Border vertices are skipped so the image edges stay pinned. Only vertices within the
		// slider radius of the drag start are changed, measured at their Before positions. All
		// others keep the values Current already holds, which were cloned from Before at drag
		// start.
		float radius				= mSliderRadius.value;
		for(int y = 0; y < grid.mVertexCountY; y ++) {
			for(int x = 0; x < grid.mVertexCountX; x ++) {
				if(x == 0 || y == 0 || x == grid.mGridCountX || y == grid.mGridCountY) {
					continue;
				}
				Vector2 localVertex	= verticesBefore[grid.VertexIndex(x, y)];
				float distance		= Vector2.Distance(mWarpCenter, localVertex);
				if(distance < radius) {
					if(mMode == Mode.Move) {
						localVertex		= PNWarpper.WarpMove2(mWarpCenter, mouse, radius, localVertex);
					}
					if(mMode == Mode.Scale) {
						localVertex		= PNWarpper.WarpScale(mWarpCenter, mouse, radius, localVertex);
					}
					if(mMode == Mode.Rotate) {
						localVertex		= PNWarpper.WarpRotate(mWarpCenter, mouse, radius, localVertex);
					}
					verticesAfter[grid.VertexIndex(x, y)]	= localVertex;
				}
			}
		}
	}
}
