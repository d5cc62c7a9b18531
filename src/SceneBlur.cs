/*
 * Runs a brush-style blur editor on the image that App's history currently holds. Start finds the
 * UI under Window, loads three materials and calls SetTexture, which copies the image into a
 * display RenderTexture and enters Blur mode. In Blur mode a pointer down or drag blurs a circle
 * under the pointer straight into that RenderTexture, and pointer up snapshots it into a local
 * history that undo, redo and reset reblit from. View mode enables free pan and zoom instead. Ok
 * reads the display back into a Texture2D, adds it to App's history and loads SceneMain; Cancel
 * loads SceneMain without saving.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SceneBlur : MonoBehaviour
{
  /// <summary>
  /// The mode starts as None so the OnButtonBlurPressed call at the end of SetTexture is not cut
  /// short by its same-mode early return.
  /// </summary>
  private enum Mode
  {
    Blur,
    View,
    None,
  }
  private FreeImageView mImageView;
  private UIGraphic mUIGraphic;
  private RectTransform mRectTransformBottomBar;
  private Button mButtonClose;
  private CustomButton mButtonUndo;
  private CustomButton mButtonRedo;
  private CustomButton mButtonReset;
  private CustomButton mButtonOk;
  private CustomButton mButtonBlur;
  private CustomButton mButtonView;
  private Slider mSliderRadius;
  private Slider mSliderBlur;
  private Slider mSliderZoom;
  private LanguageClient mTextRadius;
  private LanguageClient mTextBlur;
  private LanguageClient mTextZoom;
  private Material mMaterialBlur;
  private Material mMaterialCopy;
  private Material mMaterialCombine;
  /// <summary>
  /// Working canvas: blur strokes are written into it in place, and undo, redo and reset overwrite
  /// it with a history texture.
  /// </summary>
  private RenderTexture mRenderTextureDisplay;
  private Texture2D mTextureOriginal;
  /// <summary>
  /// Circle centre in view coordinates, written by ShowCircle and read by GenerateMesh.
  /// </summary>
  private Vector2 mCircleCenter;
  private Mode mMode;
  /// <summary>
  /// Snapshot history for this editing session; SetTexture seeds it with the incoming texture, and
  /// each finished stroke adds one entry.
  /// </summary>
  private OperationHistory<Texture2D> mHistoryList;

  // Use this for initialization
  void Start()
  {
    // Children are looked up by name, so a renamed object makes Find return null and a later call
    // in Start throws.
    Transform rootWindow = transform.Find("Window");
    Transform rootTitleBar = rootWindow.Find("TitleBar");
    Transform rootContent = rootWindow.Find("Content");
    Transform rootContentTopBar = rootContent.Find("TopBar");
    Transform rootContentBottomBar = rootContent.Find("BottomBar");
    Transform rootContentView = rootContent.Find("View");
    mRectTransformBottomBar = rootContentBottomBar.GetComponent<RectTransform>();
    mImageView = rootContentView.GetComponent<FreeImageView>();
    // The view forwards its pointer events here; each of these handlers acts only in Blur mode.
    mImageView.mOnDrag = OnDrag;
    mImageView.mOnPointerDown = OnPointerDown;
    mImageView.mOnPointerUp = OnPointerUp;
    mUIGraphic = rootContentView.Find("Circle").GetComponent<UIGraphic>();
    // The outline mesh comes from GenerateMesh each time the graphic's vertices are marked dirty.
    mUIGraphic.mGenerateMeshFunction = GenerateMesh;
    mButtonClose = rootTitleBar.Find("ButtonClose").GetComponent<Button>();
    mButtonReset = rootContentTopBar.Find("ButtonReset").GetComponent<CustomButton>();
    mButtonUndo = rootContentTopBar.Find("ButtonUndo").GetComponent<CustomButton>();
    mButtonRedo = rootContentTopBar.Find("ButtonRedo").GetComponent<CustomButton>();
    mButtonOk = rootContentTopBar.Find("ButtonOk").GetComponent<CustomButton>();
    mButtonBlur = rootContentTopBar.Find("ButtonBlur").GetComponent<CustomButton>();
    mButtonView = rootContentTopBar.Find("ButtonView").GetComponent<CustomButton>();
    mButtonClose.onClick.AddListener(OnButtonCancelPressed);
    mButtonReset.onClick.AddListener(OnButtonResetPressed);
    mButtonUndo.onClick.AddListener(OnButtonUndoPressed);
    mButtonRedo.onClick.AddListener(OnButtonRedoPressed);
    mButtonOk.onClick.AddListener(OnButtonOkPressed);
    mButtonBlur.onClick.AddListener(OnButtonBlurPressed);
    mButtonView.onClick.AddListener(OnButtonViewPressed);
    mSliderRadius = rootContentBottomBar.Find("RadiusBar").Find("Slider").GetComponent<Slider>();
    mSliderBlur = rootContentBottomBar.Find("BlurBar").Find("Slider").GetComponent<Slider>();
    mSliderZoom = rootContentBottomBar.Find("ZoomBar").Find("Slider").GetComponent<Slider>();
    mTextRadius = rootContentBottomBar.Find("RadiusBar").Find("Text").GetComponent<LanguageClient>();
    mTextBlur = rootContentBottomBar.Find("BlurBar").Find("Text").GetComponent<LanguageClient>();
    mTextZoom = rootContentBottomBar.Find("ZoomBar").Find("Text").GetComponent<LanguageClient>();
    mMaterialCopy = Resources.Load<Material>("SceneBlur/SceneBlur_Copy");
    mMaterialCombine = Resources.Load<Material>("SceneBlur/SceneBlur_Combine");
    mMaterialBlur = Resources.Load<Material>("SceneBlur/SceneBlur_RapidBlur");
    mMode = Mode.None;
    mHistoryList = new OperationHistory<Texture2D>(3);
    SetTexture(App.Instance().mHistoryList.Current());
  }
  private void Update()
  {
    // Keeps the zoom slider in step with zooming done by the view, comparing at whole-percent
    // resolution: a slider at 1.234 and an image scale of 1.2349 both round to 123, so nothing is
    // written. A write fires OnSliderZoomValueChanged with a value equal to the current scale, so
    // changeScale is 1 and the position stays put.
    if (mMode == Mode.View)
    {
      int sliderScale = Mathf.RoundToInt(mSliderZoom.value * 100.0f);
      int imageScale = Mathf.RoundToInt(mImageView.GetImageScale() * 100.0f);
      if (sliderScale != imageScale)
      {
        mSliderZoom.value = mImageView.GetImageScale();
      }
    }
  }
  private void SetTexture(Texture2D texture)
  {
    mTextureOriginal = texture;
    // Sized to the source with no depth buffer; this is the texture the view shows and the strokes
    // paint on.
    mRenderTextureDisplay = new RenderTexture(texture.width, texture.height, 0, RenderTextureFormat.ARGB32);
    mRenderTextureDisplay.DiscardContents();
    Graphics.Blit(texture, mRenderTextureDisplay);
    mImageView.SetImageTexture(mRenderTextureDisplay, 30.0f);
    // The local history restarts with the incoming texture as its only entry.
    mHistoryList.Clear();
    mHistoryList.Add(texture);
    // Listeners are added before the values are set so the labels update at once: moving the blur
    // slider to 0.7 shows 70.
    mSliderBlur.onValueChanged.AddListener(OnSliderBlurValueChanged);
    mSliderBlur.minValue = 0.0f;
    mSliderBlur.maxValue = 1.0f;
    mSliderBlur.value = 0.7f;
    mSliderZoom.minValue = mImageView.GetImageMinScale();
    mSliderZoom.maxValue = 10.0f;
    mSliderZoom.onValueChanged.AddListener(OnSliderZoomValueChanged);
    mSliderRadius.onValueChanged.AddListener(OnSliderRadiusValueChanged);
    mSliderRadius.minValue = 5.0f;
    // Radius is in image pixels, from 5 up to the longer side, starting at a quarter of the
    // shorter side: an 800x600 image starts at 150. Setting it fires OnSliderRadiusValueChanged,
    // which shows the circle in the middle of the view.
    mSliderRadius.maxValue = Mathf.Max(texture.width, texture.height);
    mSliderRadius.value = Mathf.Min(texture.width, texture.height) * 0.25f;
    // Entering Blur mode runs OnToolModeChanged, which hides the circle the radius change just
    // showed.
    OnButtonBlurPressed();
  }
  public void OnButtonCancelPressed()
  {
    SceneManager.LoadScene("SceneMain");
  }
  public void OnButtonOkPressed()
  {
    // ReadPixels copies from the active RenderTexture, so the display is made active for the read
    // and the active target is cleared afterwards.
    RenderTexture.active = mRenderTextureDisplay;
    Texture2D textureCopy = new Texture2D(mRenderTextureDisplay.width, mRenderTextureDisplay.height, TextureFormat.ARGB32, false);
    textureCopy.wrapMode = TextureWrapMode.Clamp;
    textureCopy.ReadPixels(new Rect(0, 0, mRenderTextureDisplay.width, mRenderTextureDisplay.height), 0, 0);
    textureCopy.Apply();
    RenderTexture.active = null;
    App.Instance().AddHistory(textureCopy);
    SceneManager.LoadScene("SceneMain");
  }
  public void OnButtonResetPressed()
  {
    // After the history is reset, its current entry is copied onto the canvas in Blur or View
    // mode; in None nothing is redrawn.
    mHistoryList.Reset();
    if (mMode == Mode.Blur)
    {
      mRenderTextureDisplay.DiscardContents();
      Graphics.Blit(mHistoryList.Current(), mRenderTextureDisplay);
    }
    if (mMode == Mode.View)
    {
      mRenderTextureDisplay.DiscardContents();
      Graphics.Blit(mHistoryList.Current(), mRenderTextureDisplay);
    }
    UpdateUIStates();
  }
  public void OnButtonUndoPressed()
  {
    // The canvas is overwritten with whatever entry the history now points at, then undo, redo and
    // Ok availability is refreshed.
    mHistoryList.Undo();
    mRenderTextureDisplay.DiscardContents();
    Graphics.Blit(mHistoryList.Current(), mRenderTextureDisplay);
    UpdateUIStates();
  }
  public void OnButtonRedoPressed()
  {
    mHistoryList.Redo();
    mRenderTextureDisplay.DiscardContents();
    Graphics.Blit(mHistoryList.Current(), mRenderTextureDisplay);
    UpdateUIStates();
  }
  public void OnButtonBlurPressed()
  {
    // Pressing the already selected tool does nothing, so layout and buttons are not reapplied.
    if (mMode == Mode.Blur)
    {
      return;
    }
    mMode = Mode.Blur;
    OnToolModeChanged();
    UpdateUIStates();
  }
  public void OnButtonViewPressed()
  {
    if (mMode == Mode.View)
    {
      return;
    }
    mMode = Mode.View;
    OnToolModeChanged();
    UpdateUIStates();
  }
  public void OnSliderRadiusValueChanged(float value)
  {
    mTextRadius.SetStringFormatArgs((int)value);
    // The brush outline is drawn at the centre of the view so its size can be judged while the
    // slider moves.
    ShowCircle(mImageView.mRectTransformView.rect.size * 0.5f);
  }
  public void OnSliderBlurValueChanged(float value)
  {
    mTextBlur.SetStringFormatArgs((int)(value * 100.0f));
  }
  public void OnSliderZoomValueChanged(float value)
  {
    mTextZoom.SetStringFormatArgs((int)(value * 100.0f));
    Vector2 position = mImageView.GetImagePosition();
    float oldScale = mImageView.GetImageScale();
    // Scale ratio used to keep the view centre fixed: a point at distance d from the centre moves
    // to d times changeScale.
    float changeScale = value / oldScale;
    // Example: centre (400,300), position (100,100), scale 1 to 2 gives changeScale 2 and position
    // (-200,-100); the image point under the centre is (300,200) before and (600,400)/2 =
    // (300,200) after.
    Vector2 center = mImageView.mRectTransformView.rect.size * 0.5f;
    mImageView.SetImageScale(value);
    mImageView.SetImagePosition(center - (center - position) * changeScale);
    mImageView.UpateAdjust();
  }
  public void OnPointerDown(PointerEventData eventData)
  {
    if (mMode == Mode.Blur)
    {
      // Positions come from Input.mousePosition, not eventData; the blur works in image pixels
      // with the canvas as both source and destination.
      Vector2 imagePosition = mImageView.ScreenPositionToImagePosition(Input.mousePosition);
      Blur(imagePosition, mSliderRadius.value, mRenderTextureDisplay, mRenderTextureDisplay, mSliderBlur.value);
      Vector2 viewPosition = mImageView.ScreenPositionToViewPosition(Input.mousePosition);
      // The outline follows the pointer in view coordinates.
      ShowCircle(viewPosition);
    }
  }
  public void OnPointerUp(PointerEventData eventData)
  {
    if (mMode == Mode.Blur)
    {
      // A whole stroke, the press plus every drag, becomes one history entry: the canvas is read
      // back into a new Texture2D here.
      RenderTexture.active = mRenderTextureDisplay;
      Texture2D textureCopy = new Texture2D(mRenderTextureDisplay.width, mRenderTextureDisplay.height, TextureFormat.ARGB32, false);
      textureCopy.wrapMode = TextureWrapMode.Clamp;
      textureCopy.ReadPixels(new Rect(0, 0, mRenderTextureDisplay.width, mRenderTextureDisplay.height), 0, 0);
      textureCopy.Apply();
      RenderTexture.active = null;
      mHistoryList.Add(textureCopy);
      UpdateUIStates();
      HideCircle();
    }
  }
  public void OnDrag(PointerEventData eventData)
  {
    if (mMode == Mode.Blur)
    {
      Vector2 imagePosition = mImageView.ScreenPositionToImagePosition(Input.mousePosition);
      Blur(imagePosition, mSliderRadius.value, mRenderTextureDisplay, mRenderTextureDisplay, mSliderBlur.value);
      Vector2 viewPosition = mImageView.ScreenPositionToViewPosition(Input.mousePosition);
      ShowCircle(viewPosition);
    }
  }
  private void OnToolModeChanged()
  {
    mButtonBlur.SetIsSelected(mMode == Mode.Blur);
    mButtonView.SetIsSelected(mMode == Mode.View);
    mImageView.mIsEnabledFreeView = mMode == Mode.View;
    bool showBlurBar = mMode == Mode.Blur;
    bool showRadiusBar = mMode == Mode.Blur;
    bool showZoomBar = mMode == Mode.View;
    // Each bar is the slider's parent; activeSelf is checked first so SetActive runs only on a
    // change.
    if (mSliderBlur.transform.parent.gameObject.activeSelf != showBlurBar)
    {
      mSliderBlur.transform.parent.gameObject.SetActive(showBlurBar);
    }
    if (mSliderRadius.transform.parent.gameObject.activeSelf != showRadiusBar)
    {
      mSliderRadius.transform.parent.gameObject.SetActive(showRadiusBar);
    }
    if (mSliderZoom.transform.parent.gameObject.activeSelf != showZoomBar)
    {
      mSliderZoom.transform.parent.gameObject.SetActive(showZoomBar);
    }
    // Switching tools hides the brush outline.
    if (mUIGraphic.gameObject.activeSelf)
    {
      mUIGraphic.gameObject.SetActive(false);
    }
    // The view is inset 64 from the top and by the footer height from the bottom; the footer is
    // 108 in Blur mode, which shows the radius and blur bars, and 54 otherwise, and the bottom bar
    // is resized to match.
    float headHeight = 64.0f;
    float footHeight = 54.0f;
    if (mMode == Mode.Blur)
    {
      footHeight = 108.0f;
    }
    mImageView.mRectTransformView.offsetMin = new Vector2(0.0f, footHeight);
    mImageView.mRectTransformView.offsetMax = new Vector2(0.0f, -headHeight);
    mRectTransformBottomBar.sizeDelta = new Vector2(mRectTransformBottomBar.sizeDelta.x, footHeight);
  }
  private void UpdateUIStates()
  {
    bool canRedo = mHistoryList.CanRedo();
    bool canUndo = mHistoryList.CanUndo();
    bool canOk = false;
    // Ok is enabled only in Blur mode and only when the history pointer is above 0.
    if (mMode == Mode.Blur && mHistoryList.GetCurrentPointer() > 0)
    {
      canOk = true;
    }
    if (mButtonUndo.interactable != canUndo)
    {
      mButtonUndo.interactable = canUndo;
    }
    if (mButtonRedo.interactable != canRedo)
    {
      mButtonRedo.interactable = canRedo;
    }
    if (mButtonOk.interactable != canOk)
    {
      mButtonOk.interactable = canOk;
    }
  }
  /// <summary>
  /// Builds the brush outline as 30 red line segments of width 1. The loop runs to i == pointCount
  /// so the last point, at angle 2π, meets the first and closes the ring. The radius is converted
  /// from image pixels to view units by the image scale: 150 at scale 0.5 draws 75.
  /// </summary>
  private void GenerateMesh(UnityEngine.UI.VertexHelper vertexHelper)
  {
    vertexHelper.Clear();
    float scale = mImageView.GetImageScale();
    float radius = mSliderRadius.value * scale;
    int pointCount = 30;
    float width = 1.0f;
    float angleStep = 2.0f * Mathf.PI / pointCount;
    Vector2 oldPosition = new Vector2();
    for (int i = 0; i <= pointCount; i++)
    {
      float x = Mathf.Cos(angleStep * i) * radius;
      float y = Mathf.Sin(angleStep * i) * radius;
      Vector2 newPosition = mCircleCenter + new Vector2(x, y);
      if (i > 0)
      {
        UIGraphic.AddLine(vertexHelper, oldPosition, newPosition, Color.red, width);
      }
      oldPosition = newPosition;
    }
  }
  private void ShowCircle(Vector2 position)
  {
    mCircleCenter = position;
    // Marking the vertices dirty makes the graphic rebuild through GenerateMesh with the new
    // centre.
    mUIGraphic.SetVerticesDirty();
    if (mUIGraphic.gameObject.activeSelf == false)
    {
      mUIGraphic.gameObject.SetActive(true);
    }
  }
  private void HideCircle()
  {
    if (mUIGraphic.gameObject.activeSelf)
    {
      mUIGraphic.gameObject.SetActive(false);
    }
  }
  /// <summary>
  /// Blurs the square around position, clamped to the texture, and merges it back into the canvas.
  /// Example on 800x600 with position (50,300) and radius 100: x0 0, x1 150, y0 200, y1 400, so w
  /// 151 and h 201, and the UV rect is (0, 0.333, 0.189, 0.335). A side under 8 pixels skips the
  /// stroke.
  /// </summary>
  private void Blur(Vector2 position, float radius, Texture textureSrc, RenderTexture textureDst, float blurValue)
  {
    float textureMinSize = 8.0f;
    int x0 = (int)Mathf.Max(position.x - radius, 0);
    int x1 = (int)Mathf.Min(position.x + radius, textureSrc.width - 1);
    int y0 = (int)Mathf.Max(position.y - radius, 0);
    int y1 = (int)Mathf.Min(position.y + radius, textureSrc.height - 1);
    int w = x1 - x0 + 1;
    int h = y1 - y0 + 1;
    if (w < textureMinSize || h < textureMinSize)
    {
      return;
    }
    Vector4 uvRectSrc = new Vector4(x0 / (float)textureSrc.width, y0 / (float)textureSrc.height, w / (float)textureSrc.width, h / (float)textureSrc.height);
    mMaterialCopy.SetTexture("uTextureSrc", textureSrc);
    mMaterialCopy.SetVector("uRectSrc", uvRectSrc);
    // The mask and blur textures are region-sized while the combine target is full canvas size;
    // all three come from the temporary pool and are released at the end.
    RenderTexture textureMask = RenderTexture.GetTemporary(w, h, 0, RenderTextureFormat.ARGB32);
    RenderTexture textureBlurSrc = RenderTexture.GetTemporary(w, h, 0, RenderTextureFormat.ARGB32);
    RenderTexture textureCombine = RenderTexture.GetTemporary(textureSrc.width, textureSrc.height, 0, RenderTextureFormat.ARGB32);
    textureMask.filterMode = FilterMode.Bilinear;
    textureMask.wrapMode = TextureWrapMode.Clamp;
    textureBlurSrc.filterMode = FilterMode.Bilinear;
    textureBlurSrc.wrapMode = TextureWrapMode.Clamp;
    textureCombine.filterMode = FilterMode.Bilinear;
    textureCombine.wrapMode = TextureWrapMode.Clamp;
    textureMask.DiscardContents();
    // Copy pass: crops the region of textureSrc given by uRectSrc into the mask texture.
    Graphics.Blit(null, textureMask, mMaterialCopy);
    // Blurs the crop with the three-argument overload below.
    Blur(textureMask, textureBlurSrc, blurValue);
    mMaterialCombine.SetTexture("uTextureBlur", textureBlurSrc);
    // The combine pass reads the blurred crop and the current canvas, along with the crop's UV
    // rect and the brush centre and radius in image pixels.
    mMaterialCombine.SetTexture("uTextureDst", mRenderTextureDisplay);
    mMaterialCombine.SetVector("uRectDst", uvRectSrc);
    mMaterialCombine.SetVector("uCenter", position);
    mMaterialCombine.SetFloat("uRadius", radius);
    textureCombine.DiscardContents();
    // It renders into a separate full-size texture that is then copied onto the canvas, so the
    // pass never writes to the canvas it samples.
    Graphics.Blit(null, textureCombine, mMaterialCombine);
    mRenderTextureDisplay.DiscardContents();
    Graphics.Blit(textureCombine, mRenderTextureDisplay);
    RenderTexture.ReleaseTemporary(textureMask);
    RenderTexture.ReleaseTemporary(textureBlurSrc);
    RenderTexture.ReleaseTemporary(textureCombine);
  }
  /// <summary>
  /// Downscales, blurs and rescales textureSrc into textureDst; a higher blurValue means a smaller
  /// working size and a wider sample offset. The scale is 1 - blurValue, floored so neither side
  /// drops under 8 pixels: for 151x201 at 0.7, scale is max(0.3, 8/151 = 0.053) = 0.3, giving
  /// 45x60; at 1.0 it gives 8x10.
  /// </summary>
  private void Blur(Texture textureSrc, RenderTexture textureDst, float blurValue)
  {
    float textureMinSize = 8.0f;
    float scaleMinX = textureMinSize / textureSrc.width;
    float scaleMinY = textureMinSize / textureSrc.height;
    float scaleMin = Mathf.Max(scaleMinX, scaleMinY);
    float scale = Mathf.Max(1.0f - blurValue, scaleMin);
    int w = (int)(textureSrc.width * scale);
    int h = (int)(textureSrc.height * scale);
    RenderTexture textureFirst = RenderTexture.GetTemporary(w, h, 0, RenderTextureFormat.ARGB32);
    RenderTexture textureSecond = RenderTexture.GetTemporary(w, h, 0, RenderTextureFormat.ARGB32);
    textureFirst.filterMode = FilterMode.Bilinear;
    textureFirst.wrapMode = TextureWrapMode.Clamp;
    textureSecond.filterMode = FilterMode.Bilinear;
    textureSecond.wrapMode = TextureWrapMode.Clamp;
    mMaterialBlur.SetTexture("uTexture", textureSrc);
    textureFirst.DiscardContents();
    // Pass 0 draws the source into the smaller working texture.
    Graphics.Blit(null, textureFirst, mMaterialBlur, 0);
    // At blurValue 0 there are no iterations and the scale is 1, so only pass 0 runs at full size;
    // otherwise passes 1 and 2 ping-pong twice between the temporaries with offset blurValue * 2,
    // which is 1.4 at 0.7.
    int iterationCount = blurValue <= 0 ? 0 : 2;
    mMaterialBlur.SetFloat("uSamplerOffset", blurValue * 2);
    for (int i = 0; i < iterationCount; i++)
    {
      mMaterialBlur.SetTexture("uTexture", textureFirst);
      textureSecond.DiscardContents();
      Graphics.Blit(null, textureSecond, mMaterialBlur, 1);
      mMaterialBlur.SetTexture("uTexture", textureSecond);
      textureFirst.DiscardContents();
      Graphics.Blit(null, textureFirst, mMaterialBlur, 2);
    }
    textureDst.DiscardContents();
    // The final blit stretches the small result back to textureDst's size, sampling it bilinearly.
    Graphics.Blit(textureFirst, textureDst);
    RenderTexture.ReleaseTemporary(textureSecond);
    RenderTexture.ReleaseTemporary(textureFirst);
  }
}
