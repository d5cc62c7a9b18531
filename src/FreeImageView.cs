/*
 * Shows a RawImage inside a view rectangle that the user can pan with one pointer, pinch-zoom with
 * two and reset with a double click. Pointer handlers track up to two pointer IDs and their last
 * positions in view space and pick a Move, Scale or None mode, which drag events then act on.
 * Every position or scale change goes through the setters, which refresh the background frame and
 * raise the change callbacks, and UpateAdjust then clamps scale and position and redraws the
 * scrollbar handles. All pointer events are also forwarded to the public delegates.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class FreeImageView : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
  public delegate void OnPointerEvent(PointerEventData eventData);
  public delegate void OnImageScaleChanged(float scale);
  public delegate void OnImagePositionChanged(Vector2 position);
  public delegate void OnViewRectTransformChanged();

  /// <summary>
  /// Move follows pointer 1 alone, Scale pinches with pointers 1 and 2, and None ignores drags
  /// except to keep pointer 1's position current.
  /// </summary>
  private enum Mode
  {
    Move,
    Scale,
    None,
  }
  
  public OnPointerEvent mOnBeginDrag;
  public OnPointerEvent mOnDrag;
  public OnPointerEvent mOnEndDrag;
  public OnPointerEvent mOnPointerEnter;
  public OnPointerEvent mOnPointerExit;
  public OnPointerEvent mOnPointerDown;
  public OnPointerEvent mOnPointerUp;
  public OnPointerEvent mOnPointerClick;
  public OnImageScaleChanged mOnImageScaleChanged;
  public OnImagePositionChanged mOnImagePositionChanged;
  public OnViewRectTransformChanged mOnViewRectTransformChanged;
  public Canvas mCanvas;
  public RawImage mImage;
  public RectTransform mRectTransformView;
  public RectTransform mRectTransformImage;
  public bool mIsEnabledFreeView = true;
  private RectTransform mRectTransformBackground;
  private RectTransform mRectTransformScrollbarH;
  private RectTransform mRectTransformScrollbarV;
  private RectTransform mRectTransformHandleH;
  private RectTransform mRectTransformHandleV;
  /// <summary>
  /// Fit scale and position from SetImageTexture, restored by a double click.
  /// </summary>
  private float mDefaultImageScale;
  private Vector2 mDefaultImagePosition = new Vector2();
  private int mPointerID1 = -100;
  private int mPointerID2 = -100;
  /// <summary>
  /// Pointers currently down, as counted by the down and up handlers while free view is on.
  /// </summary>
  private int mPointerCount;
  private Vector2 mPointerPositionInView1;
  private Vector2 mPointerPositionInView2;
  private Vector2 mPointerCenterPositionInView;
  private float mPointerDistance;
  private Mode mMode = Mode.None;

  private void Awake()
  {
    mRectTransformView = GetComponent<RectTransform>();
    // Image is required; ScrollbarH, ScrollbarV (each needing a Handle child) and Background may
    // be missing and are then skipped wherever they are used.
    mRectTransformImage = mRectTransformView.Find("Image").GetComponent<RectTransform>();
    mImage = mRectTransformImage.GetComponent<RawImage>();

    Transform transScrollbarH = mRectTransformView.Find("ScrollbarH");
    Transform transScrollbarV = mRectTransformView.Find("ScrollbarV");
    Transform transBackground = mRectTransformView.Find("Background");
    if(transScrollbarH != null)
    {
      mRectTransformScrollbarH = transScrollbarH.GetComponent<RectTransform>();
      mRectTransformHandleH = mRectTransformScrollbarH.Find("Handle").GetComponent<RectTransform>();
    }
    if(transScrollbarV != null)
    {
      mRectTransformScrollbarV = transScrollbarV.GetComponent<RectTransform>();
      mRectTransformHandleV = mRectTransformScrollbarV.Find("Handle").GetComponent<RectTransform>();
    }
    if(transBackground != null)
    {
      mRectTransformBackground = transBackground.GetComponent<RectTransform>();
    }

    Transform transCanvas = transform;
    // Walks up the parents to the nearest Canvas, and mCanvas stays null if none is found.
    while(transCanvas != null)
    {
      mCanvas = transCanvas.GetComponent<Canvas>();

      if(mCanvas == null)
      {
        transCanvas = transCanvas.parent;
      }
      else
      {
        break;
      }
    }
  }

  public void SetImageTexture(Texture texture, float border)
  {
    Vector2 sizeImage = new Vector2(texture.width, texture.height);
    Vector2 sizeContainer = mRectTransformView.rect.size;
    // Example: a 2000 by 1000 texture in an 800 by 600 view with border 20 fits as 760 by 380,
    // giving scale 0.38 and position (20, 110).
    Vector2 fitSize = GetFitSize(sizeImage, sizeContainer, border);
    mDefaultImageScale = fitSize.x / texture.width;
    mDefaultImagePosition.x = (sizeContainer.x - fitSize.x) * 0.5f;
    mDefaultImagePosition.y = (sizeContainer.y - fitSize.y) * 0.5f;

    mImage.texture = texture;
    SetImageSize(sizeImage);
    SetImageScale(mDefaultImageScale);
    SetImagePosition(mDefaultImagePosition);
    // UpateAdjust runs last, so the fitted values are clamped like any other change.
    UpateAdjust();
  }

  public void SetImageSize(Vector2 size)
  {
    mRectTransformImage.sizeDelta = size;
    UpdateBackground();
  }

  public Vector2 GetImageSize()
  {
    return mRectTransformImage.sizeDelta;
  }

  public void SetImageScale(float scale)
  {
    mRectTransformImage.localScale = new Vector3(scale, scale, 1.0f);
    if(mOnImageScaleChanged != null) { mOnImageScaleChanged(scale); }
    UpdateBackground();
  }

  public float GetImageScale()
  {
    return mRectTransformImage.localScale.x;
  }

  public void SetImagePosition(Vector2 position)
  {
    mRectTransformImage.anchoredPosition = position;
    if(mOnImagePositionChanged != null) { mOnImagePositionChanged(position); }
    UpdateBackground();
  }

  public Vector2 GetImagePosition()
  {
    return mRectTransformImage.anchoredPosition;
  }

  public float GetImageMinScale()
  {
    Vector2 imagePivot = mRectTransformImage.pivot;
    Vector2 imageSize = mRectTransformImage.rect.size;
    Vector2 viewSize = mRectTransformView.rect.size;
    
    // The scale at which the image spans half the view on an axis, with a zero or negative size
    // counting as 1; with an 800 by 600 view and a 2000 by 1000 image, x needs 0.2 and y 0.3, and
    // the smaller, 0.2, is returned.
    float minScaleX = (imageSize.x <= 0.0f) ? 1.0f : (viewSize.x * (0.5f) / imageSize.x);
    float minScaleY = (imageSize.y <= 0.0f) ? 1.0f : (viewSize.y * (0.5f) / imageSize.y);
    float scale = Mathf.Min(minScaleX, minScaleY);

    return scale;
  }

  public Rect GetImageRectInView()
  {
    // x and y are the anchored position with no pivot offset applied, and width and height are the
    // size multiplied by the local scale.
    float x = mRectTransformImage.anchoredPosition.x;
    float y = mRectTransformImage.anchoredPosition.y;
    float w = mRectTransformImage.sizeDelta.x * mRectTransformImage.localScale.x;
    float h = mRectTransformImage.sizeDelta.y * mRectTransformImage.localScale.y;

    return new Rect(x, y, w, h);
  }

  public Vector2 ScreenPositionToViewPosition(Vector2 screenPosition)
  {
    Vector2 viewPosition = Vector2.zero;
    // The null camera is what Unity expects for a Screen Space Overlay canvas, and the result is
    // in the view's local space, like the stored pointer positions.
    RectTransformUtility.ScreenPointToLocalPointInRectangle(mRectTransformView, screenPosition, null, out viewPosition);
    return viewPosition;
  }

  public Vector2 ScreenPositionToImagePosition(Vector2 screenPosition)
  {
    Vector2 imagePosition = Vector2.zero;
    RectTransformUtility.ScreenPointToLocalPointInRectangle(mRectTransformImage, screenPosition, null, out imagePosition);
    return imagePosition;
  }

  public bool IsScreenPositionInView(Vector2 screenPosition)
  {
    return RectTransformUtility.RectangleContainsScreenPoint(mRectTransformView, screenPosition);
  }

  public bool IsScreenPositionInImage(Vector2 screenPosition)
  {
    return RectTransformUtility.RectangleContainsScreenPoint(mRectTransformImage, screenPosition);
  }

  public static Vector2 GetFitSize(Vector2 sizeImage, Vector2 sizeContainer, float border)
  {
    // An image relatively taller than the container is fitted to its height, otherwise to its
    // width, with the border taken off both sides of that axis and the other side following the
    // image's aspect.
    float container = sizeContainer.x / sizeContainer.y;
    float image = sizeImage.x / sizeImage.y;
    float width = 0.0f;
    float height = 0.0f;

    if(image < container)
    {
      height = sizeContainer.y - border * 2.0f;
      width = height * image;
    }
    else
    {
      width = sizeContainer.x - border * 2.0f;
      height = width / image;
    }

    return new Vector2(width, height);
  }

  // INTERNAL

  public void OnBeginDrag(PointerEventData eventData)
  {
    if(mOnBeginDrag != null) { mOnBeginDrag(eventData); }
  }

  public void OnDrag(PointerEventData eventData)
  {
    if(mIsEnabledFreeView)
    {
      if(mMode == Mode.Move)
      {
        Vector2 pointerPositionInView = ScreenPositionToViewPosition(eventData.position);
        // The move is the change since this pointer's last event, so each drag step adds only its
        // own delta.
        Vector2 amount = pointerPositionInView - mPointerPositionInView1;
        mPointerPositionInView1 = pointerPositionInView;

        SetImagePosition(GetImagePosition() + amount);
        UpateAdjust();
      }
      else if(mMode == Mode.Scale)
      {
        // Each drag call carries one pointer, so only that pointer's position is refreshed and the
        // other keeps its last stored one.
        Vector2 position1 = (eventData.pointerId == mPointerID1) ? ScreenPositionToViewPosition(eventData.position) : mPointerPositionInView1;
        Vector2 position2 = (eventData.pointerId == mPointerID2) ? ScreenPositionToViewPosition(eventData.position) : mPointerPositionInView2;
        Vector2 centerPositionInView = (position1 + position2) * 0.5f;
        float pointerDistance = Vector2.Distance(position1, position2);
        // The ratio is against the previous distance, so scaling is applied step by step: a
        // distance going from 100 to 110 multiplies the current scale by 1.1.
        float scale = pointerDistance / mPointerDistance;
        // The step stops at the smallest scale, so the position moves no further than the scale.
        scale = Mathf.Max(scale, GetImageMinScale() / GetImageScale());
        mPointerDistance = pointerDistance;
        mPointerCenterPositionInView = centerPositionInView;
        mPointerPositionInView1 = position1;
        mPointerPositionInView2 = position2;

        SetImageScale(GetImageScale() * scale);
        // Zooms about the pinch centre by moving the image position away from it by the same
        // factor: centre (400, 300), position (100, 100) and factor 2 give (-200, -100).
        SetImagePosition(mPointerCenterPositionInView - (mPointerCenterPositionInView - mRectTransformImage.anchoredPosition) * scale);
        UpateAdjust();
      }
      else if(eventData.pointerId == mPointerID1)
      {
        // Between gestures the pointer left down is followed, so a pinch starts from where it is.
        mPointerPositionInView1 = ScreenPositionToViewPosition(eventData.position);
      }
    }

    if(mOnDrag != null) { mOnDrag(eventData); }
  }

  public void OnEndDrag(PointerEventData eventData)
  {
    if(mOnEndDrag != null) { mOnEndDrag(eventData); }
  }

  public void OnPointerEnter(PointerEventData eventData)
  {
    if(mOnPointerEnter != null) { mOnPointerEnter(eventData); }
  }

  public void OnPointerExit(PointerEventData eventData)
  {
    if(mOnPointerExit != null) { mOnPointerExit(eventData); }
  }

  public void OnPointerDown(PointerEventData eventData)
  {
    if(mIsEnabledFreeView)
    {
      mPointerCount++;
      // The first pointer starts panning, the second switches to pinching with its starting
      // distance and centre, and a third or later pointer stops any gesture.
      if(mPointerCount == 1)
      {
        mPointerID1 = eventData.pointerId;
        mPointerPositionInView1 = ScreenPositionToViewPosition(eventData.position);

        mMode = Mode.Move;
      }
      else if(mPointerCount == 2)
      {
        mPointerID2 = eventData.pointerId;
        mPointerPositionInView2 = ScreenPositionToViewPosition(eventData.position);

        mPointerCount = 2;
        mPointerDistance = Vector2.Distance(mPointerPositionInView1, mPointerPositionInView2);
        mPointerCenterPositionInView = (mPointerPositionInView1 + mPointerPositionInView2) * 0.5f;
        mMode = Mode.Scale;
      }
      else
      {
        mMode = Mode.None;
      }
    }

    if(mOnPointerDown != null) { mOnPointerDown(eventData); }
  }

  public void OnPointerUp(PointerEventData eventData)
  {
    if(mIsEnabledFreeView)
    {
      // Lifting any pointer ends the current gesture. The pointer left down becomes pointer 1, so
      // the next pointer down takes the count back up to a pinch against it.
      mPointerCount--;

      if(eventData.pointerId == mPointerID1)
      {
        mPointerID1 = mPointerID2;
        mPointerPositionInView1 = mPointerPositionInView2;
      }
      mPointerID2 = -100;
      mMode = Mode.None;
    }

    if(mOnPointerUp != null) { mOnPointerUp(eventData); }
  }

  public void OnPointerClick(PointerEventData eventData)
  {
    // A double click or more restores the fitted position and scale from the last SetImageTexture.
    if(mIsEnabledFreeView && eventData.clickCount >= 2)
    {
      SetImagePosition(mDefaultImagePosition);
      SetImageScale(mDefaultImageScale);
      UpateAdjust();
    }

    if(mOnPointerClick != null) { mOnPointerClick(eventData); }
  }

  protected override void OnRectTransformDimensionsChange()
  {
    // The callback runs before the clamp, and UpateAdjust returns early while the rect transforms
    // are still unset.
    if(mOnViewRectTransformChanged != null) { mOnViewRectTransformChanged(); }
    UpateAdjust();
    base.OnRectTransformDimensionsChange();
  }

  private void UpdateBackground()
  {
    if(mRectTransformBackground == null)
    {
      return;
    }

    float w = mRectTransformImage.sizeDelta.x * mRectTransformImage.localScale.x;
    float h = mRectTransformImage.sizeDelta.y * mRectTransformImage.localScale.y;
    // The frame is the scaled image grown by 20 on each axis and shifted by (-10, -12), so with
    // both pivots at the lower left it overhangs 10 left and right, 12 below and 8 above.
    mRectTransformBackground.anchoredPosition = mRectTransformImage.anchoredPosition - new Vector2(10, 12);
    mRectTransformBackground.sizeDelta = new Vector2(w, h) + new Vector2(20, 20);
  }

  public void UpateAdjust()
  {
    if(mRectTransformImage == null || mRectTransformView == null)
    {
      return;
    }

    Vector2 imagePivot = mRectTransformImage.pivot;
    Vector2 viewSize = mRectTransformView.rect.size;
    Vector2 imageSize = GetImageSize();
    Vector2 imagePosition = GetImagePosition();
    float imageScale = GetImageScale();
    
    // This is the same minimum as GetImageMinScale, and the scale is raised to it first because
    // the position bounds below depend on the final scale.
    float minImageScaleX = (imageSize.x <= 0.0f) ? 1.0f : (viewSize.x * (0.5f) / imageSize.x);
    float minImageScaleY = (imageSize.y <= 0.0f) ? 1.0f : (viewSize.y * (0.5f) / imageSize.y);
    float minImageScale = Mathf.Min(minImageScaleX, minImageScaleY);
    if(imageScale < minImageScale)
    {
      imageScale = minImageScale;
      SetImageScale(minImageScale);
    }

    // Each range is the scaled image size placed around half the view size: view width 800, pivot
    // x 0 and scaled width 1000 keep x between -600 and 400. With anchors at the view's lower
    // left, this keeps the view centre over the image.
    float minImagePositionX = viewSize.x * 0.5f - (1.0f - imagePivot.x) * imageSize.x * imageScale;
    float maxImagePositionX = viewSize.x * 0.5f + imagePivot.x * imageSize.x * imageScale;
    float minImagePositionY = viewSize.y * 0.5f - (1.0f - imagePivot.y) * imageSize.y * imageScale;
    float maxImagePositionY = viewSize.y * 0.5f + imagePivot.y * imageSize.y * imageScale;

    if(imagePosition.x < minImagePositionX) { imagePosition.x = minImagePositionX; }
    if(imagePosition.x > maxImagePositionX) { imagePosition.x = maxImagePositionX; }
    if(imagePosition.y < minImagePositionY) { imagePosition.y = minImagePositionY; }
    if(imagePosition.y > maxImagePositionY) { imagePosition.y = maxImagePositionY; }
    // Called even when nothing was clamped, so the position callback fires on every adjust.
    SetImagePosition(imagePosition);

    if(mRectTransformScrollbarH != null)
    {
      // The handle length is view / (view + range), so 800 / (800 + 1000) is about 0.44 of the
      // bar. The image at its maximum x puts the handle at the left end, so moving the image right
      // moves the handle left.
      float barScaleX = 1.0f / (1.0f + (maxImagePositionX - minImagePositionX) / viewSize.x);
      float barSizeX = mRectTransformScrollbarH.rect.size.x * barScaleX;
      float barPosRationX = (imagePosition.x - minImagePositionX) / (maxImagePositionX - minImagePositionX);
      float barPosX = barSizeX * mRectTransformHandleH.pivot.x + (mRectTransformScrollbarH.rect.size.x - barSizeX) * (1.0f - barPosRationX);
      mRectTransformHandleH.sizeDelta = new Vector2(barSizeX, mRectTransformHandleH.sizeDelta.y);
      mRectTransformHandleH.anchoredPosition = new Vector2(barPosX, mRectTransformHandleH.anchoredPosition.y);
    }

    if(mRectTransformScrollbarV != null)
    {
      float barScaleY = 1.0f / (1.0f + (maxImagePositionY - minImagePositionY) / viewSize.y);
      float barSizeY = mRectTransformScrollbarV.rect.size.y * barScaleY;
      // The ratio is measured from the top bound: the image at its minimum y places the handle's
      // top edge at 0, and higher images move it down with negative offsets.
      float barPosRationY = (maxImagePositionY - imagePosition.y) / (maxImagePositionY - minImagePositionY);
      float barPosY = -(mRectTransformScrollbarV.rect.size.y - barSizeY) * (1.0f - barPosRationY) - barSizeY * (1.0f - mRectTransformHandleV.pivot.y);
      mRectTransformHandleV.sizeDelta = new Vector2(mRectTransformHandleV.sizeDelta.x, barSizeY);
      mRectTransformHandleV.anchoredPosition = new Vector2(mRectTransformHandleV.anchoredPosition.x, barPosY);
    }
  }
}
