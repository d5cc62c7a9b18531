/*
 * Keeps an old colour and a live colour. ShowDialog records the colour it is given and loads its
 * channels into four sliders; every slider change rebuilds the live colour with GetColor and
 * paints the preview image with it. Awake must run before ShowDialog, because it finds the
 * sliders, sets their texts and ranges, attaches the listeners and starts with the body hidden.
 * The buttons only call the callbacks, so a button whose callback is null does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Picks a colour with red, green, blue and alpha sliders; Ok and Cancel hand the old and the new
/// colour to their callbacks, which hide the dialog themselves.
/// </summary>
public class ColorPickerDialog : MonoBehaviour
{
    public delegate void ButtonPressedEvent(Color colorOld, Color colorNew);

    /// <summary>
    /// Either callback may be left null; a press on that button then has no effect.
    /// </summary>
    public ButtonPressedEvent mOnButtonOKPressedEvent;
    public ButtonPressedEvent mOnButtonCancelPressedEvent;

    private GameObject mObjectDialog;
    private Slider mSliderRed, mSliderGreen, mSliderBlue, mSliderAlpha;
    private Image mImageColor;
    /// <summary>
    /// The colour from the last ShowDialog, given back unchanged as the first argument on both
    /// buttons, whatever the sliders show.
    /// </summary>
    private Color mColorOld;

    // The scene hides the dialog in its own Start, so the children are found here already.
    private void Awake()
    {
        Transform body = transform.Find("Body");
        Transform content = body.Find("Window").Find("Content");
        Transform bottomBar = content.Find("BottomBar");

        mObjectDialog = body.gameObject;
        mImageColor = content.Find("ImageColor").GetComponent<Image>();
        content.Find("TextTitle").GetComponent<LanguageClient>().SetString("ColorPickerDialogS1");
        mSliderRed = SetupBar(content.Find("RedBar"), "ColorPickerDialogS2");
        mSliderGreen = SetupBar(content.Find("GreenBar"), "ColorPickerDialogS3");
        mSliderBlue = SetupBar(content.Find("BlueBar"), "ColorPickerDialogS4");
        mSliderAlpha = SetupBar(content.Find("AlphaBar"), "ColorPickerDialogS5");

        Button buttonOk = bottomBar.Find("ButtonOk").GetComponent<Button>();
        Button buttonCancel = bottomBar.Find("ButtonCancel").GetComponent<Button>();
        buttonOk.transform.Find("Text").GetComponent<LanguageClient>().SetString("ColorPickerDialogS6");
        buttonCancel.transform.Find("Text").GetComponent<LanguageClient>().SetString("ColorPickerDialogS7");
        buttonOk.onClick.AddListener(OnButtonOkPressed);
        buttonCancel.onClick.AddListener(OnButtonCancelPressed);

        HideDialog();
    }

    public void ShowDialog(Color color)
    {
        mColorOld = color;
        // Setting a slider fires OnSliderValueChanged only when its value really changes, so the
        // explicit call below also paints the preview when all four values match the last ones,
        // e.g. when the same colour is shown twice.
        mSliderRed.value = color.r;
        mSliderGreen.value = color.g;
        mSliderBlue.value = color.b;
        mSliderAlpha.value = color.a;
        OnSliderValueChanged(0.0f);
        mObjectDialog.SetActive(true);
    }

    public void HideDialog()
    {
        mObjectDialog.SetActive(false);
    }

    private Slider SetupBar(Transform bar, string textKey)
    {
        bar.Find("Text").GetComponent<LanguageClient>().SetString(textKey);
        Slider slider = bar.Find("Slider").GetComponent<Slider>();
        // A 0..1 range matches the channels of Color, so slider values go straight into GetColor.
        slider.minValue = 0.0f;
        slider.maxValue = 1.0f;
        slider.onValueChanged.AddListener(OnSliderValueChanged);
        return slider;
    }

    private Color GetColor()
    {
        return new Color(mSliderRed.value, mSliderGreen.value, mSliderBlue.value, mSliderAlpha.value);
    }

    private void OnSliderValueChanged(float value)
    {
        mImageColor.color = GetColor();
    }

    private void OnButtonOkPressed()
    {
        if (mOnButtonOKPressedEvent != null)
            mOnButtonOKPressedEvent(mColorOld, GetColor());
    }

    private void OnButtonCancelPressed()
    {
        // Cancel also passes the current slider colour as the new one; it is up to the callback to
        // keep the old one.
        if (mOnButtonCancelPressedEvent != null)
            mOnButtonCancelPressedEvent(mColorOld, GetColor());
    }
}
