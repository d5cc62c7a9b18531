/*
 * Runs the mosaic editing screen: it copies the app's current image into a GPU render texture and
 * lets the user either paint pixelation with a circular brush (Mosaic mode) or pan and zoom the
 * image (View mode). Start finds the UI objects, wires the handlers and then calls SetTexture,
 * which creates the render textures, seeds a local history with the source image, sets up the
 * sliders and enters Mosaic mode. Pointer down and drag call Mosaic, which renders the shader into
 * a scratch texture and copies the result back into the display texture. Pointer up reads the
 * display back into a Texture2D and adds it to the history. Undo, redo and reset copy the
 * history's current entry back into the display, and OK hands the display pixels to the app
 * history before returning to the main scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class SceneMosaic : MonoBehaviour
{
  private FreeImageView mImageView;
  private UICircle mUICircle;
  private GameObject mObjectZoomBar;
  private GameObject mObjectRadiusBar;
  private GameObject mObjectSizeBar;
  private RectTransform mRectTransformBottomBar;
  private Slider mSliderRadius;
  private Slider mSliderZoom;
  private Slider mSliderSize;
  private LanguageClient mTextSize;
  private LanguageClient mTextRadius;
  private LanguageClient mTextZoom;
  
  private Button mButtonClose;
  private CustomButton mButtonUndo;
  private CustomButton mButtonRedo;
  private CustomButton mButtonReset;
  private CustomButton mButtonOk;
  private CustomButton mButtonView;
  private CustomButton mButtonMosaic;

  /// <summary>
  /// None is only the starting value, so the first OnButtonMosaicPressed call is not skipped by its
  /// same-mode check.
  /// </summary>
  private enum Mode
  {
    Mosaic, 
    View,
    None,
  }

  private Mode mMode;

  /// <summary>
  /// Holds CPU snapshots, one per finished stroke plus the source image; whatever Current returns
  /// is what the display texture is reset to.
  /// </summary>
  private OperationHistory<Texture2D> mHistoryList;

  // private
  private Vector2 mCircleCenter;
  /// <summary>
  /// The texture the view shows and the mosaic shader samples; the scratch texture below exists so
  /// the shader never writes into the texture it is reading.
  /// </summary>
  private RenderTexture mRenderTextureDisplay;
  private RenderTexture mRenderTextureMosaic;
  private Material mMaterialMosaicType1;
  private Material mMaterialMosaicType2;

  private void Start()
  {
    // These hierarchy names must match the prefab; a failed Find returns null and the chained call
    // after it throws.
    Transform window = transform.Find("Window");
    Transform titleBar = window.Find("TitleBar");
    Transform content = window.Find("Content");
    Transform topBar = content.Find("TopBar");
    Transform bottomBar = content.Find("BottomBar");
    Transform view = content.Find("View");

    mObjectZoomBar = bottomBar.Find("ZoomBar").gameObject;
    mObjectRadiusBar = bottomBar.Find("RadiusBar").gameObject;
    mObjectSizeBar = bottomBar.Find("SizeBar").gameObject;

    mRectTransformBottomBar = bottomBar.GetComponent<RectTransform>();

    mImageView = view.GetComponent<FreeImageView>();
    // The view forwards pointer events here, but each handler acts only in Mosaic mode.
    mImageView.mOnDrag = OnDrag;
    mImageView.mOnPointerDown = OnPointerDown;
    mImageView.mOnPointerUp = OnPointerUp;

    mUICircle = view.Find("Circle").GetComponent<UICircle>();

    mSliderRadius = mObjectRadiusBar.transform.Find("Slider").GetComponent<Slider>();
    mSliderZoom = mObjectZoomBar.transform.Find("Slider").GetComponent<Slider>();
    mSliderSize = mObjectSizeBar.transform.Find("Slider").GetComponent<Slider>();
    mTextSize = mObjectSizeBar.transform.Find("Text").GetComponent<LanguageClient>();
    mTextRadius = mObjectRadiusBar.transform.Find("Text").GetComponent<LanguageClient>();
    mTextZoom = mObjectZoomBar.transform.Find("Text").GetComponent<LanguageClient>();

    mButtonClose = titleBar.Find("ButtonClose").GetComponent<Button>();
    mButtonReset = topBar.Find("ButtonReset").GetComponent<CustomButton>();
    mButtonUndo = topBar.Find("ButtonUndo").GetComponent<CustomButton>();
    mButtonRedo = topBar.Find("ButtonRedo").GetComponent<CustomButton>();
    mButtonOk = topBar.Find("ButtonOk").GetComponent<CustomButton>();
    mButtonView = topBar.Find("ButtonView").GetComponent<CustomButton>();
    mButtonMosaic = topBar.Find("ButtonMosaic").GetComponent<CustomButton>();

    mButtonClose.onClick.AddListener(OnButtonCancelPressed);
    mButtonReset.onClick.AddListener(OnButtonResetPressed);
    mButtonUndo.onClick.AddListener(OnButtonUndoPressed);
    mButtonRedo.onClick.AddListener(OnButtonRedoPressed);
    mButtonOk.onClick.AddListener(OnButtonOkPressed);
    mButtonView.onClick.AddListener(OnButtonViewPressed);
    mButtonMosaic.onClick.AddListener(OnButtonMosaicPressed);

    // Sets the mode and builds the history before SetTexture runs, because SetTexture uses both.
    mMode = Mode.None;
    mHistoryList = new OperationHistory<Texture2D>(5);

    mMaterialMosaicType1 = Resources.Load<Material>("SceneMosaic/MaterialMosaicType1");
    mMaterialMosaicType2 = Resources.Load<Material>("SceneMosaic/MaterialMosaicType2");

    SetTexture(App.Instance().mHistoryList.Current());
  }

  private void Update()
  {
    if (mMode == Mode.View)
    {
      // Compares at whole-percent precision so the slider is written only on a real change, e.g.
      // slider 1.004 and image 1.0 both round to 100 and nothing is written. A write fires the
      // zoom handler with the current scale, giving a zoom factor of 1 that leaves the position
      // unchanged.
      int uiImageScaleValue = Mathf.RoundToInt(mSliderZoom.value * 100f);
      int imageScaleValue = Mathf.RoundToInt(mImageView.GetImageScale() * 100f);
      if (uiImageScaleValue != imageScaleValue)
      {
        mSliderZoom.value = mImageView.GetImageScale();
      }
    }
    
    // Keeps the brush circle drawn at image scale, so its radius stays in image pixels at any
    // zoom.
    mUICircle.mGraphicScale = mImageView.GetImageScale();
  }

  private void SetTexture(Texture2D texture) 
  {
    // Both targets match the source size, so image coordinates carry over directly between the
    // source, the display and the scratch texture.
    mRenderTextureDisplay = new RenderTexture(texture.width, texture.height, 0, RenderTextureFormat.ARGB32);
    mRenderTextureMosaic = new RenderTexture(texture.width, texture.height, 0, RenderTextureFormat.ARGB32);

    mRenderTextureDisplay.DiscardContents();
    Graphics.Blit(texture, mRenderTextureDisplay);

    mImageView.SetImageTexture(mRenderTextureDisplay, 10f);
    
    // The source image becomes the base entry of the history.
    mHistoryList.Clear();
    mHistoryList.Add(texture);

    // setting
    mSliderRadius.onValueChanged.AddListener(OnSliderRadiusValueChanged);
    mSliderRadius.minValue = 5;
    // The radius ranges from 5 up to the longer side and starts at a quarter of the shorter side,
    // e.g. 800x600 gives a max of 800 and a start of 150. The listener is added first, so setting
    // the value also updates the label and shows the circle.
    mSliderRadius.maxValue = Mathf.Max(texture.width, texture.height);
    mSliderRadius.value = Mathf.Min(texture.width, texture.height) * 0.25f;

    mSliderZoom.minValue = mImageView.GetImageMinScale();
    mSliderZoom.maxValue = 10f;
    mSliderZoom.onValueChanged.AddListener(OnSliderZoomValueChanged);

    mSliderSize.minValue = 2;
    // The cell size is capped at a tenth of the shorter side, e.g. 60 for a 600-pixel side. The
    // listener is added before the value is set to 5 so the label is filled in.
    mSliderSize.maxValue = Mathf.Min(texture.width, texture.height) * 0.1f;
    mSliderSize.onValueChanged.AddListener(OnSliderSizeValueChanged);
    mSliderSize.value = 5;
    // setting
    
    OnButtonMosaicPressed();
    UpdateButtonStates();
  }

  private void OnButtonCancelPressed()
  {
    SceneManager.LoadScene("SceneMain");
  }

  private void OnButtonOkPressed()
  {
    // ReadPixels reads from RenderTexture.active, so the display is made active first and cleared
    // afterwards; RGB24 drops the alpha channel.
    RenderTexture.active = mRenderTextureDisplay;
    Texture2D saveTexture = new Texture2D(mRenderTextureDisplay.width, mRenderTextureDisplay.height, TextureFormat.RGB24, false);
    saveTexture.wrapMode = TextureWrapMode.Clamp;
    saveTexture.ReadPixels(new Rect(0, 0, mRenderTextureDisplay.width, mRenderTextureDisplay.height), 0, 0);
    saveTexture.Apply();
    RenderTexture.active = null;

    App.Instance().AddHistory(saveTexture);
    SceneManager.LoadScene("SceneMain");
  }

  private void OnButtonResetPressed()
  {
    // Each history move is followed by a blit of Current, because the display texture, not the
    // history, is what is shown and painted on.
    mHistoryList.Reset();
    
    mRenderTextureDisplay.DiscardContents();
    Graphics.Blit(mHistoryList.Current(), mRenderTextureDisplay);

    UpdateButtonStates();
  }

  private void OnButtonUndoPressed()
  {
    mHistoryList.Undo();
    
    mRenderTextureDisplay.DiscardContents();
    Graphics.Blit(mHistoryList.Current(), mRenderTextureDisplay);
    
    UpdateButtonStates();
  }

  private void OnButtonRedoPressed()
  {
    mHistoryList.Redo();
    
    mRenderTextureDisplay.DiscardContents();
    Graphics.Blit(mHistoryList.Current(), mRenderTextureDisplay);
    
    UpdateButtonStates();
  }

  private void OnButtonViewPressed()
  {
    // Skips the layout work when the mode is already active.
    if (mMode == Mode.View)
    {
      return;
    }
    mMode = Mode.View;

    OnToolModeChanged();
  }

  private void OnButtonMosaicPressed()
  {
    if (mMode == Mode.Mosaic)
    {
      return;
    }

    mMode = Mode.Mosaic;

    OnToolModeChanged();
  }

  private void OnSliderRadiusValueChanged(float value)
  {
    // Shows the circle centered in the view as a live preview of the brush size while the slider
    // moves.
    mTextRadius.SetStringFormatArgs((int)value);
    mUICircle.mRadius = value;
    mUICircle.mGraphicScale = mImageView.GetImageScale();
    mUICircle.ShowCircle(mImageView.mRectTransformView.rect.size * 0.5f);

  }

  private void OnSliderZoomValueChanged(float value)
  {
    mTextZoom.SetStringFormatArgs((int)(value * 100));

    // Zooms around the view center with newPos = center - (center - pos) * value / scale. For
    // example, center (400,300), pos (100,100), scale 1 and value 2 give (-200,-100), which keeps
    // the point under the center fixed.
    Vector2 position = mImageView.GetImagePosition();
    float scale = mImageView.GetImageScale();
    float zoomScale = value / scale;
    Vector2 center = mImageView.mRectTransformView.rect.size * 0.5f;

    mImageView.SetImageScale(value);
    mImageView.SetImagePosition(center - ((center - position) * zoomScale)) ;
    mImageView.UpateAdjust();
  }

  private void OnSliderSizeValueChanged(float value)
  {
    mTextSize.SetStringFormatArgs((int)value);
  }

  private void OnPointerDown(PointerEventData eventData)
  {
    if (mMode == Mode.Mosaic)
    {
      // The image-space position feeds the shader, and the view-space position places the circle
      // overlay.
      Vector2 mouse = mImageView.ScreenPositionToImagePosition(Input.mousePosition);
      Mosaic(mouse);

      Vector2 mouseLocal = mImageView.ScreenPositionToViewPosition(Input.mousePosition);
      mUICircle.ShowCircle(mouseLocal);
    }
  }

  /// <summary>
  /// A whole stroke (down plus drags) becomes one history entry, captured here on release with the
  /// same readback as OK.
  /// </summary>
  private void OnPointerUp(PointerEventData eventData)
  {
    if (mMode == Mode.Mosaic)
    {
      RenderTexture.active = mRenderTextureDisplay;
      Texture2D saveTexture = new Texture2D(mRenderTextureDisplay.width, mRenderTextureDisplay.height, TextureFormat.RGB24, false);
      saveTexture.wrapMode = TextureWrapMode.Clamp;
      saveTexture.ReadPixels(new Rect(0, 0, mRenderTextureDisplay.width, mRenderTextureDisplay.height), 0, 0);
      saveTexture.Apply();
      RenderTexture.active = null;

      mHistoryList.Add(saveTexture);
      UpdateButtonStates();

      mUICircle.HideCircle();
    }
  }

  private void OnDrag(PointerEventData eventData)
  {
    if (mMode == Mode.Mosaic)
    {
      Vector2 mouse = mImageView.ScreenPositionToImagePosition(Input.mousePosition);
      Mosaic(mouse);

      Vector2 mouseLocal = mImageView.ScreenPositionToViewPosition(Input.mousePosition);
      mUICircle.ShowCircle(mouseLocal);
    }
  }

  private void OnToolModeChanged()
  {
    mButtonMosaic.SetIsSelected(mMode == Mode.Mosaic);
    mButtonView.SetIsSelected(mMode == Mode.View);
    // Free panning and zooming are allowed only in View mode, so drags paint instead of moving the
    // image while in Mosaic mode.
    mImageView.mIsEnabledFreeView = (mMode == Mode.View);
    
    bool isActiveZoomBar = (mMode == Mode.View);
    bool isActiveRadiusBar = (mMode == Mode.Mosaic);
    bool isActiveSizeBar = (mMode == Mode.Mosaic);
    // SetActive is called only when the state differs.
    if (mObjectZoomBar.activeSelf != isActiveZoomBar)
    {
      mObjectZoomBar.SetActive(isActiveZoomBar);
    }
    if (mObjectRadiusBar.activeSelf != isActiveRadiusBar)
    {
      mObjectRadiusBar.SetActive(isActiveRadiusBar);
    }
    if (mObjectSizeBar.activeSelf != isActiveSizeBar)
    {
      mObjectSizeBar.SetActive(isActiveSizeBar);
    }

    // The bottom bar is 54 high with one slider (zoom) and 108 with two (radius and size). The
    // view is inset by the bottom bar's height below and by 64 at the top.
    float viewTop = 64f;
    float viewBottom = 54f;
    if (mMode == Mode.Mosaic)
    {
      viewBottom = 108f;
    }
    
    mImageView.mRectTransformView.offsetMin = new Vector2(0, viewBottom);
    mImageView.mRectTransformView.offsetMax = new Vector2(0, -viewTop);
    mRectTransformBottomBar.sizeDelta = new Vector2(mRectTransformBottomBar.sizeDelta.x, viewBottom);

    mUICircle.HideCircle();
  }

  private void UpdateButtonStates()
  {
    bool isEnabledRedo = mHistoryList.CanRedo();
    bool isEnabledUndo = mHistoryList.CanUndo();
    bool isEnabledReset = mHistoryList.CanReset();
    // OK is enabled only when the history pointer is above 0, so it stays off while the current
    // entry is the base at pointer 0.
    bool isEnabledOk = (mHistoryList.GetCurrentPointer() > 0);

    if (mButtonUndo.interactable != isEnabledUndo)
    {
      mButtonUndo.interactable = isEnabledUndo;
    }

    if (mButtonRedo.interactable != isEnabledRedo)
    {
      mButtonRedo.interactable = isEnabledRedo;
    }
    
    if (mButtonReset.interactable != isEnabledReset)
    {
      mButtonReset.interactable = isEnabledReset;
    }

    if (mButtonOk.interactable != isEnabledOk)
    {
      mButtonOk.interactable = isEnabledOk;
    }
  }

  private void Mosaic(Vector2 mouse)
  {
    // The center is in image pixels, and the radius and cell size come straight from the sliders.
    // The shader samples the display through uMainTexture.
    mMaterialMosaicType2.SetVector("uCenter", mouse);
    mMaterialMosaicType2.SetFloat("uRadius", mSliderRadius.value);
    mMaterialMosaicType2.SetFloat("uMosaicSize", mSliderSize.value);
    mMaterialMosaicType2.SetTexture("uMainTexture", mRenderTextureDisplay);
    
    mRenderTextureMosaic.DiscardContents();
    // With a null source, the material alone renders across the whole scratch target. The result
    // is then copied back, so repeated calls during a drag build on the already pixelated display.
    Graphics.Blit(null, mRenderTextureMosaic, mMaterialMosaicType2);
    
    mRenderTextureDisplay.DiscardContents();
    Graphics.Blit(mRenderTextureMosaic, mRenderTextureDisplay);
  }
}
