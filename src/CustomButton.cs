/*
 * A Button that replaces the built-in transition with colour multipliers on its child icon and
 * text, and shows a child background only while marked selected. Start captures each child's
 * starting colour, and every state change multiplies that captured colour by the state's colour,
 * so tints never compound.
 */
using UnityEngine;
using UnityEngine.UI;

public class CustomButton : Button
{
  private Image mImageBackground;
  private Image mImageIcon;
  private Text mText;
  private bool mIsSelected;
  private Color mColorNormal = new Color(1.0f, 1.0f, 1.0f, 1.0f);
  private Color mColorHighlighted = new Color(1.0f, 1.0f, 1.0f, 1.0f);
  private Color mColorPressed = new Color(0.7f, 0.7f, 0.7f, 1.0f);
  private Color mColorDisabled = new Color(1.0f, 1.0f, 1.0f, 0.4f);
  private Color mColorBackground = Color.white;
  private Color mColorIcon = Color.white;
  private Color mColorText = Color.white;

  private void Start()
  {
    // With the base transition off, the base class no longer tints or swaps graphics itself, and
    // only UpdateState changes colours.
    transition = Transition.None;

    Transform backgroundTrans = transform.Find("ImageBackground");
    if(backgroundTrans != null)
    {
      mImageBackground = backgroundTrans.GetComponent<Image>();
      mColorBackground = mImageBackground.color;
    }
    Transform iconTrans = transform.Find("ImageIcon");
    if(iconTrans != null)
    {
      mImageIcon = iconTrans.GetComponent<Image>();
      mColorIcon = mImageIcon.color;
    }
    Transform textTrans = transform.Find("Text");
    if(textTrans != null)
    {
      mText = textTrans.GetComponent<Text>();
      mColorText = mText.color;
    }

    UpdateSelectState();
    UpdateState((interactable) ? SelectionState.Normal : SelectionState.Disabled);
  }

  protected override void DoStateTransition(SelectionState state, bool instant)
  {
    base.DoStateTransition(state, instant);
    // If this runs before Start the child fields are still null and nothing is tinted.
    UpdateState(state);
  }

  public void SetIsSelected(bool isSelected)
  {
    mIsSelected = isSelected;
    UpdateSelectState();
  }

  // PRIVATE

  private void UpdateState(SelectionState state)
  {
    Color color = Color.white;
    if(state == SelectionState.Normal) { color = mColorNormal; }
    if(state == SelectionState.Highlighted) { color = mColorHighlighted; }
    if(state == SelectionState.Pressed) { color = mColorPressed; }
    // Pressed darkens to 70%, so a white label becomes (0.7, 0.7, 0.7, 1); disabled keeps the hue
    // and cuts alpha to 40%. Highlighted matches normal, and any other state multiplies by white.
    if(state == SelectionState.Disabled) { color = mColorDisabled; }

    if(mImageIcon != null)
    {
      mImageIcon.color = new Color(mColorIcon.r * color.r, mColorIcon.g * color.g, mColorIcon.b * color.b, mColorIcon.a * color.a);
    }

    if(mText != null)
    {
      mText.color = new Color(mColorText.r * color.r, mColorText.g * color.g, mColorText.b * color.b, mColorText.a * color.a);
    }
  }

  private void UpdateSelectState()
  {
    if(mImageBackground != null)
    {
      Color color = mImageBackground.color;
      color.a = (mIsSelected) ? 1.0f : 0.0f;
      mImageBackground.color = color;
    }
  }
}
