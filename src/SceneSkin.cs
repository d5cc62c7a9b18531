/*
 * Unity scene controller that lets the user paint a feathered selection mask over an image and
 * apply a dermabrasion or whitening filter only inside that mask. Start looks up the UI children,
 * wires the buttons and view callbacks, and then calls SetTexture with the app's current image.
 * SetTexture creates three render textures the same size as that image, for the mask, a scratch
 * copy and the display, and sets up the sliders. Pointer input in the add and remove modes stamps
 * circles into the mask. Run sends a copy of the current pixels to a background thread, and its
 * result is blended through the mask and pushed onto a local history that undo, redo and reset
 * replay into the display texture.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SceneSkin : MonoBehaviour
{
    /// <summary>
    /// AddArea is pinned to 0 and the rest follow in order. None is only the starting value, so the
    /// first OnButtonAddAreaPressed in SetTexture is not skipped by its same-mode guard.
    /// </summary>
    private enum Mode
    {
        AddArea = 0,
        RemoveArea,
        Dermabrasion,
        Whitening,
        View,
        None,
    };

    private FreeImageView mImageView = null;
    private UICircle mUICircle = null;
    private RawImage mMask = null;

    private RectTransform mRectTransformBottomBar;
    private GameObject mObjectZoomBar;
    private GameObject mObjectRadiusBar;
    private GameObject mObjectFeatherBar;
    private GameObject mObjectDermabrasionBar;
    private GameObject mObjectWhiteningBar;

    private Button mButtonClose = null;
    private CustomButton mButtonUndo = null;
    private CustomButton mButtonRedo = null;
    private CustomButton mButtonReset = null;
    private CustomButton mButtonOk = null;
    private CustomButton mButtonAddArea = null;
    private CustomButton mButtonRemoveArea = null;
    private CustomButton mButtonDermabrasion = null;
    private CustomButton mButtonWhitening = null;
    private CustomButton mButtonRun = null;
    private CustomButton mButtonView = null;

    private Slider mSliderRadius = null;
    private Slider mSliderZoom = null;
    private Slider mSliderFeather = null;
    private Slider mSliderDermabrasion = null;
    private Slider mSliderWhitening = null;

    private LanguageClient mTextDermabrasion = null;
    private LanguageClient mTextWhitening = null;
    private LanguageClient mTextRadius = null;
    private LanguageClient mTextZoom = null;
    private LanguageClient mTextFeather = null;

    private Mode mMode = Mode.None;
    /// <summary>
    /// Local edit history for this scene. It is separate from App's history, which only receives a
    /// result when Ok is pressed.
    /// </summary>
    private OperationHistory<Texture2D> mHistoryList = null;

    private Material mMaterialMask = null;
    private Material mMaterialCombineMaskImage = null;
    private Texture2D mTextureOriginal = null;

    private RenderTexture mRenderTextureMask = null;
    private RenderTexture mRenderTextureMaskTemp = null;
    private RenderTexture mRenderTextureDisplay = null;

    private DialogProgress mDialogProgress = null;

    // thread
    private SkinBeautyThread mThread = null;

    // Use this for initialization
    private void Start()
    {
        Transform tempWindow = transform.Find("Window");
        Transform tempTitleBar = tempWindow.Find("TitleBar");
        Transform tempContent = tempWindow.Find("Content");
        Transform tempDialogProgress = tempWindow.Find("DialogProgress");

        Transform tempTopBar = tempContent.Find("TopBar");
        Transform tempBottomBar = tempContent.Find("BottomBar");
        Transform tempView = tempContent.Find("View");

        mRectTransformBottomBar = tempBottomBar.GetComponent<RectTransform>();

        mDialogProgress = tempDialogProgress.GetComponent<DialogProgress>();
        mImageView = tempView.GetComponent<FreeImageView>();
        // The image view reports pointer events back here. Free viewing starts off, and
        // OnToolModeChanged later turns it on only in View mode.
        mImageView.mOnDrag = OnDrag;
        mImageView.mOnPointerDown = OnPointerDown;
        mImageView.mOnPointerUp = OnPointerUp;
        mImageView.mIsEnabledFreeView = false;

        mMask = tempView.Find("Image").Find("Mask").GetComponent<RawImage>();
        mUICircle = tempView.Find("Circle").GetComponent<UICircle>();

        mObjectFeatherBar = tempBottomBar.Find("FeatherBar").gameObject;
        mObjectZoomBar = tempBottomBar.Find("ZoomBar").gameObject;
        mObjectRadiusBar = tempBottomBar.Find("RadiusBar").gameObject;
        mObjectDermabrasionBar = tempBottomBar.Find("DermabrasionBar").gameObject;
        mObjectWhiteningBar = tempBottomBar.Find("WhiteningBar").gameObject;

        mSliderRadius = mObjectRadiusBar.transform.Find("Slider").GetComponent<Slider>();
        mSliderFeather = mObjectFeatherBar.transform.Find("Slider").GetComponent<Slider>();
        mSliderZoom = mObjectZoomBar.transform.Find("Slider").GetComponent<Slider>();
        mSliderDermabrasion = mObjectDermabrasionBar.transform.Find("Slider").GetComponent<Slider>();
        mSliderWhitening = mObjectWhiteningBar.transform.Find("Slider").GetComponent<Slider>();

        mTextRadius = mObjectRadiusBar.transform.Find("Text").GetComponent<LanguageClient>();
        mTextFeather = mObjectFeatherBar.transform.Find("Text").GetComponent<LanguageClient>();
        mTextZoom = mObjectZoomBar.transform.Find("Text").GetComponent<LanguageClient>();
        mTextDermabrasion = mObjectDermabrasionBar.transform.Find("Text").GetComponent<LanguageClient>();
        mTextWhitening = mObjectWhiteningBar.transform.Find("Text").GetComponent<LanguageClient>();

        mButtonClose = tempTitleBar.Find("ButtonClose").GetComponent<Button>();
        mButtonReset = tempTopBar.Find("ButtonReset").GetComponent<CustomButton>();
        mButtonUndo = tempTopBar.Find("ButtonUndo").GetComponent<CustomButton>();
        mButtonRedo = tempTopBar.Find("ButtonRedo").GetComponent<CustomButton>();
        mButtonOk = tempTopBar.Find("ButtonOk").GetComponent<CustomButton>();
        mButtonAddArea = tempTopBar.Find("ButtonAddArea").GetComponent<CustomButton>();
        mButtonRemoveArea = tempTopBar.Find("ButtonRemoveArea").GetComponent<CustomButton>();
        mButtonDermabrasion = tempTopBar.Find("ButtonDermabrasion").GetComponent<CustomButton>();
        mButtonWhitening = tempTopBar.Find("ButtonWhitening").GetComponent<CustomButton>();
        mButtonRun = tempTopBar.Find("ButtonRun").GetComponent<CustomButton>();
        mButtonView = tempTopBar.Find("ButtonView").GetComponent<CustomButton>();

        mButtonClose.onClick.AddListener(OnButtonCancelPressed);
        mButtonReset.onClick.AddListener(OnButtonResetPressed);
        mButtonUndo.onClick.AddListener(OnButtonUndoPressed);
        mButtonRedo.onClick.AddListener(OnButtonRedoPressed);
        mButtonOk.onClick.AddListener(OnButtonOkPressed);
        mButtonAddArea.onClick.AddListener(OnButtonAddAreaPressed);
        mButtonRemoveArea.onClick.AddListener(OnButtonRemoveAreaPressed);
        mButtonDermabrasion.onClick.AddListener(OnButtonDermabrasionPressed);
        mButtonWhitening.onClick.AddListener(OnButtonWhiteningPressed);
        mButtonRun.onClick.AddListener(OnButtonRunPressed);
        mButtonView.onClick.AddListener(OnButtonViewPressed);

        // Starts empty. SetTexture puts the source image in as its first entry.
        mHistoryList = new OperationHistory<Texture2D>(5);
        mMode = Mode.None;
        // The mask material stamps a circle into the mask, and the combine material blends the
        // before and after images through that mask.
        mMaterialMask = Resources.Load<Material>("SceneSkin/SceneSkin_Mask");
        mMaterialCombineMaskImage = Resources.Load<Material>("SceneSkin/SceneSkin_MaskCombine");
        
        // Must come after all the lookups above, because SetTexture uses the sliders, the image
        // view, the mask image and the history.
        SetTexture(App.Instance().mHistoryList.Current());
    }

    // Update is called once per frame
    private void Update()
    {
        // In View mode the user can change the scale directly in the view, so the zoom slider is
        // pulled back in step with it. Percentages are compared after rounding so that tiny float
        // differences do not rewrite the slider, and so fire its listener, every frame. For
        // example, a slider value of 1.004 and a scale of 1.0 both give 100, so no write happens.
        if (mMode == Mode.View)
        {
            int tempSliderPercent = Mathf.RoundToInt(mSliderZoom.value * 100);
            int tempImagePercent = Mathf.RoundToInt(mImageView.GetImageScale() * 100);

            if (tempSliderPercent != tempImagePercent)
            {
                mSliderZoom.value = mImageView.GetImageScale();
            }
        }

        // Keeps the brush circle drawn at the same scale as the image.
        mUICircle.mGraphicScale = mImageView.GetImageScale();
    }

    private void SetTexture(Texture2D texture)
    {
        // All three are ARGB32 with no depth buffer. The temp texture exists because the mask pass
        // reads the current mask while producing the new one.
        mRenderTextureMask = new RenderTexture(texture.width, texture.height, 0, RenderTextureFormat.ARGB32);
        mRenderTextureMaskTemp = new RenderTexture(texture.width, texture.height, 0, RenderTextureFormat.ARGB32);
        mRenderTextureDisplay = new RenderTexture(texture.width, texture.height, 0, RenderTextureFormat.ARGB32);

        mTextureOriginal = texture;

        // Contents are discarded before each blit that overwrites the whole texture, and the same
        // pattern is used everywhere below.
        mRenderTextureDisplay.DiscardContents();
        Graphics.Blit(texture, mRenderTextureDisplay);

        mImageView.SetImageTexture(mRenderTextureDisplay, 10);
        mMask.texture = mRenderTextureMask;

        // Runs the mask pass once at the origin with mode 0, so the new mask texture has shader
        // output before the first stroke.
        AddOrRemoveArea(Vector2.zero, 0);

        // The original image becomes the first history entry. Reset, Undo and Current can fall
        // back to it, and Ok stays disabled while the pointer is still on it.
        mHistoryList.Clear();
        mHistoryList.Add(texture);

        // The listener is attached before the value is set, so the label and circle update at
        // once. The range runs from 5 to the longer side, with a default of a quarter of the
        // shorter side: for 1920x1080 that is a max of 1920 and a value of 270.
        mSliderRadius.onValueChanged.AddListener(OnSliderRadiusValueChanged);
        mSliderRadius.minValue = 5;
        mSliderRadius.maxValue = Mathf.Max(texture.width, texture.height);
        mSliderRadius.value = Mathf.Min(texture.width, texture.height) * 0.25f;

        // The zoom floor comes from the image view and the ceiling is 10x. No value is set here,
        // so the label waits for the first change.
        mSliderZoom.minValue = mImageView.GetImageMinScale();
        mSliderZoom.maxValue = 10;
        mSliderZoom.onValueChanged.AddListener(OnSliderZoomValueChanged);

        // Defaults for the other tools: feather 1–500 (default 100), dermabrasion 1–50 (default
        // 20), whitening 1–10 (default 5).
        mSliderFeather.minValue = 1;
        mSliderFeather.maxValue = 500;
        mSliderFeather.onValueChanged.AddListener(OnSliderFeatherValueChanged);
        mSliderFeather.value = 100;

        mSliderDermabrasion.minValue = 1;
        mSliderDermabrasion.maxValue = 50;
        mSliderDermabrasion.onValueChanged.AddListener(OnSliderDermabrasionValueChanged);
        mSliderDermabrasion.value = 20;

        mSliderWhitening.minValue = 1;
        mSliderWhitening.maxValue = 10;
        mSliderWhitening.onValueChanged.AddListener(OnSliderWhiteningValueChanged);
        mSliderWhitening.value = 5;

        // Starts in AddArea mode. This lays out the bars and hides the circle that the radius
        // listener just showed.
        OnButtonAddAreaPressed();
        UpdateButtonStates();
    }

    private void OnButtonCancelPressed()
    {
        // Leaves without passing anything to App, so the local edits are dropped.
        SceneManager.LoadScene("SceneMain");
    }

    private void OnButtonOkPressed()
    {
        // ReadPixels copies from whatever render texture is active, so the display is made active
        // for the read and cleared afterwards.
        RenderTexture.active = mRenderTextureDisplay;

        Texture2D tempTexture2D = new Texture2D(mRenderTextureDisplay.width, mRenderTextureDisplay.height, TextureFormat.ARGB32, false);
        tempTexture2D.wrapMode = TextureWrapMode.Clamp;
        tempTexture2D.ReadPixels(new Rect(0, 0, mRenderTextureDisplay.width, mRenderTextureDisplay.height), 0, 0);
        tempTexture2D.Apply();

        RenderTexture.active = null;

        // Hands the flattened display image to the app's history before going back to the main
        // scene.
        App.Instance().AddHistory(tempTexture2D);

        SceneManager.LoadScene("SceneMain");
    }

    private void OnButtonResetPressed()
    {
        // Reset, Undo and Redo only move the history pointer and redraw the display from the entry
        // it now points to. The painted mask is left as it is.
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

    private void OnButtonAddAreaPressed()
    {
        // Re-pressing the active tool is ignored, which avoids a needless relayout.
        if (mMode == Mode.AddArea)
            return;

        mMode = Mode.AddArea;
        OnToolModeChanged();
    }

    private void OnButtonRemoveAreaPressed()
    {
        if (mMode == Mode.RemoveArea)
            return;

        mMode = Mode.RemoveArea;
        OnToolModeChanged();
    }

    private void OnButtonDermabrasionPressed()
    {
        if (mMode == Mode.Dermabrasion)
            return;

        mMode = Mode.Dermabrasion;
        OnToolModeChanged();
    }

    private void OnButtonWhiteningPressed()
    {
        if (mMode == Mode.Whitening)
            return;

        mMode = Mode.Whitening;
        OnToolModeChanged();
    }

    private void OnButtonViewPressed()
    {
        if (mMode == Mode.View)
            return;

        mMode = Mode.View;
        OnToolModeChanged();
    }

    private void OnButtonRunPressed()
    {
        // A new thread object is created on every run, and mThread keeps the latest one so
        // OnThreadCompleted can read its output.
        mThread = new SkinBeautyThread();
        // The pixels are cloned so the filter works on its own array and does not touch the
        // texture stored in history. Width and height come from the original, which matches every
        // history entry because all of them are made at the same size.
        mThread.mColorsSrc = mHistoryList.Current().GetPixels().Clone() as Color[];
        mThread.mWidth = mTextureOriginal.width;
        mThread.mHeight = mTextureOriginal.height;
        mThread.mDermabrasion = mSliderDermabrasion.value;
        mThread.mWhitening = mSliderWhitening.value;
        // Run is only enabled in Dermabrasion or Whitening mode, so 0 means dermabrasion and 1
        // means whitening.
        mThread.mMode = mMode == Mode.Dermabrasion ? 0 : 1;

        mDialogProgress.StartThread(mThread, "SceneSkinS10", DialogProgress.UIType.ProgressBar, OnThreadCompleted);
    }

    private void OnThreadCompleted()
    {
        // The filtered pixels are read back from the same array that was handed to the thread.
        Texture2D tempTextureCurrent = mHistoryList.Current();
        Texture2D tempTextureNewResult = new Texture2D(tempTextureCurrent.width, tempTextureCurrent.height, TextureFormat.ARGB32, false);
        tempTextureNewResult.SetPixels(mThread.mColorsSrc);
        tempTextureNewResult.Apply();

        // The combine shader blends the pre-run image and the filtered image, weighted by the
        // painted mask, straight into the display.
        mMaterialCombineMaskImage.SetTexture("uTextureBefore", tempTextureCurrent);
        mMaterialCombineMaskImage.SetTexture("uTextureAfter", tempTextureNewResult);
        mMaterialCombineMaskImage.SetTexture("uTextureMask", mRenderTextureMask);

        mRenderTextureDisplay.DiscardContents();
        Graphics.Blit(null, mRenderTextureDisplay, mMaterialCombineMaskImage);

        // The blended display is read back into the filtered texture, reusing it. The history
        // entry is therefore the masked blend, not the raw filter output.
        RenderTexture.active = mRenderTextureDisplay;

        Texture2D tempResultTexture2D = tempTextureNewResult;

        tempResultTexture2D.wrapMode = TextureWrapMode.Clamp;
        tempResultTexture2D.ReadPixels(new Rect(0, 0, mRenderTextureDisplay.width, mRenderTextureDisplay.height), 0, 0);
        tempResultTexture2D.Apply();

        RenderTexture.active = null;

        // Adding a new entry here, after undos, goes through the history's own Add logic.
        mHistoryList.Add(tempResultTexture2D);

        UpdateButtonStates();
    }

    private void OnSliderRadiusValueChanged(float value)
    {
        // Labels show the whole-number part of each slider value.
        mTextRadius.SetStringFormatArgs((int)value);

        mUICircle.mRadius = value;
        // Previews the new brush size at the centre of the view while the slider moves.
        mUICircle.ShowCircle(mImageView.mRectTransformView.rect.size * 0.5f);
    }

    private void OnSliderFeatherValueChanged(float value)
    {
        mTextFeather.SetStringFormatArgs((int)value);
    }

    private void OnSliderDermabrasionValueChanged(float value)
    {
        mTextDermabrasion.SetStringFormatArgs((int)value);
    }

    private void OnSliderWhiteningValueChanged(float value)
    {
        mTextWhitening.SetStringFormatArgs((int)value);
    }

    private void OnSliderZoomValueChanged(float value)
    {
        // The label shows zoom as a percentage, so 1.5 shows as 150.
        mTextZoom.SetStringFormatArgs((int)(value * 100));

        Vector2 tempPositionCurrent = mImageView.GetImagePosition();
        float tempScaleCurrent = mImageView.GetImageScale();
        // The image is scaled about the view centre: pos' = centre − (centre − pos) × (new/old).
        // For example, with centre (500,400), position (300,400) and scale going from 1 to 2, the
        // new x is 500 − 200×2 = 100, so the image point under the centre stays there.
        float tempScaleValue = value / tempScaleCurrent;
        Vector2 tempViewCenter = mImageView.mRectTransformView.rect.size * 0.5f;

        mImageView.SetImageScale(value);
        mImageView.SetImagePosition(tempViewCenter - (tempViewCenter - tempPositionCurrent) * tempScaleValue);
        mImageView.UpateAdjust();
    }

    private void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
    {
        // Painting and the brush preview happen only in the two mask modes. The cursor is read
        // from Input.mousePosition, not from eventData.
        if (mMode == Mode.AddArea || mMode == Mode.RemoveArea)
        {
            // Image coordinates are used for the mask stamp and view coordinates for the on-screen
            // circle. +1 adds area and −1 removes it.
            Vector2 tempMousePosition = mImageView.ScreenPositionToImagePosition(Input.mousePosition);
            AddOrRemoveArea(tempMousePosition, mMode == Mode.AddArea ? 1 : -1);

            Vector2 tempViewPosition = mImageView.ScreenPositionToViewPosition(Input.mousePosition);
            mUICircle.ShowCircle(tempViewPosition);
        }
    }

    private void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (mMode == Mode.AddArea || mMode == Mode.RemoveArea)
        {
            // The circle is only visible while the pointer is held down.
            mUICircle.HideCircle();
        }
    }

    private void OnDrag(UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (mMode == Mode.AddArea || mMode == Mode.RemoveArea)
        {
            Vector2 tempMousePosition = mImageView.ScreenPositionToImagePosition(Input.mousePosition);
            AddOrRemoveArea(tempMousePosition, mMode == Mode.AddArea ? 1 : -1);

            Vector2 tempViewPosition = mImageView.ScreenPositionToViewPosition(Input.mousePosition);
            mUICircle.ShowCircle(tempViewPosition);
        }
    }

    private void AddOrRemoveArea(Vector2 mouse, int mode)
    {
        // Radius and feather are read from the sliders on each stamp, so changing them affects
        // only later strokes.
        mMaterialMask.SetInt("uMode", mode);
        mMaterialMask.SetVector("uCenter", mouse);
        mMaterialMask.SetFloat("uRadius", mSliderRadius.value);
        mMaterialMask.SetFloat("uFeather", mSliderFeather.value);
        mMaterialMask.SetTexture("uTexture", mRenderTextureMask);

        mRenderTextureMaskTemp.DiscardContents();
        // Pass 0 renders the updated mask into temp while sampling the current mask as uTexture,
        // and the result is then copied back so mRenderTextureMask is never sampled and written in
        // the same blit.
        Graphics.Blit(null, mRenderTextureMaskTemp, mMaterialMask, 0);
        
        mRenderTextureMask.DiscardContents();
        Graphics.Blit(mRenderTextureMaskTemp, mRenderTextureMask);
    }

    private void OnToolModeChanged()
    {
        // Only the button that matches the mode shows as selected.
        mButtonAddArea.SetIsSelected(mMode == Mode.AddArea);
        mButtonRemoveArea.SetIsSelected(mMode == Mode.RemoveArea);
        mButtonDermabrasion.SetIsSelected(mMode == Mode.Dermabrasion);
        mButtonWhitening.SetIsSelected(mMode == Mode.Whitening);
        mButtonView.SetIsSelected(mMode == Mode.View);

        mImageView.mIsEnabledFreeView = mMode == Mode.View;

        // Bar visibility: zoom in View; radius and feather together in the two mask modes;
        // dermabrasion and whitening each in their own mode. The mask overlay is shown only while
        // painting.
        bool tempZoomBarOn = mMode == Mode.View;
        bool tempRadiusBarOn = mMode == Mode.AddArea || mMode == Mode.RemoveArea;
        bool tempFeatherBarOn = tempRadiusBarOn;
        bool tempDermabrasionBarOn = mMode == Mode.Dermabrasion;
        bool tempWhiteningBarOn = mMode == Mode.Whitening;
        bool tempMaskOn = mMode == Mode.AddArea || mMode == Mode.RemoveArea;

        // SetActive is called only when the state actually changes.
        if (mObjectZoomBar.activeSelf != tempZoomBarOn) mObjectZoomBar.SetActive(tempZoomBarOn);
        if (mObjectRadiusBar.activeSelf != tempRadiusBarOn) mObjectRadiusBar.SetActive(tempRadiusBarOn);
        if (mObjectFeatherBar.activeSelf != tempFeatherBarOn) mObjectFeatherBar.SetActive(tempFeatherBarOn);
        if (mObjectDermabrasionBar.activeSelf != tempDermabrasionBarOn) mObjectDermabrasionBar.SetActive(tempDermabrasionBarOn);
        if (mObjectWhiteningBar.activeSelf != tempWhiteningBarOn) mObjectWhiteningBar.SetActive(tempWhiteningBarOn);
        if (mMask.gameObject.activeSelf != tempMaskOn) mMask.gameObject.SetActive(tempMaskOn);

        // The bottom bar doubles to 108 in the mask modes because it then holds both the radius
        // and feather bars. The view rect is inset by the top and bottom heights.
        float topHeight = 128;
        float bottomHeight = 54;

        if (mMode == Mode.AddArea || mMode == Mode.RemoveArea)
        {
            bottomHeight = 108;
        }

        mImageView.mRectTransformView.offsetMin = new Vector2(0, bottomHeight);
        mImageView.mRectTransformView.offsetMax = new Vector2(0, -topHeight);
        mRectTransformBottomBar.sizeDelta = new Vector2(mRectTransformBottomBar.sizeDelta.x, bottomHeight);
        mUICircle.HideCircle();

        // Called here because the Run button's state depends on the mode.
        UpdateButtonStates();
    }

    private void UpdateButtonStates()
    {
        bool tempCanRedo = mHistoryList.CanRedo();
        bool tempCanUndo = mHistoryList.CanUndo();
        bool tempCanReset = mHistoryList.CanReset();
        // Saving needs the pointer past the first entry, which is the image loaded in SetTexture.
        bool tempCanSave = mHistoryList.GetCurrentPointer() > 0;
        bool tempCanRun = (mMode == Mode.Dermabrasion || mMode == Mode.Whitening);

        if (mButtonUndo.interactable != tempCanUndo) mButtonUndo.interactable = tempCanUndo;
        if (mButtonRedo.interactable != tempCanRedo) mButtonRedo.interactable = tempCanRedo;
        if (mButtonReset.interactable != tempCanReset) mButtonReset.interactable = tempCanReset;
        if (mButtonOk.interactable != tempCanSave) mButtonOk.interactable = tempCanSave;
        if (mButtonRun.interactable != tempCanRun) mButtonRun.interactable = tempCanRun;
    }
}
