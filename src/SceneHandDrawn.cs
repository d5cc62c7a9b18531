/*
 * Runs a paint editor over one image taken from the app's current history entry. The image is
 * copied into a display render texture. Pointer events from the image view draw strokes, erase
 * areas or sample colors on that texture, and each release after drawing or erasing reads it back
 * into a Texture2D that is pushed onto a local undo history. Start looks up every control and
 * material first, then calls SetTexture, which needs them and resets the history, slider ranges
 * and tool mode. Undo, redo and reset blit the chosen history texture back into the display
 * texture, while Ok reads the display back, adds it to the app-wide history and returns to the
 * main scene.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SceneHandDrawn : MonoBehaviour
{
    /// <summary>
    /// Active tool. None is set only in Start, so the first OnButtonHandDrawnPressed call from
    /// SetTexture is not skipped by its already-selected check.
    /// </summary>
    private enum Mode
    {
        HandDrawn,
        Erase,
        Palette,
        Pipette,
        View,
        None
    }

    private FreeImageView mImageView;
    private GameObject mObjectZoomBar;
    private GameObject mObjectHandDrawnRadiusBar;
    private GameObject mObjectEraseRadiusBar;
    private RectTransform mRectTransformBottomBar;
    private ColorPickerDialog mColorPickerDialog;
    private UICircle mUICircleHandDrawn;
    private UICircle mUICircleErase;
    private Slider mSliderHandDrawnRadius;
    private Slider mSliderEraseRadius;
    private Slider mSliderZoom;
    private LanguageClient mTextHandDrawnRadius;
    private LanguageClient mTextEraseRadius;
    private LanguageClient mTextZoom;
    private Button mButtonClose;
    private CustomButton mButtonUndo;
    private CustomButton mButtonRedo;
    private CustomButton mButtonReset;
    private CustomButton mButtonOk;
    private CustomButton mButtonHandDrawn;
    private CustomButton mButtonErase;
    private CustomButton mButtonPalette;
    private CustomButton mButtonPipette;
    private CustomButton mButtonView;
    private Mode mMode;
    /// <summary>
    /// Local undo stack for this editing session. SetTexture adds the loaded image first, and later
    /// entries are snapshots read back from the display texture.
    /// </summary>
    private OperationHistory<Texture2D> mHistoryList;
    /// <summary>
    /// Unedited image given to SetTexture. Erase passes it to the erase material alongside the
    /// edited display texture.
    /// </summary>
    private Texture2D mTextureOriginal;
    /// <summary>
    /// Live edited image shown by the image view. Draw, erase, undo, redo and reset write into it,
    /// and Ok and pointer release read it back.
    /// </summary>
    private RenderTexture mRenderTextureDisplay;
    /// <summary>
    /// Same-size scratch target: each edit renders here and then copies back, since one blit cannot
    /// read and write the display texture at once.
    /// </summary>
    private RenderTexture mRenderTextureTemp;
    /// <summary>
    /// Image-space end of the previous drag segment, so each OnDrag draws from here to the new
    /// point.
    /// </summary>
    private Vector2 mLineStartPosition;
    private Material mMaterialDrawLine;
    /// <summary>
    /// Material of the current-color swatch in the top bar; its uColorNew property is set whenever
    /// the brush color changes.
    /// </summary>
    private Material mMaterialShowColor;
    private Material mMaterialErase;
    /// <summary>
    /// Brush color used by DrawLine; SetTexture sets it to red, after which the color picker or the
    /// pipette change it.
    /// </summary>
    private Color mColorHandDrawn;

    private void Start()
    {
        Transform objectWindow = transform.Find("Window");
        Transform objectTitleBar = objectWindow.Find("TitleBar");
        Transform objectContent = objectWindow.Find("Content");
        Transform objectTopBar = objectContent.Find("TopBar");
        Transform objectBottomBar = objectContent.Find("BottomBar");
        Transform objectView = objectContent.Find("View");

        mObjectZoomBar = objectBottomBar.Find("ZoomBar").gameObject;
        mObjectHandDrawnRadiusBar = objectBottomBar.Find("HandDrawnRadiusBar").gameObject;
        mObjectEraseRadiusBar = objectBottomBar.Find("EraseRadiusBar").gameObject;
        mRectTransformBottomBar = objectBottomBar.GetComponent<RectTransform>();

        mImageView = objectView.GetComponent<FreeImageView>();
        mImageView.mOnDrag = OnDrag;
        mImageView.mOnPointerDown = OnPointerDown;
        mImageView.mOnPointerUp = OnPointerUp;
        mImageView.mOnBeginDrag = OnBeginDrag;

        mColorPickerDialog = objectWindow.Find("ColorPickerDialog").GetComponent<ColorPickerDialog>();
        mColorPickerDialog.mOnButtonOKPressedEvent = OnColorPickerDialogButtonOkPressed;
        mColorPickerDialog.mOnButtonCancelPressedEvent = OnColorPickerDialogButtonCancelPressed;

        mUICircleHandDrawn = objectView.Find("CircleHandDrawn").GetComponent<UICircle>();
        mUICircleErase = objectView.Find("CircleErase").GetComponent<UICircle>();

        mSliderHandDrawnRadius = mObjectHandDrawnRadiusBar.transform.Find("Slider").GetComponent<Slider>();
        mSliderEraseRadius = mObjectEraseRadiusBar.transform.Find("Slider").GetComponent<Slider>();
        mSliderZoom = mObjectZoomBar.transform.Find("Slider").GetComponent<Slider>();

        mTextHandDrawnRadius = mObjectHandDrawnRadiusBar.transform.Find("Text").GetComponent<LanguageClient>();
        mTextEraseRadius = mObjectEraseRadiusBar.transform.Find("Text").GetComponent<LanguageClient>();
        mTextZoom = mObjectZoomBar.transform.Find("Text").GetComponent<LanguageClient>();

        mButtonClose = objectTitleBar.Find("ButtonClose").GetComponent<Button>();
        mButtonReset = objectTopBar.Find("ButtonReset").GetComponent<CustomButton>();
        mButtonUndo = objectTopBar.Find("ButtonUndo").GetComponent<CustomButton>();
        mButtonRedo = objectTopBar.Find("ButtonRedo").GetComponent<CustomButton>();
        mButtonOk = objectTopBar.Find("ButtonOk").GetComponent<CustomButton>();
        mButtonErase = objectTopBar.Find("ButtonErase").GetComponent<CustomButton>();
        mButtonHandDrawn = objectTopBar.Find("ButtonHandDrawn").GetComponent<CustomButton>();
        mButtonPalette = objectTopBar.Find("ButtonPalette").GetComponent<CustomButton>();
        mButtonPipette = objectTopBar.Find("ButtonPipette").GetComponent<CustomButton>();
        mButtonView = objectTopBar.Find("ButtonView").GetComponent<CustomButton>();

        mButtonClose.onClick.AddListener(OnButtonCancelPressed);
        mButtonReset.onClick.AddListener(OnButtonResetPressed);
        mButtonUndo.onClick.AddListener(OnButtonUndoPressed);
        mButtonRedo.onClick.AddListener(OnButtonRedoPressed);
        mButtonOk.onClick.AddListener(OnButtonOkPressed);
        mButtonErase.onClick.AddListener(OnButtonErasePressed);
        mButtonHandDrawn.onClick.AddListener(OnButtonHandDrawnPressed);
        mButtonPalette.onClick.AddListener(OnButtonPalettePressed);
        mButtonPipette.onClick.AddListener(OnButtonPipettePressed);
        mButtonView.onClick.AddListener(OnButtonViewPressed);

        // Must be None before SetTexture runs, so that its switch to hand-drawn mode actually
        // calls OnToolModeChanged.
        mMode = Mode.None;
        mHistoryList = new OperationHistory<Texture2D>(5);
        mMaterialErase = Resources.Load<Material>("SceneHandDrawn/SceneHandDrawn_Erase");
        mMaterialDrawLine = Resources.Load<Material>("SceneHandDrawn/SceneHandDrawn_DrawLine");
        // Keeps the swatch image's own material, so color changes made on it show in the swatch.
        mMaterialShowColor = objectTopBar.Find("ColorCurrent").Find("ImageIcon").GetComponent<Image>().material;

        // Edits start from the app-wide history's current texture; SetTexture relies on every
        // field above already being assigned.
        SetTexture(App.Instance().mHistoryList.Current());
    }

    private void Update()
    {
        // In View mode the image view pans and zooms by itself, so the slider follows the view.
        // Comparing whole percentages ignores tiny differences: slider 1.234 rounds to 123 and
        // scale 1.236 to 124, so the slider is set to 1.236, which fires OnSliderZoomValueChanged
        // with a scale factor of 1 and leaves the position unchanged.
        if (mMode == Mode.View)
        {
            int valueZoom = Mathf.RoundToInt(mSliderZoom.value * 100.0f);
            int valueView = Mathf.RoundToInt(mImageView.GetImageScale() * 100.0f);
            if (valueZoom != valueView)
            {
                mSliderZoom.value = mImageView.GetImageScale();
            }
        }

        // Both preview circles get the current image scale every frame, whatever the mode.
        mUICircleHandDrawn.mGraphicScale = mImageView.GetImageScale();
        mUICircleErase.mGraphicScale = mImageView.GetImageScale();
    }

    private void SetTexture(Texture2D texture)
    {
        // Both render textures match the image size and have no depth buffer; temp is the
        // intermediate target in DrawLine and Erase.
        mRenderTextureTemp = new RenderTexture(texture.width, texture.height, 0, RenderTextureFormat.ARGB32);
        mRenderTextureDisplay = new RenderTexture(texture.width, texture.height, 0, RenderTextureFormat.ARGB32);
        // Old contents are discarded because the blit overwrites the whole texture; the same
        // pattern precedes every blit below.
        mRenderTextureDisplay.DiscardContents();
        Graphics.Blit(texture, mRenderTextureDisplay);

        mTextureOriginal = texture;
        // The passed texture object itself is changed: Clamp keeps edge lookups at the border,
        // such as pipette reads of the first history entry, and Point turns off filtering when it
        // is sampled.
        mTextureOriginal.wrapMode = TextureWrapMode.Clamp;
        mTextureOriginal.filterMode = FilterMode.Point;

        mImageView.SetImageTexture(mRenderTextureDisplay, 10.0f);

        // History restarts with the loaded image as its first entry; every later entry is a
        // pointer-release snapshot.
        mHistoryList.Clear();
        mHistoryList.Add(texture);

        mSliderHandDrawnRadius.minValue = 1;
        // Brush radius runs from 1 to a tenth of the shorter side, so a 1000x800 image gives 1 to
        // 80, starting at 3; setting the value after the listener updates the label and circle.
        mSliderHandDrawnRadius.maxValue = Mathf.Min(texture.width, texture.height) * 0.1f;
        mSliderHandDrawnRadius.onValueChanged.AddListener(OnSliderHandDrawnRadiusValueChanged);
        mSliderHandDrawnRadius.value = 3.0f;

        mSliderEraseRadius.onValueChanged.AddListener(OnSliderEraseRadiusValueChanged);
        // Eraser radius spans 5 to the longer side and starts at a quarter of the shorter side, so
        // the same 1000x800 image gives 5 to 1000, starting at 200.
        mSliderEraseRadius.minValue = 5;
        mSliderEraseRadius.maxValue = Mathf.Max(texture.width, texture.height);
        mSliderEraseRadius.value = Mathf.Min(texture.width, texture.height) * 0.25f;

        // Zoom range runs from the image view's minimum scale to 10; the value itself is not set
        // here.
        mSliderZoom.minValue = mImageView.GetImageMinScale();
        mSliderZoom.maxValue = 10;
        mSliderZoom.onValueChanged.AddListener(OnSliderZoomValueChanged);

        mColorHandDrawn = Color.red;
        mMaterialShowColor.SetColor("uColorNew", mColorHandDrawn);

        // Selecting the hand-drawn tool also lays out the bars and hides the dialog and circles
        // through OnToolModeChanged.
        OnButtonHandDrawnPressed();

        UpdateButtonStates();
    }

    private void OnButtonCancelPressed()
    {
        // Returns to the main scene without writing to the app history, so all edits are dropped.
        SceneManager.LoadScene("SceneMain");
    }

    private void OnButtonOkPressed()
    {
        // ReadPixels copies from the active render texture. The display is therefore made active,
        // read into a new Texture2D, uploaded with Apply and then deactivated.
        RenderTexture.active = mRenderTextureDisplay;
        Texture2D texture = new Texture2D(mRenderTextureDisplay.width, mRenderTextureDisplay.height,
            TextureFormat.ARGB32, false)
        {
            wrapMode = TextureWrapMode.Clamp
        };
        texture.ReadPixels(new Rect(0, 0, mRenderTextureDisplay.width, mRenderTextureDisplay.height), 0, 0);
        texture.Apply();
        RenderTexture.active = null;

        // Only the final image becomes a new app-wide history entry; the local undo steps are not
        // passed on.
        App.Instance().AddHistory(texture);

        SceneManager.LoadScene("SceneMain");
    }

    private void OnButtonResetPressed()
    {
        // Reset, undo and redo only move the history's current entry. The display must then be
        // rewritten from that entry, because the visible edits live in the render texture.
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

    private void OnButtonHandDrawnPressed()
    {
        // Pressing the tool that is already active does nothing, so OnToolModeChanged, which also
        // opens or hides the color dialog, runs only on a real change.
        if (mMode == Mode.HandDrawn)
        {
            return;
        }

        mMode = Mode.HandDrawn;

        OnToolModeChanged();
    }

    private void OnButtonErasePressed()
    {
        if (mMode == Mode.Erase)
        {
            return;
        }

        mMode = Mode.Erase;

        OnToolModeChanged();
    }

    private void OnButtonPalettePressed()
    {
        // Pressing palette again while in palette mode leaves the open dialog as it is; the
        // dialog's own buttons switch back to hand-drawn mode.
        if (mMode == Mode.Palette)
        {
            return;
        }

        mMode = Mode.Palette;

        OnToolModeChanged();
    }

    private void OnButtonPipettePressed()
    {
        if (mMode == Mode.Pipette)
        {
            return;
        }

        mMode = Mode.Pipette;

        OnToolModeChanged();
    }

    private void OnButtonViewPressed()
    {
        if (mMode == Mode.View)
        {
            return;
        }

        mMode = Mode.View;

        OnToolModeChanged();
    }

    private void OnSliderHandDrawnRadiusValueChanged(float value)
    {
        // The label shows the truncated integer, so 7.8 shows 7; the brush circle is shown at the
        // view center as a size preview.
        mTextHandDrawnRadius.SetStringFormatArgs((int)value);
        mUICircleHandDrawn.mRadius = value;
        mUICircleHandDrawn.mGraphicScale = mImageView.GetImageScale();
        mUICircleHandDrawn.ShowCircle(mImageView.mRectTransformView.rect.size * 0.5f);
    }

    private void OnSliderEraseRadiusValueChanged(float value)
    {
        // Same preview as the brush slider, applied to the eraser circle.
        mTextEraseRadius.SetStringFormatArgs((int)value);
        mUICircleErase.mRadius = value;
        mUICircleErase.mGraphicScale = mImageView.GetImageScale();
        mUICircleErase.ShowCircle(mImageView.mRectTransformView.rect.size * 0.5f);
    }

    private void OnSliderZoomValueChanged(float value)
    {
        // The label shows whole percent, so 1.5 shows 150.
        mTextZoom.SetStringFormatArgs((int)(value * 100));
        Vector2 imagePos = mImageView.GetImagePosition();
        float imageScale = mImageView.GetImageScale();
        // Zooms about the view center by scaling the image position away from it by the ratio of
        // new to old scale. With center (400,300), position (100,100) and scale going from 1 to 2,
        // the new position is (400,300) - (300,200)*2 = (-200,-100).
        float scaleFactor = value / imageScale;
        Vector2 center = mImageView.mRectTransformView.rect.size * 0.5f;
        mImageView.SetImageScale(value);
        mImageView.SetImagePosition(center - (center - imagePos) * scaleFactor);
        mImageView.UpateAdjust();
    }

    public void OnColorPickerDialogButtonOkPressed(Color colorOld, Color colorNew)
    {
        // Accepting updates the brush and the swatch, then returns to hand-drawn mode so that a
        // later palette press can open the dialog again.
        mColorHandDrawn = colorNew;
        mMaterialShowColor.SetColor("uColorNew", mColorHandDrawn);
        mColorPickerDialog.HideDialog();
        OnButtonHandDrawnPressed();
    }

    public void OnColorPickerDialogButtonCancelPressed(Color colorOld, Color colorNew)
    {
        // Cancel keeps the current color but still leaves palette mode.
        mColorPickerDialog.HideDialog();
        OnButtonHandDrawnPressed();
    }

    private void OnPointerDown(PointerEventData eventData)
    {
        // Erasing starts on press, so a tap without dragging still erases once. The image position
        // drives the shader and the view position places the circle.
        if (mMode == Mode.Erase)
        {
            Vector2 position = mImageView.ScreenPositionToImagePosition(Input.mousePosition);
            Erase(position);
            Vector2 circlePosition = mImageView.ScreenPositionToViewPosition(Input.mousePosition);
            mUICircleErase.ShowCircle(circlePosition);
        }

        // The pipette reads the current history entry, the last committed snapshot, not the
        // display render texture. Coordinates are truncated to ints, and Clamp wrap mode on every
        // entry keeps out-of-range points at the edge.
        if (mMode == Mode.Pipette)
        {
            Vector2 position = mImageView.ScreenPositionToImagePosition(Input.mousePosition);
            mColorHandDrawn = mHistoryList.Current().GetPixel((int)position.x, (int)position.y);
            mMaterialShowColor.SetColor("uColorNew", mColorHandDrawn);
        }
    }

    private void OnPointerUp(PointerEventData eventData)
    {
        // Any release in this mode snapshots the whole display texture as one history step, even
        // without a drag, so each press-to-release stroke undoes as a unit.
        if (mMode == Mode.HandDrawn)
        {
            RenderTexture.active = mRenderTextureDisplay;
            Texture2D texture = new Texture2D(mRenderTextureDisplay.width, mRenderTextureDisplay.height,
                TextureFormat.ARGB32, false)
            {
                wrapMode = TextureWrapMode.Clamp
            };
            texture.ReadPixels(new Rect(0, 0, mRenderTextureDisplay.width, mRenderTextureDisplay.height), 0, 0);
            texture.Apply();
            RenderTexture.active = null;

            mHistoryList.Add(texture);

            mUICircleHandDrawn.HideCircle();

            UpdateButtonStates();
        }

        // Same readback and history step as for drawing, here for a finished erase.
        if (mMode == Mode.Erase)
        {
            RenderTexture.active = mRenderTextureDisplay;
            Texture2D texture = new Texture2D(mRenderTextureDisplay.width, mRenderTextureDisplay.height,
                TextureFormat.ARGB32, false)
            {
                wrapMode = TextureWrapMode.Clamp
            };
            texture.ReadPixels(new Rect(0, 0, mRenderTextureDisplay.width, mRenderTextureDisplay.height), 0, 0);
            texture.Apply();
            RenderTexture.active = null;

            mHistoryList.Add(texture);

            mUICircleErase.HideCircle();

            UpdateButtonStates();
        }
    }

    private void OnBeginDrag(PointerEventData eventData)
    {
        // Drawing starts on drag rather than on press, so the first segment begins at the
        // drag-start point.
        if (mMode == Mode.HandDrawn)
        {
            Vector2 position = mImageView.ScreenPositionToImagePosition(Input.mousePosition);
            mLineStartPosition = position;
            Vector2 circlePosition = mImageView.ScreenPositionToViewPosition(Input.mousePosition);
            mUICircleHandDrawn.ShowCircle(circlePosition);
        }
    }

    private void OnDrag(PointerEventData eventData)
    {
        if (mMode == Mode.HandDrawn)
        {
            // Each drag event draws a segment from the previous point and then advances that
            // point, chaining the segments into one stroke.
            Vector2 position = mImageView.ScreenPositionToImagePosition(Input.mousePosition);
            DrawLine(mLineStartPosition, position);
            mLineStartPosition = position;
            Vector2 circlePosition = mImageView.ScreenPositionToViewPosition(Input.mousePosition);
            mUICircleHandDrawn.ShowCircle(circlePosition);
        }

        if (mMode == Mode.Erase)
        {
            Vector2 position = mImageView.ScreenPositionToImagePosition(Input.mousePosition);
            Erase(position);
            Vector2 circlePosition = mImageView.ScreenPositionToViewPosition(Input.mousePosition);
            mUICircleErase.ShowCircle(circlePosition);
        }

        // Dragging with the pipette keeps sampling, so the last point under the pointer sets the
        // color.
        if (mMode == Mode.Pipette)
        {
            Vector2 position = mImageView.ScreenPositionToImagePosition(Input.mousePosition);
            mColorHandDrawn = mHistoryList.Current().GetPixel((int)position.x, (int)position.y);
            mMaterialShowColor.SetColor("uColorNew", mColorHandDrawn);
        }
    }

    private void DrawLine(Vector2 start, Vector2 end)
    {
        // Start and end are image positions from ScreenPositionToImagePosition. Width is the
        // diameter, so a radius slider value of 3 gives a uWidth of 6.
        mMaterialDrawLine.SetVector("uStart", start);
        mMaterialDrawLine.SetVector("uEnd", end);
        mMaterialDrawLine.SetFloat("uWidth", mSliderHandDrawnRadius.value * 2);
        mMaterialDrawLine.SetColor("uColor", mColorHandDrawn);

        // The display is rendered through the line material into temp and then copied back,
        // because one blit cannot use the display as both source and target.
        mRenderTextureTemp.DiscardContents();
        Graphics.Blit(mRenderTextureDisplay, mRenderTextureTemp, mMaterialDrawLine);

        mRenderTextureDisplay.DiscardContents();
        Graphics.Blit(mRenderTextureTemp, mRenderTextureDisplay);
    }

    private void Erase(Vector2 position)
    {
        // The erase material gets the edited display and the texture from SetTexture as its
        // inputs, so the blit passes no source texture; feather is set equal to the radius.
        mMaterialErase.SetTexture("uTextureAfter", mRenderTextureDisplay);
        mMaterialErase.SetTexture("uTextureBefore", mTextureOriginal);
        mMaterialErase.SetVector("uCenter", position);
        mMaterialErase.SetFloat("uRadius", mSliderEraseRadius.value);
        mMaterialErase.SetFloat("uFeather", mSliderEraseRadius.value);

        mRenderTextureTemp.DiscardContents();
        Graphics.Blit(null, mRenderTextureTemp, mMaterialErase);

        mRenderTextureDisplay.DiscardContents();
        Graphics.Blit(mRenderTextureTemp, mRenderTextureDisplay);
    }

    private void OnToolModeChanged()
    {
        // Only the current mode's button is shown as selected.
        mButtonHandDrawn.SetIsSelected(mMode == Mode.HandDrawn);
        mButtonErase.SetIsSelected(mMode == Mode.Erase);
        mButtonPalette.SetIsSelected(mMode == Mode.Palette);
        mButtonPipette.SetIsSelected(mMode == Mode.Pipette);
        mButtonView.SetIsSelected(mMode == Mode.View);

        // Pan and zoom of the image view are enabled only in View mode.
        mImageView.mIsEnabledFreeView = mMode == Mode.View;

        bool isViewMode = mMode == Mode.View;
        bool isHandDrawnMode = mMode == Mode.HandDrawn;
        bool isEraseMode = mMode == Mode.Erase;
        bool isColorMode = mMode == Mode.Palette;

        // Each bottom-bar control is shown only for its tool, and it is toggled only when its
        // state differs.
        if (mObjectZoomBar.activeSelf != isViewMode)
        {
            mObjectZoomBar.SetActive(isViewMode);
        }
        if (mObjectHandDrawnRadiusBar.activeSelf != isHandDrawnMode)
        {
            mObjectHandDrawnRadiusBar.SetActive(isHandDrawnMode);
        }
        if (mObjectEraseRadiusBar.activeSelf != isEraseMode)
        {
            mObjectEraseRadiusBar.SetActive(isEraseMode);
        }
        // Entering palette mode opens the dialog with the current brush color; any other mode
        // hides it.
        if (isColorMode)
        {
            mColorPickerDialog.ShowDialog(mColorHandDrawn);
        }
        else
        {
            mColorPickerDialog.HideDialog();
        }

        // Fixed layout applied on every switch: the view is inset 54 from the bottom and 128 from
        // the top, and the bottom bar is set to the same height of 54.
        float topBarHeight = 128.0f;
        float bottomBarHeight = 54.0f;
        mImageView.mRectTransformView.offsetMin = new Vector2(0, bottomBarHeight);
        mImageView.mRectTransformView.offsetMax = new Vector2(0, -topBarHeight);

        mRectTransformBottomBar.sizeDelta = new Vector2(mRectTransformBottomBar.sizeDelta.x, bottomBarHeight);

        // Circles are hidden on every switch so that a preview from the old tool does not stay on
        // screen.
        mUICircleHandDrawn.HideCircle();
        mUICircleErase.HideCircle();
    }

    private void UpdateButtonStates()
    {
        bool canRedo = mHistoryList.CanRedo();
        bool canUndo = mHistoryList.CanUndo();
        bool canReset = mHistoryList.CanReset();
        // Ok is enabled only while the history pointer is above zero, so undoing back to pointer 0
        // turns it off.
        bool canOk = mHistoryList.GetCurrentPointer() > 0;

        // Interactable is assigned only when it changes, as with the bars in OnToolModeChanged.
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
