/*
 * Runs an eraser screen in which pointer strokes blend an earlier "before" texture back over the
 * current image on the GPU, with a view mode for panning and zooming. Start wires up the UI and
 * pointer callbacks, and SetTexture loads the current app image into two render textures. In Erase
 * mode, each down or drag event runs the erase material at the pointer, and each pointer release
 * snapshots the display into a local undo history. Undo, redo and reset blit a history entry back
 * to the display. OK reads the display back into a texture, adds it to the app history and returns
 * to the main scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class SceneErase : MonoBehaviour
{
    private enum Mode
    {
        Erase,
        View,
        None
    }

    private FreeImageView mImageView;                               // VIEW
    private RectTransform mRectTransformBottomBar;                  // BottomBar
    private GameObject mObjectZoomBar;                              // ZoomBar
    private GameObject mObjectRadiusBar;                            // RadiusBar
    private UICircle mUICircle;                                     // Circle
    private Vector2 mCircleCenter;
    private Slider mSliderRadius;                                   // SliderRadius
    private Slider mSliderZoom;                                     // SliderZoom
    private LanguageClient mTextRadius;                             // TextRadius
    private LanguageClient mTextZoom;                               // TextZoom
    private Button mButtonClose;                                    // ButtonClose
    private CustomButton mButtonUndo;                               // ButtonUndo
    private CustomButton mButtonRedo;                               // ButtonRedo
    private CustomButton mButtonReset;                              // ButtonReset
    private CustomButton mButtonOk;                                 // ButtonOk
    private CustomButton mButtonErase;                              // ButtonErase
    private CustomButton mButtonView;                               // ButtonView

    /// <summary>
    /// Starts as None, so the first OnButtonErasePressed call from SetTexture passes its early
    /// return and applies the Erase mode layout.
    /// </summary>
    private Mode mMode;
    /// <summary>
    /// Holds CPU snapshots: the loaded texture first, then one entry per finished erase stroke. It
    /// is built with an argument of 5.
    /// </summary>
    private OperationHistory<Texture2D> mHistoryList;
    /// <summary>
    /// Shown by the image view and edited in place. Erase and OK read from it, and undo, redo and
    /// reset overwrite it.
    /// </summary>
    private RenderTexture mRenderTextureDisplay;
    /// <summary>
    /// Scratch target for the erase pass. The display texture is a shader input in that pass, so it
    /// cannot also be the output.
    /// </summary>
    private RenderTexture mRenderTextureErase;
    private Texture2D mTextureBefore;
    public Material mMaterialErase;

    /// <summary>
    /// Finds child objects by fixed names, so renaming them in the hierarchy breaks this method
    /// with a null reference.
    /// </summary>
    private void Start()
    {
        var window = transform.Find("Window");
        var titleBar = window.Find("TitleBar");
        var content = window.Find("Content");
        var topBar = content.Find("TopBar");
        var bottomBar = content.Find("BottomBar");
        var view = content.Find("View");

        mRectTransformBottomBar = bottomBar.GetComponent<RectTransform>();
        mObjectZoomBar = bottomBar.Find("ZoomBar").gameObject;
        mObjectRadiusBar = bottomBar.Find("RadiusBar").gameObject;

        mImageView = view.GetComponent<FreeImageView>();
        mImageView.mOnDrag = OnDrag;
        mImageView.mOnPointerDown = OnPointerDown;
        mImageView.mOnPointerUp = OnPointerUp;

        mUICircle = view.Find("Circle").GetComponent<UICircle>();
        mSliderRadius = mObjectRadiusBar.transform.Find("Slider").GetComponent<Slider>();
        mSliderZoom = mObjectZoomBar.transform.Find("Slider").GetComponent<Slider>();
        mTextRadius = mObjectRadiusBar.transform.Find("Text").GetComponent<LanguageClient>();
        mTextZoom = mObjectZoomBar.transform.Find("Text").GetComponent<LanguageClient>();
        mButtonClose = titleBar.Find("ButtonClose").GetComponent<Button>();
        mButtonReset = topBar.Find("ButtonReset").GetComponent<CustomButton>();
        mButtonUndo = topBar.Find("ButtonUndo").GetComponent<CustomButton>();
        mButtonRedo = topBar.Find("ButtonRedo").GetComponent<CustomButton>();
        mButtonOk = topBar.Find("ButtonOk").GetComponent<CustomButton>();
        mButtonErase = topBar.Find("ButtonErase").GetComponent<CustomButton>();
        mButtonView = topBar.Find("ButtonView").GetComponent<CustomButton>();                

        mButtonClose.onClick.AddListener(OnButtonCancelPressed);
        mButtonReset.onClick.AddListener(OnButtonResetPressed);
        mButtonUndo.onClick.AddListener(OnButtonUndoPressed);
        mButtonRedo.onClick.AddListener(OnButtonRedoPressed);
        mButtonOk.onClick.AddListener(OnButtonOkPressed);
        mButtonErase.onClick.AddListener(OnButtonErasePressed);
        mButtonView.onClick.AddListener(OnButtonViewPressed);

        mMode = Mode.None;
        // Texture loading stays last because SetTexture needs the sliders, image view and history
        // created above.
        mHistoryList = new OperationHistory<Texture2D>(5);
        mMaterialErase = Resources.Load<Material>("SceneErase/SceneErase_Erase");
        mTextureBefore = App.Instance().GetTextureBefore();
        SetTexture(App.Instance().mHistoryList.Current());
    }

    private void Update()
    {
        // The rounded percentages only differ after a real zoom change, for example 1.004 and 1.0
        // both give 100. This keeps the slider from being rewritten, and its handler from
        // re-running, on float noise.
        if (mMode == Mode.View)
        {
            var zoomSlider = Mathf.RoundToInt(mSliderZoom.value * 100.0f);
            var imageScale = Mathf.RoundToInt(mImageView.GetImageScale() * 100.0f);
            if (zoomSlider != imageScale)
            {
                mSliderZoom.value = mImageView.GetImageScale();
            }
        }

        // Tracks the image scale every frame so the brush circle stays the same size relative to
        // the image as the zoom changes.
        mUICircle.mGraphicScale = mImageView.GetImageScale();
    }

    /// <summary>
    /// Both render textures match the source size, and each starts as a copy of it. The history is
    /// cleared so the loaded texture is its only entry.
    /// </summary>
    public void SetTexture(Texture2D texture)
    {
        mRenderTextureDisplay = new RenderTexture(texture.width, texture.height, 0, RenderTextureFormat.ARGB32);
        mRenderTextureErase = new RenderTexture(texture.width, texture.height, 0, RenderTextureFormat.ARGB32);
        mRenderTextureDisplay.DiscardContents();
        Graphics.Blit(texture, mRenderTextureDisplay);
        mRenderTextureErase.DiscardContents();
        Graphics.Blit(texture, mRenderTextureErase);
        mImageView.SetImageTexture(mRenderTextureDisplay, 30.0f);
        mHistoryList.Clear();
        mHistoryList.Add(texture);

        mSliderRadius.onValueChanged.AddListener(OnSliderRadiusValueChanged);
        // Assigned after the listener is added, so a change to 100 updates the radius label and
        // the circle through the handler.
        mSliderRadius.value = 100f;

        mSliderZoom.minValue = mImageView.GetImageMinScale();
        mSliderZoom.maxValue = 10f;
        mSliderZoom.onValueChanged.AddListener(OnSliderZoomValueChanged);

        // Erase is the default tool. UpdateButtonStates then disables undo and OK, because only
        // the loaded texture is in the history.
        OnButtonErasePressed();
        UpdateButtonStates();
    }

    public void OnButtonCancelPressed()
    {
        SceneManager.LoadScene("SceneMain");
    }

    public void OnButtonOkPressed()
    {
        // ReadPixels copies from the active render texture, so the display is bound first and
        // unbound after. RGB24 drops any alpha.
        RenderTexture.active = mRenderTextureDisplay;
        var texture = new Texture2D(mRenderTextureDisplay.width, mRenderTextureDisplay.height, TextureFormat.RGB24, false);
        texture.wrapMode = TextureWrapMode.Clamp;
        texture.ReadPixels(new Rect(0, 0, mRenderTextureDisplay.width, mRenderTextureDisplay.height), 0, 0);
        texture.Apply();
        RenderTexture.active = null;
        App.Instance().AddHistory(texture);
        SceneManager.LoadScene("SceneMain");
    }

    public void OnButtonResetPressed()
    {
        mHistoryList.Reset();
        mRenderTextureDisplay.DiscardContents();
        // Whatever entry the history reports as current after Reset is copied back to the display.
        Graphics.Blit(mHistoryList.Current(), mRenderTextureDisplay);
        UpdateButtonStates();
    }

    public void OnButtonUndoPressed()
    {
        mHistoryList.Undo();
        mRenderTextureDisplay.DiscardContents();
        Graphics.Blit(mHistoryList.Current(), mRenderTextureDisplay);
        UpdateButtonStates();
    }

    public void OnButtonRedoPressed()
    {
        mHistoryList.Redo();
        mRenderTextureDisplay.DiscardContents();
        Graphics.Blit(mHistoryList.Current(), mRenderTextureDisplay);
        UpdateButtonStates();
    }

    public void OnButtonErasePressed()
    {
        if (mMode == Mode.Erase)
        {
            return;
        }
        mMode = Mode.Erase;
        OnToolModeChanged();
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

    public void OnSliderRadiusValueChanged(float value)
    {
        mTextRadius.SetStringFormatArgs((int)value);
        mUICircle.mRadius = value;
        mUICircle.mGraphicScale = mImageView.GetImageScale();
        // Previews the new brush size at the middle of the view.
        mUICircle.ShowCircle(mImageView.mRectTransformView.rect.size * 0.5f);
    }

    public void OnSliderZoomValueChanged(float value)
    {
        mTextZoom.SetStringFormatArgs((int)(value * 100.0f));
        // Zooms about the view centre. With centre (400,300), an old position of (100,100) and a
        // scale going from 1 to 2 (s = 2), the new position is (400,300) - (300,200) * 2 =
        // (-200,-100). The image point under the centre stays at (300,200) in image units.
        var oldPos = mImageView.GetImagePosition();
        var scale = mImageView.GetImageScale();
        var s = value / scale;
        var center = mImageView.mRectTransformView.rect.size * 0.5f;
        mImageView.SetImageScale(value);
        mImageView.SetImagePosition(center - (center - oldPos) * s);
        mImageView.UpateAdjust();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (mMode == Mode.Erase)
        {
            // Uses the image-space position for the shader and the view-space position for the
            // brush circle overlay.
            var pos = mImageView.ScreenPositionToImagePosition(Input.mousePosition);
            Erase(pos);
            var circlePos = mImageView.ScreenPositionToViewPosition(Input.mousePosition);
            mUICircle.ShowCircle(circlePos);
        }
    }
    
    /// <summary>
    /// A full press, drag and release adds one history entry, however many Erase calls ran during
    /// it.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {
        if (mMode == Mode.Erase)
        {
            RenderTexture.active = mRenderTextureDisplay;
            var texture = new Texture2D(mRenderTextureDisplay.width, mRenderTextureDisplay.height, TextureFormat.RGB24, false);
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.ReadPixels(new Rect(0, 0, mRenderTextureDisplay.width, mRenderTextureDisplay.height), 0, 0);
            texture.Apply();
            RenderTexture.active = null;
            mHistoryList.Add(texture);
            UpdateButtonStates();
            mUICircle.HideCircle();
        }
    }
    
    public void OnDrag(PointerEventData eventData)
    {
        if (mMode == Mode.Erase)
        {
            var pos = mImageView.ScreenPositionToImagePosition(Input.mousePosition);
            Erase(pos);
            var circlePos = mImageView.ScreenPositionToViewPosition(Input.mousePosition);
            mUICircle.ShowCircle(circlePos);
        }
    }

    /// <summary>
    /// Radius and feather both take the slider value. The shader reads the before texture and the
    /// current display around the image-space centre and writes into the erase target. That result
    /// is then copied back, so the next dab builds on this one.
    /// </summary>
    private void Erase(Vector2 mouse)
    {
        mMaterialErase.SetVector("uCenter", mouse);
        mMaterialErase.SetFloat("uRadius", mSliderRadius.value);
        mMaterialErase.SetFloat("uFeather", mSliderRadius.value);
        mMaterialErase.SetTexture("uTextureBefore", mTextureBefore);
        mMaterialErase.SetTexture("uTextureAfter", mRenderTextureDisplay);
        mRenderTextureErase.DiscardContents();
        Graphics.Blit(null, mRenderTextureErase, mMaterialErase, 0);
        mRenderTextureDisplay.DiscardContents();
        Graphics.Blit(mRenderTextureErase, mRenderTextureDisplay);
    }

    private void OnToolModeChanged()
    {
        mButtonErase.SetIsSelected(mMode == Mode.Erase);
        mButtonView.SetIsSelected(mMode == Mode.View);

        // Pointer-driven panning and zooming of the image is on only in View mode, so erase drags
        // do not move the image.
        mImageView.mIsEnabledFreeView = mMode == Mode.View;

        var showObjectZoomBar = mMode == Mode.View;
        var showObjectRadiusBar = mMode == Mode.Erase;
        // SetActive is only called when the visibility actually changes.
        if (mObjectZoomBar.activeSelf != showObjectZoomBar)
        {
            mObjectZoomBar.SetActive(showObjectZoomBar);
        }
        if (mObjectRadiusBar.activeSelf != showObjectRadiusBar)
        {
            mObjectRadiusBar.SetActive(showObjectRadiusBar);
        }

        // These fixed heights are applied in both modes. They set the view's margins between the
        // top and bottom bars and the bottom bar's height.
        float topBarHeight = 64.0f;
        float bottomBarHeight = 54.0f;
        mImageView.mRectTransformView.offsetMin = new Vector2(0.0f, bottomBarHeight);
        mImageView.mRectTransformView.offsetMax = new Vector2(0.0f, -topBarHeight);
        mRectTransformBottomBar.sizeDelta = new Vector2(mRectTransformBottomBar.sizeDelta.x, bottomBarHeight);

        mUICircle.HideCircle();
    }

    private void UpdateButtonStates()
    {
        var canRedo = mHistoryList.CanRedo();
        var canUndo = mHistoryList.CanUndo();
        var canReset = mHistoryList.CanReset();
        // OK is enabled only when the history pointer is past index 0, so it needs at least one
        // stroke or redo, and undoing back to the loaded texture disables it.
        var canOk = mHistoryList.GetCurrentPointer() > 0;

        // Each interactable flag is written only when it differs from the computed state.
        if (mButtonUndo.interactable != canUndo)
        {
            mButtonUndo.interactable = canUndo;
        }
        if (mButtonRedo.interactable != canRedo)
        {
            mButtonRedo.interactable = canRedo;
        }
        if (mButtonReset.interactable != canReset)
        {
            mButtonReset.interactable = canReset;
        }
        if (mButtonOk.interactable != canOk)
        {
            mButtonOk.interactable = canOk;
        }
    }
}
