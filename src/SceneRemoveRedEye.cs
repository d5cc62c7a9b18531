/*
 * Runs the red-eye tool on the app's current picture on the GPU and keeps a local undo history of
 * the results. Start wires up the UI and passes the app's current texture to SetTexture, which
 * copies it into a display render texture and sets up the sliders. In remove mode, each pointer
 * press runs the shader at the pressed image point and writes the result back into the display
 * texture through a second render texture. Each release reads the display back into a new history
 * texture. Undo, redo and reset copy a history entry back to the display, and Ok reads the display
 * out to the app's history and returns to the main scene.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;

public class SceneRemoveRedEye : MonoBehaviour
{
    private FreeImageView mImageView;
    private UICircle mUICircle;
    private Vector2 mCircleCenter;
    private Slider mSliderRadius;
    private Slider mSliderZoom;
    private LanguageClient mTextRadius;
    private LanguageClient mTextZoom;
    private Button mButtonClose;
    private CustomButton mButtonUndo;
    private CustomButton mButtonRedo;
    private CustomButton mButtonReset;
    private CustomButton mButtonOk;
    private CustomButton mButtonRemoveRedEye;
    private CustomButton mButtonView;

    private enum Mode
    {
        RemoveRedEye,
        View,
        None,
    }

    /// <summary>
    /// Starts as None, so the first call to OnButtonRemoveRedEyePressed from SetTexture gets past
    /// its early return and sets up the tool UI.
    /// </summary>
    private Mode mMode;

    private class Tile
    {
        public int mX;
        public int mY;
        public Texture2D mTexture;
    }

    /// <summary>
    /// Holds the starting texture added in SetTexture, then one snapshot for each pointer release
    /// in remove mode.
    /// </summary>
    private OperationHistory<Texture2D> mHistoryList;

    /// <summary>
    /// The display target holds the image being edited and is what the view shows. The second
    /// target takes the shader output, so the display is never read as uTexture and rendered to in
    /// the same blit.
    /// </summary>
    private RenderTexture mRenderTextureDisplay;
    private RenderTexture mRenderTextureRemoveRedEye;
    private Material mMaterialRemoveRedEye;

    void Start()
    {
        Transform window = transform.Find("Window");
        Transform titleBar = window.Find("TitleBar");
        Transform content = window.Find("Content");
        Transform topBar = content.Find("TopBar");
        Transform bottomBar = content.Find("BottomBar");
        Transform view = content.Find("View");

        mImageView = view.GetComponent<FreeImageView>();
        mImageView.mOnPointerDown = OnPointerDown;
        mImageView.mOnPointerUp = OnPointerUp;
        mUICircle = view.Find("Circle").GetComponent<UICircle>();
        mSliderRadius = bottomBar.Find("RadiusBar").Find("Slider").GetComponent<Slider>();
        mSliderZoom = bottomBar.Find("ZoomBar").Find("Slider").GetComponent<Slider>();
        mTextRadius = bottomBar.Find("RadiusBar").Find("Text").GetComponent<LanguageClient>();
        mTextZoom = bottomBar.Find("ZoomBar").Find("Text").GetComponent<LanguageClient>();
        mButtonClose = titleBar.Find("ButtonClose").GetComponent<Button>();
        mButtonReset = topBar.Find("ButtonReset").GetComponent<CustomButton>();
        mButtonUndo = topBar.Find("ButtonUndo").GetComponent<CustomButton>();
        mButtonRedo = topBar.Find("ButtonRedo").GetComponent<CustomButton>();
        mButtonOk = topBar.Find("ButtonOk").GetComponent<CustomButton>();
        mButtonRemoveRedEye = topBar.Find("ButtonRemoveRedEye").GetComponent<CustomButton>();
        mButtonView = topBar.Find("ButtonView").GetComponent<CustomButton>();

        mButtonClose.onClick.AddListener(OnButtonCancelPressed);
        mButtonReset.onClick.AddListener(OnButtonResetPressed);
        mButtonUndo.onClick.AddListener(OnButtonUndoPressed);
        mButtonRedo.onClick.AddListener(OnButtonRedoPressed);
        mButtonOk.onClick.AddListener(OnButtonOkPressed);
        mButtonRemoveRedEye.onClick.AddListener(OnButtonRemoveRedEyePressed);
        mButtonView.onClick.AddListener(OnButtonViewPressed);

        mMode = Mode.None;
        mHistoryList = new OperationHistory<Texture2D>(5);

        mMaterialRemoveRedEye = Resources.Load<Material>("SceneRemoveRedEye/SceneRemoveRedEye");

        // SetTexture relies on the view, sliders and buttons found above, so it has to come last.
        SetTexture(App.Instance().mHistoryList.Current());
    }

    void Update()
    {
        // Keeps the zoom slider in line with zoom done by the view itself. The comparison is in
        // whole percent, so a slider at 1.004 and a scale of 1.0 both round to 100 and nothing is
        // written. Writing the slider fires OnSliderZoomValueChanged, but the new value equals the
        // current scale, so its ratio is 1 and the image position does not move.
        if (mMode == Mode.View)
        {
            int sliderValue = Mathf.RoundToInt(mSliderZoom.value * 100.0f);
            int imageValue = Mathf.RoundToInt(mImageView.GetImageScale() * 100.0f);
            if (sliderValue != imageValue)
            {
                mSliderZoom.value = mImageView.GetImageScale();
            }
        }
        // Set every frame and in every mode, so the circle's scale keeps up with zoom done by the
        // view.
        mUICircle.mGraphicScale = mImageView.GetImageScale();
    }

    public void SetTexture(Texture2D texture)
    {
        // Both targets match the texture's size, so the shader output copies back to the display
        // pixel for pixel.
        mRenderTextureDisplay = new RenderTexture(texture.width, texture.height, 0, RenderTextureFormat.ARGB32);
        mRenderTextureRemoveRedEye = new RenderTexture(texture.width, texture.height, 0, RenderTextureFormat.ARGB32);

        mRenderTextureDisplay.DiscardContents();
        Graphics.Blit(texture, mRenderTextureDisplay);
        mImageView.SetImageTexture(mRenderTextureDisplay, 10.0f);

        // The starting texture goes into the local history before any strokes are made.
        mHistoryList.Add(texture);

        // The listener is added before the value is set, so setting 20 can run
        // OnSliderRadiusValueChanged and fill the label. The range runs from 3 up to 0.3 of the
        // longer side, which is 480 for a 1600x1200 image.
        mSliderRadius.onValueChanged.AddListener(OnSliderRadiusValueChanged);
        mSliderRadius.minValue = 3.0f;
        mSliderRadius.maxValue = Mathf.Max(texture.width, texture.height) * 0.3f;
        mSliderRadius.value = 20.0f;

        mSliderZoom.minValue = mImageView.GetImageMinScale();
        mSliderZoom.maxValue = 10.0f;
        // Zoom runs from the view's minimum scale up to 10, which the label shows as 1000.
        mSliderZoom.onValueChanged.AddListener(OnSliderZoomValueChanged);

        // Entering remove mode hides the circle that setting the radius may have shown, and leaves
        // only the radius bar visible.
        OnButtonRemoveRedEyePressed();
        UpdateButtonStates();
    }

    public void OnButtonCancelPressed()
    {
        SceneManager.LoadScene("SceneMain");
    }

    public void OnButtonOkPressed()
    {
        // ReadPixels copies from the active render texture, so the display is made active for the
        // read and cleared afterwards. The copy goes to the app's history before the main scene
        // loads.
        RenderTexture.active = mRenderTextureDisplay;
        Texture2D texture = new Texture2D(mRenderTextureDisplay.width, mRenderTextureDisplay.height, TextureFormat.RGBA32, false);
        texture.wrapMode = TextureWrapMode.Clamp;
        texture.ReadPixels(new Rect(0, 0, mRenderTextureDisplay.width, mRenderTextureDisplay.height), 0, 0);
        texture.Apply();
        RenderTexture.active = null;
        App.Instance().AddHistory(texture);
        SceneManager.LoadScene("SceneMain");
    }

    public void OnButtonResetPressed()
    {
        // After every history move, the current entry is blitted into the display, because that is
        // what both the view and the shader read.
        mHistoryList.Reset();
        mRenderTextureDisplay.DiscardContents();
        Graphics.Blit(mHistoryList.Current(), mRenderTextureDisplay);
        UpdateButtonStates();
    }

    public void OnButtonUndoPressed()
    {
        // Follows the same steps as reset: move in the history, then redraw the display from the
        // current entry.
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

    public void OnButtonRemoveRedEyePressed()
    {
        // Pressing the button of the mode already active does nothing, so the tool UI is not
        // rebuilt.
        if (mMode == Mode.RemoveRedEye)
        {
            return;
        }
        mMode = Mode.RemoveRedEye;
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
        mTextRadius.SetStringFormatArgs(((int)value));
        mUICircle.mRadius = value;
        mUICircle.mGraphicScale = mImageView.GetImageScale();
        // Shows the circle at the middle of the view so the new radius can be seen while the
        // slider moves.
        mUICircle.ShowCircle(mImageView.mRectTransformView.rect.size * 0.5f);
    }

    public void OnSliderZoomValueChanged(float value)
    {
        // The label shows whole percent, truncated, so 1.255 shows as 125.
        mTextZoom.SetStringFormatArgs(((int)(value * 100.0f)));
        // Zooms about the view centre by scaling the centre-to-position offset by new scale over
        // old. For example, a centre of (400,300), a position of (100,50) and a scale going from 1
        // to 2 give (400-600, 300-500) = (-200,-200), so the image point under the centre stays
        // put.
        Vector2 position = mImageView.GetImagePosition();
        float scaleOld = mImageView.GetImageScale();
        float scale = value / scaleOld;
        Vector2 viewCenter = mImageView.mRectTransformView.rect.size * 0.5f;
        mImageView.SetImageScale(value);
        mImageView.SetImagePosition(viewCenter - (viewCenter - position) * scale);
        mImageView.UpateAdjust();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (mMode == Mode.RemoveRedEye)
        {
            // The circle gets view coordinates and the shader gets image coordinates, both taken
            // from the same mouse position.
            Vector2 mousePosition = mImageView.ScreenPositionToViewPosition(Input.mousePosition);
            mUICircle.ShowCircle(mousePosition);

            Vector2 mousePositionImage = mImageView.ScreenPositionToImagePosition(Input.mousePosition);
            RemoveRedEye(mousePositionImage);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (mMode == Mode.RemoveRedEye)
        {
            // On release, the edited display is read back into a new texture and pushed to the
            // history, so each press and release is one undo step.
            RenderTexture.active = mRenderTextureDisplay;
            Texture2D texture = new Texture2D(mRenderTextureDisplay.width, mRenderTextureDisplay.height, TextureFormat.RGBA32, false);
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.ReadPixels(new Rect(0, 0, mRenderTextureDisplay.width, mRenderTextureDisplay.height), 0, 0);
            texture.Apply();
            RenderTexture.active = null;
            mHistoryList.Add(texture);
            UpdateButtonStates();

            mUICircle.HideCircle();
        }
    }

    private void RemoveRedEye(Vector2 mouse)
    {
        // The shader gets the centre in image pixels, the radius straight from the slider and the
        // display as its input. Blit with a null source draws the material's pass 0 into the
        // second target, which is then copied back to the display.
        mMaterialRemoveRedEye.SetVector("uCenter", mouse);
        mMaterialRemoveRedEye.SetFloat("uRadius", mSliderRadius.value);
        mMaterialRemoveRedEye.SetTexture("uTexture", mRenderTextureDisplay);
        mRenderTextureRemoveRedEye.DiscardContents();
        Graphics.Blit(null, mRenderTextureRemoveRedEye, mMaterialRemoveRedEye, 0);
        mRenderTextureDisplay.DiscardContents();
        Graphics.Blit(mRenderTextureRemoveRedEye, mRenderTextureDisplay);
    }

    private void OnToolModeChanged()
    {
        // Free viewing is on only in View mode. Each slider's parent bar is shown only in its own
        // mode, and SetActive is called only when the state actually changes.
        mButtonView.SetIsSelected(mMode == Mode.View);
        mButtonRemoveRedEye.SetIsSelected(mMode == Mode.RemoveRedEye);
        mImageView.mIsEnabledFreeView = (mMode == Mode.View);

        bool isActiveRadius = (mMode == Mode.RemoveRedEye);
        bool isActiveZoom = (mMode == Mode.View);

        if (mSliderRadius.transform.parent.gameObject.activeSelf != isActiveRadius)
        {
            mSliderRadius.transform.parent.gameObject.SetActive(isActiveRadius);
        }
        if (mSliderZoom.transform.parent.gameObject.activeSelf != isActiveZoom)
        {
            mSliderZoom.transform.parent.gameObject.SetActive(isActiveZoom);
        }
        mUICircle.HideCircle();
    }

    private void UpdateButtonStates()
    {
        bool canRedo = mHistoryList.CanRedo();
        bool canUndo = mHistoryList.CanUndo();
        bool canReset = mHistoryList.CanReset();
        // Ok is enabled only when the history pointer is above 0, that is, not at its first
        // position.
        bool canOk = (mHistoryList.GetCurrentPointer() > 0);

        // Each interactable flag is written only when it differs from the wanted state.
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
