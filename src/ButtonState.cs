/*
 * Each frame, sets the alpha of the child "ImageIcon" image and "Text" label to 1 while the Button
 * on this object is interactable and to 0.4 otherwise, overwriting any alpha set elsewhere.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonState : MonoBehaviour
{
  // PRIVATE

  private Button mButton;
  private Image mImage;
  private Text mText;

  // INTERNAL

  private void Start()
  {
    mButton = GetComponent<Button>();
    mImage = transform.Find("ImageIcon").GetComponent<Image>();
    mText = transform.Find("Text").GetComponent<Text>();
  }

  private void Update()
  {
    float normalAlpha = (mButton.interactable) ? 1.0f : 0.4f;

    Color colorImage = mImage.color;
    Color colorText = mText.color;
    colorImage.a = normalAlpha;
    colorText.a = normalAlpha;
    mImage.color = colorImage;
    mText.color = colorText;
  }
}
