/*
 * Lets the user pick a rectangle of the current picture and crop it. Start takes the picture on
 * top of the app history, shows it in a view and wires the view's drag and layout callbacks. Each
 * drag changes the crop rectangle, which is kept inside the picture's rect. Every change passes
 * through UpdateCropRect, which rebuilds the handle hit areas, the mask shader parameters and the
 * pixel size label in one step. Apply renders the chosen region into a new texture and shows it,
 * Reset returns to the opened picture, Ok adds the shown picture to the history and loads
 * SceneMain, and Close loads SceneMain without adding anything.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

/// <summary>
/// All rectangles here are in view coordinates, the space of ScreenPositionToViewPosition and
/// GetImageRectInView. The top handles sit at yMax, so y grows upward.
/// </summary>
public class SceneCrop : MonoBehaviour
{
    /// <summary>
    /// Records which part of the crop frame the current drag grabbed. None means the drag began
    /// outside every handle and outside the crop rect, and OnDrag then does nothing.
    /// </summary>
    private enum HandleType
    {
        TopLeft,
        TopCenter,
        TopRight,
        CenterLeft,
        CenterRight,
        BottomLeft,
        BottomCenter,
        BottomRight,
        Move,
        None,
    }

    /// <summary>
    /// Shows the picture and forwards drag and layout events here. Its mImage.texture is the
    /// picture on display, which is either the opened picture or the result of an earlier Apply.
    /// </summary>
    private FreeImageView mImageView;

    /// <summary>
    /// Label placed at the centre of the crop rect; it receives the crop size in texture pixels as
    /// format arguments.
    /// </summary>
    private LanguageClient mTextImageSize;

    private Button mButtonClose;

    private CustomButton mButtonApply;

    private CustomButton mButtonOk;

    private CustomButton mButtonReset;

    /// <summary>
    /// The picture read from the history in Start. Reset goes back to it, and Reset and Apply never
    /// destroy it.
    /// </summary>
    private Texture2D mTextureOriginal;

    /// <summary>
    /// Material of the ImageMask image; UpdateMaterialParameters gives it every frame and handle
    /// rect, divided by the view size.
    /// </summary>
    private Material mMaterialCropMask;

    /// <summary>
    /// Loaded from Resources in Start; Apply gives it uRectCrop before the blit.
    /// </summary>
    private Material mMaterialCrop;

    /// <summary>
    /// Minimum crop width and height in view units, kept by every handle branch of OnDrag; a Move
    /// drag keeps the size as it is.
    /// </summary>
    private Vector2 mSizeMinCrop = new Vector2 (120f, 120f);

    /// <summary>
    /// Pointer position of the previous Move event, so each event moves the crop by the step since
    /// the last one rather than since the drag began.
    /// </summary>
    private Vector2 mPositionDragLast = Vector2.zero;

    /// <summary>
    /// Crop size in pixels of the shown texture, set by UpdateTextImageSize. It is zero when no
    /// texture is shown, and Apply then does nothing.
    /// </summary>
    private int mCropTextureWidth = 0;

    private int mCropTextureHeight = 0;

    private Rect mRectCrop = Rect.zero;

    /// <summary>
    /// Where the shown picture lies in the view; the crop is clamped to it and scaled against it.
    /// </summary>
    private Rect mRectImage = Rect.zero;

    /// <summary>
    /// Hit areas of the eight handles, rebuilt from mRectCrop by UpdateHandleRects after every crop
    /// change and tested in OnBeginDrag.
    /// </summary>
    private Rect mRectHandleTopLeft = Rect.zero;

    private Rect mRectHandleTopRight = Rect.zero;

    private Rect mRectHandleBottomLeft = Rect.zero;

    private Rect mRectHandleBottomRight = Rect.zero;

    private Rect mRectHandleTopCenter = Rect.zero;

    private Rect mRectHandleBottomCenter = Rect.zero;

    private Rect mRectHandleCenterLeft = Rect.zero;

    private Rect mRectHandleCenterRight = Rect.zero;

    /// <summary>
    /// Set by OnBeginDrag and cleared by OnEndDrag; OnDrag reads it to choose which edges follow
    /// the pointer.
    /// </summary>
    private HandleType mHandleType = HandleType.None;

    /// <summary>
    /// Children are found by fixed names. If a child is renamed, Find returns null and the
    /// GetComponent call after it throws. The drag callbacks are wired here, so no drag is handled
    /// before Start has run.
    /// </summary>
    void Start ()
    {
        Transform windowTransform = transform.Find ("Window");
        Transform titleBarTransform = windowTransform.Find ("TitleBar");
        Transform contentTransform = windowTransform.Find ("Content");
        Transform topBarTransform = contentTransform.Find ("TopBar");
        Transform viewTransform = contentTransform.Find ("View");

        mImageView = viewTransform.GetComponent<FreeImageView> ();
        mImageView.mOnBeginDrag = OnBeginDrag;
        mImageView.mOnDrag = OnDrag;
        mImageView.mOnEndDrag = OnEndDrag;
        mImageView.mOnViewRectTransformChanged = OnViewRectTransformChanged;

        mButtonClose = titleBarTransform.Find ("ButtonClose").GetComponent<Button> ();
        mButtonApply = topBarTransform.Find ("ButtonCrop").GetComponent<CustomButton> ();
        mButtonOk = topBarTransform.Find ("ButtonOk").GetComponent<CustomButton> ();
        mButtonReset = topBarTransform.Find ("ButtonReset").GetComponent<CustomButton> ();

        mButtonClose.onClick.AddListener (OnButtonCancelPressed);
        mButtonApply.onClick.AddListener (OnButtonApplyPressed);
        mButtonOk.onClick.AddListener (OnButtonOkPressed);
        mButtonReset.onClick.AddListener (OnButtonResetPressed);

        mTextImageSize = viewTransform.Find ("TextSize").GetComponent<LanguageClient> ();
        mMaterialCropMask = viewTransform.Find ("ImageMask").GetComponent<Image> ().material;
        mMaterialCrop = Resources.Load<Material> ("SceneCrop/SceneCrop_CropImage");

        // Starts with no grabbed handle, so a stray drag event before a real begin does nothing.
        mHandleType = HandleType.None;

        // The picture on top of the history is kept as the target of Reset.
        mTextureOriginal = App.Instance().mHistoryList.Current ();
        SetTexture (mTextureOriginal);
    }

    /// <summary>
    /// Shows a texture and resets the crop to cover the whole picture rect. The picture rect is
    /// read after SetImageTexture, because it comes from the view's layout of the new texture.
    /// </summary>
    private void SetTexture (Texture2D texture)
    {
        mImageView.mIsEnabledFreeView = false;
        mImageView.SetImageTexture (texture, 30);

        mRectImage = mImageView.GetImageRectInView ();
        UpdateCropRect (mRectImage);
    }

    /// <summary>
    /// Returns without touching the history.
    /// </summary>
    private void OnButtonCancelPressed ()
    {
        SceneManager.LoadScene ("SceneMain");
    }

    /// <summary>
    /// Adds the texture on display, whether it is a crop or the opened picture, to the history.
    /// </summary>
    private void OnButtonOkPressed ()
    {
        App.Instance ().AddHistory (mImageView.mImage.texture as Texture2D);

        SceneManager.LoadScene ("SceneMain");
    }

    /// <summary>
    /// Goes back to the opened picture with a full crop.
    /// </summary>
    private void OnButtonResetPressed ()
    {
        // A crop on display is let go; the opened photo stays, as the history holds it.
        if (mImageView.mImage.texture != mTextureOriginal)
            Destroy (mImageView.mImage.texture);
        SetTexture (mTextureOriginal);
    }

    /// <summary>
    /// The offset is taken as a fraction of the picture rect, and the size as the crop pixel count
    /// over the texture size. For example, with a picture rect at x 100, 800 wide, a crop at x 300,
    /// 400 wide, and a 1600 pixel texture, the offset is (300-100)/800 = 0.25, mCropTextureWidth is
    /// 800 and the size is 800/1600 = 0.5.
    /// </summary>
    private void OnButtonApplyPressed ()
    {
        if (mCropTextureWidth > 0
        &&  mCropTextureHeight > 0) {
            // The crop is taken from the picture on display, which is the result of any earlier crop.
            Texture textureShown = mImageView.mImage.texture;
            float cropOffsetX = (mRectCrop.x - mRectImage.x) / mRectImage.width;
            float cropOffsetY = (mRectCrop.y - mRectImage.y) / mRectImage.height;
            float cropSizeX = (float)(mCropTextureWidth) / (float)(textureShown.width);
            float cropSizeY = (float)(mCropTextureHeight) / (float)(textureShown.height);

            mMaterialCrop.SetVector ("uRectCrop", new Vector4 (cropOffsetX, cropOffsetY, cropSizeX, cropSizeY));

            // The temporary render texture has the exact crop size, so the blit fills it with only
            // the chosen region; it is released at the end.
            RenderTexture rt = RenderTexture.GetTemporary (mCropTextureWidth, mCropTextureHeight, 0, RenderTextureFormat.ARGB32);
            textureShown.wrapMode = TextureWrapMode.Clamp;
            rt.wrapMode = TextureWrapMode.Clamp;
            rt.DiscardContents ();
            Graphics.Blit (textureShown, rt, mMaterialCrop, 0);
            // ReadPixels copies from the active render texture, so rt must be made active before
            // it is called.
            RenderTexture.active = rt;

            // copy pixel data
            Texture2D texture = new Texture2D (mCropTextureWidth, mCropTextureHeight, TextureFormat.ARGB32, false);
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.ReadPixels (new Rect (0, 0, mCropTextureWidth, mCropTextureHeight), 0, 0);
            // Apply uploads the pixels that ReadPixels wrote, so the new texture can be shown.
            texture.Apply ();

            // The crop result becomes the shown picture, and its crop rect starts over at the full
            // picture.
            SetTexture (texture);

            // release, with the crop it replaces, but not the opened photo
            RenderTexture.active = null;
            RenderTexture.ReleaseTemporary (rt);
            if (textureShown != mTextureOriginal)
                Destroy (textureShown);
        }
    }

    /// <summary>
    /// The pointer position is read from Input.mousePosition, not from eventData. Corners are
    /// tested before edge centres, and those before the crop body, so a corner wins where hit areas
    /// overlap on a small crop. A press inside the crop body also stores the start point for Move.
    /// </summary>
    private void OnBeginDrag (PointerEventData eventData)
    {
        Vector2 mousePosition = mImageView.ScreenPositionToViewPosition (Input.mousePosition);
        if (mRectHandleTopLeft.Contains (mousePosition)) {
            mHandleType = HandleType.TopLeft;
        }
        else if (mRectHandleTopRight.Contains (mousePosition)) {
            mHandleType = HandleType.TopRight;
        }
        else if (mRectHandleBottomLeft.Contains (mousePosition)) {
            mHandleType = HandleType.BottomLeft;
        }
        else if (mRectHandleBottomRight.Contains (mousePosition)) {
            mHandleType = HandleType.BottomRight;
        }
        else if (mRectHandleTopCenter.Contains (mousePosition)) {
            mHandleType = HandleType.TopCenter;
        }
        else if (mRectHandleCenterLeft.Contains (mousePosition)) {
            mHandleType = HandleType.CenterLeft;
        }
        else if (mRectHandleCenterRight.Contains (mousePosition)) {
            mHandleType = HandleType.CenterRight;
        }
        else if (mRectHandleBottomCenter.Contains (mousePosition)) {
            mHandleType = HandleType.BottomCenter;
        }
        else if (mRectCrop.Contains (mousePosition)) {
            mHandleType = HandleType.Move;
            mPositionDragLast = mousePosition;
        }
    }

    /// <summary>
    /// Each handle branch clamps the pointer between the picture edge and the opposite crop edge
    /// less the minimum size. It then builds a rect in which only the grabbed edges follow the
    /// pointer. For example, with the crop spanning x 100 to 400, a TopLeft drag to x 350 is
    /// clamped to 400-120 = 280, which leaves a width of 120.
    /// </summary>
    private void OnDrag (PointerEventData eventData)
    {
        Vector2 mousePosition = mImageView.ScreenPositionToViewPosition (Input.mousePosition);
        if (mHandleType == HandleType.TopLeft) {
            float min_x = mRectImage.xMin;
            float max_x = mRectCrop.xMax - mSizeMinCrop.x;
            float min_y = mRectCrop.yMin + mSizeMinCrop.y;
            float max_y = mRectImage.yMax;
            if (mousePosition.x < min_x) {
                mousePosition.x = min_x;
            }
            if (mousePosition.x > max_x) {
                mousePosition.x = max_x;
            }
            if (mousePosition.y < min_y) {
                mousePosition.y = min_y;
            }
            if (mousePosition.y > max_y) {
                mousePosition.y = max_y;
            }
            // The left edge and the top (yMax) follow the pointer; the right edge and the bottom
            // stay where they were.
            Rect rect = new Rect (mousePosition.x, mRectCrop.yMin, mRectCrop.xMax - mousePosition.x, mousePosition.y - mRectCrop.yMin);;
            UpdateCropRect (rect);
        }
        else if (mHandleType == HandleType.TopCenter) {
            float min_y = mRectCrop.yMin + mSizeMinCrop.y;
            float max_y = mRectImage.yMax;
            if (mousePosition.y < min_y) {
                mousePosition.y = min_y;
            }
            if (mousePosition.y > max_y) {
                mousePosition.y = max_y;
            }
            // Only the height changes; yMin stays, so the top edge moves.
            Rect rect = new Rect (mRectCrop.xMin, mRectCrop.yMin, mRectCrop.width, mousePosition.y - mRectCrop.yMin);
            UpdateCropRect (rect);
        }
        else if (mHandleType == HandleType.TopRight) {
            float min_x = mRectCrop.xMin + mSizeMinCrop.x;
            float max_x = mRectImage.xMax;
            float min_y = mRectCrop.yMin + mSizeMinCrop.y;
            float max_y = mRectImage.yMax;
            if (mousePosition.x < min_x) {
                mousePosition.x = min_x;
            }
            if (mousePosition.x > max_x) {
                mousePosition.x = max_x;
            }
            if (mousePosition.y < min_y) {
                mousePosition.y = min_y;
            }
            if (mousePosition.y > max_y) {
                mousePosition.y = max_y;
            }
            // The left edge and the bottom stay fixed; width and height run to the pointer.
            Rect rect = new Rect (mRectCrop.xMin, mRectCrop.yMin, mousePosition.x - mRectCrop.xMin, mousePosition.y - mRectCrop.yMin);;
            UpdateCropRect (rect);
        }
        else if (mHandleType == HandleType.CenterLeft) {
            float min_x = mRectImage.xMin;
            float max_x = mRectCrop.xMax - mSizeMinCrop.x;
            if (mousePosition.x < min_x) {
                mousePosition.x = min_x;
            }
            if (mousePosition.x > max_x) {
                mousePosition.x = max_x;
            }
            Rect rect = new Rect (mousePosition.x, mRectCrop.yMin, mRectCrop.xMax - mousePosition.x, mRectCrop.height);
            UpdateCropRect (rect);
        }
        else if (mHandleType == HandleType.CenterRight) {
            float min_x = mRectCrop.xMin + mSizeMinCrop.x;
            float max_x = mRectImage.xMax;
            if (mousePosition.x < min_x) {
                mousePosition.x = min_x;
            }
            if (mousePosition.x > max_x) {
                mousePosition.x = max_x;
            }
            Rect rect = new Rect (mRectCrop.xMin, mRectCrop.yMin, mousePosition.x - mRectCrop.xMin, mRectCrop.height);
            UpdateCropRect (rect);
        }
        else if (mHandleType == HandleType.BottomLeft) {
            float min_x = mRectImage.xMin;
            float max_x = mRectCrop.xMax - mSizeMinCrop.x;
            float min_y = mRectImage.yMin;
            float max_y = mRectCrop.yMax - mSizeMinCrop.y;
            if (mousePosition.x < min_x) {
                mousePosition.x = min_x;
            }
            if (mousePosition.x > max_x) {
                mousePosition.x = max_x;
            }
            if (mousePosition.y < min_y) {
                mousePosition.y = min_y;
            }
            if (mousePosition.y > max_y) {
                mousePosition.y = max_y;
            }
            // Both x and y of the rect are the clamped pointer, so the right and top edges stay
            // fixed.
            Rect rect = new Rect (mousePosition.x, mousePosition.y, mRectCrop.xMax - mousePosition.x, mRectCrop.yMax - mousePosition.y);
            UpdateCropRect (rect);
        }
        else if (mHandleType == HandleType.BottomCenter) {
            float min_y = mRectImage.yMin;
            float max_y = mRectCrop.yMax - mSizeMinCrop.y;
            if (mousePosition.y < min_y) {
                mousePosition.y = min_y;
            }
            if (mousePosition.y > max_y) {
                mousePosition.y = max_y;
            }
            Rect rect = new Rect (mRectCrop.xMin, mousePosition.y, mRectCrop.width, mRectCrop.yMax - mousePosition.y);
            UpdateCropRect (rect);
        }
        else if (mHandleType == HandleType.BottomRight) {
            float min_x = mRectCrop.xMin + mSizeMinCrop.x;
            float max_x = mRectImage.xMax;
            float min_y = mRectImage.yMin;
            float max_y = mRectCrop.yMax - mSizeMinCrop.y;
            if (mousePosition.x < min_x) {
                mousePosition.x = min_x;
            }
            if (mousePosition.x > max_x) {
                mousePosition.x = max_x;
            }
            if (mousePosition.y < min_y) {
                mousePosition.y = min_y;
            }
            if (mousePosition.y > max_y) {
                mousePosition.y = max_y;
            }
            // The rect starts at the clamped pointer y with the top kept, and the width runs from
            // the fixed left edge to the pointer.
            Rect rect = new Rect (mRectCrop.xMin, mousePosition.y, mousePosition.x - mRectCrop.xMin, mRectCrop.yMax - mousePosition.y);
            UpdateCropRect (rect);
        }
        else if (mHandleType == HandleType.Move) {
            // The step is clamped so that no crop edge leaves the picture. For example, with the
            // crop's xMin at 10 and the picture's xMin at 0, a step of -30 is cut to -10.
            Vector2 delta = mousePosition - mPositionDragLast;

            float min_x = mRectImage.xMin - mRectCrop.xMin;
            float max_x = mRectImage.xMax - mRectCrop.xMax;
            float min_y = mRectImage.yMin - mRectCrop.yMin;
            float max_y = mRectImage.yMax - mRectCrop.yMax;
            if (delta.x < min_x) {
                delta.x = min_x;
            }
            if (delta.x > max_x) {
                delta.x = max_x;
            }
            if (delta.y < min_y) {
                delta.y = min_y;
            }
            if (delta.y > max_y) {
                delta.y = max_y;
            }
            Rect rect = new Rect (mRectCrop.xMin + delta.x, mRectCrop.yMin + delta.y, mRectCrop.width, mRectCrop.height);
            UpdateCropRect (rect);

            // The stored point is the pointer itself, not the clamped position. After dragging
            // past the picture edge, the crop follows again as soon as the pointer turns back.
            mPositionDragLast = mousePosition;
        }
    }

    /// <summary>
    /// Ends the drag, so later OnDrag calls do nothing until a new begin picks a handle.
    /// </summary>
    private void OnEndDrag (PointerEventData eventData)
    {
        mHandleType = HandleType.None;
    }

    /// <summary>
    /// Called when the view's layout changes. The picture rect is read again and the crop is reset
    /// to the full picture, so any selection made before is lost.
    /// </summary>
    private void OnViewRectTransformChanged ()
    {
        mRectImage = mImageView.GetImageRectInView ();
        UpdateCropRect (mRectImage);
    }

    /// <summary>
    /// The one way the crop rect changes. The handle rects, the mask material and the size label
    /// are all derived from mRectCrop, so they are refreshed together here. The label step also
    /// sets mCropTextureWidth and mCropTextureHeight, which Apply depends on.
    /// </summary>
    private void UpdateCropRect (Rect rect)
    {
        mRectCrop = rect;
        UpdateHandleRects ();
        UpdateMaterialParameters ();
        UpdateTextImageSize ();
    }

    /// <summary>
    /// Converts the crop size from view units to pixels of the shown texture, cutting off any
    /// fraction. For example, a 400 wide crop of an 800 wide picture rect on a 1000 pixel texture
    /// gives 500.
    /// </summary>
    private void UpdateTextImageSize ()
    {
        if (mImageView.mImage.texture != null) {
            RectTransform rectTransform = mTextImageSize.GetComponent<RectTransform> ();
            rectTransform.anchoredPosition = mRectCrop.center;

            mCropTextureWidth = (int)(mImageView.mImage.texture.width * mRectCrop.width / mRectImage.width);
            mCropTextureHeight = (int)(mImageView.mImage.texture.height * mRectCrop.height / mRectImage.height);
        }
        else {
            mCropTextureWidth = 0;
            mCropTextureHeight = 0;
        }

        mTextImageSize.SetStringFormatArgs (mCropTextureWidth, mCropTextureHeight);
    }

    /// <summary>
    /// Corner hit areas are 60 by 60 squares centred on each corner. Edge hit areas are 60 along
    /// the edge and 40 across it, so the left and right ones swap to 40 by 60.
    /// </summary>
    private void UpdateHandleRects ()
    {
        const float HANDLE_WIDTH = 60;
        const float HANDLE_HEIGHT = 60;
        const float HANDLE_CENTER_WIDTH = 60;
        const float HANDLE_CENTER_HEIGHT = 40;
        float handleWidthHalf = HANDLE_WIDTH * 0.5f;
        float handleHeightHalf = HANDLE_HEIGHT * 0.5f;
        float handleCenterWidthHalf = HANDLE_CENTER_WIDTH * 0.5f;
        float handleCenterHeightHalf = HANDLE_CENTER_HEIGHT * 0.5f;
        float x_min = mRectCrop.xMin;
        float x_max = mRectCrop.xMax;
        float y_min = mRectCrop.yMin;
        float y_max = mRectCrop.yMax;
        float x_center = mRectCrop.center.x;
        float y_center = mRectCrop.center.y;

        mRectHandleTopLeft = new Rect (x_min - handleWidthHalf, y_max - handleHeightHalf, HANDLE_WIDTH, HANDLE_HEIGHT);
        mRectHandleTopRight = new Rect (x_max - handleWidthHalf, y_max - handleHeightHalf, HANDLE_WIDTH, HANDLE_HEIGHT);
        mRectHandleBottomLeft = new Rect (x_min - handleWidthHalf, y_min - handleHeightHalf, HANDLE_WIDTH, HANDLE_HEIGHT);
        mRectHandleBottomRight = new Rect (x_max - handleWidthHalf, y_min - handleHeightHalf, HANDLE_WIDTH, HANDLE_HEIGHT);

        mRectHandleTopCenter = new Rect (x_center - handleCenterWidthHalf, y_max - handleCenterHeightHalf, HANDLE_CENTER_WIDTH, HANDLE_CENTER_HEIGHT);
        mRectHandleBottomCenter = new Rect (x_center - handleCenterWidthHalf, y_min - handleCenterHeightHalf, HANDLE_CENTER_WIDTH, HANDLE_CENTER_HEIGHT);
        mRectHandleCenterLeft = new Rect (x_min - handleCenterHeightHalf, y_center - handleCenterWidthHalf, HANDLE_CENTER_HEIGHT, HANDLE_CENTER_WIDTH);
        mRectHandleCenterRight = new Rect (x_max - handleCenterHeightHalf, y_center - handleCenterWidthHalf, HANDLE_CENTER_HEIGHT, HANDLE_CENTER_WIDTH);
    }

    /// <summary>
    /// Builds every rect as (xMin, yMin, xMax, yMax) in view units, then divides x values by the
    /// view width and y values by the view height. For example, in a 1080 wide view an xMin of 270
    /// becomes 0.25.
    /// </summary>
    private void UpdateMaterialParameters ()
    {
        float w = mImageView.mRectTransformView.rect.size.x;
        float h = mImageView.mRectTransformView.rect.size.y;

        // With SCALE 3, corner arms are 18 long and 6 thick, edge marks are 36 long and 6 thick,
        // and grid lines are 1.5 thick.
        const float SCALE = 3f;
        const float LINE_LENGTH = 6 * SCALE;
        const float LINE_WIDTH = 2 * SCALE;
        const float LINE_CENTER_LENGTH = 12 * SCALE;
        const float LINE_CENTER_WIDTH = 2 * SCALE;
        const float LINE_DELIMIT_WIDTH = 0.5f * SCALE;

        float clw = LINE_WIDTH * 0.5f;
        float cl_center_hw = LINE_CENTER_WIDTH * 0.5f;
        float cl_center_hl = LINE_CENTER_LENGTH * 0.5f;
        float cd_center_hw = LINE_DELIMIT_WIDTH * 0.5f;

        float x_min = mRectCrop.xMin;   // left
        float x_max = mRectCrop.xMax;   // right
        float y_min = mRectCrop.yMin;
        float y_max = mRectCrop.yMax;
        float x_center = mRectCrop.center.x;
        float y_center = mRectCrop.center.y;

        // Grid lines sit at one third and two thirds of the crop. The y values are named the other
        // way round, so div_y_min is the upper line at two thirds of the height.
        float div_x_min = x_min + mRectCrop.width * 0.3333f;
        float div_x_max = x_min + mRectCrop.width * 0.6666f;
        float div_y_min = y_min + mRectCrop.height * 0.6666f;
        float div_y_max = y_min + mRectCrop.height * 0.3333f;

        Vector4 rectImage = new Vector4 (x_min,  y_min,  x_max, y_max);
        // Each corner is drawn as two bars: an X bar along the horizontal edge and a Y bar along
        // the vertical edge, each reaching half a line width past the corner.
        Vector4 rectHandleTopLeftX = new Vector4 (x_min - clw, y_max - clw, x_min + LINE_LENGTH, y_max + clw);
        Vector4 rectHandleTopRightX = new Vector4 (x_max - LINE_LENGTH, y_max - clw, x_max + clw, y_max + clw);
        Vector4 rectHandleBottomLeftX = new Vector4(x_min - clw, y_min - clw, x_min + LINE_LENGTH, y_min + clw);
        Vector4 rectHandleBottomRightX = new Vector4(x_max - LINE_LENGTH, y_min - clw, x_max + clw, y_min + clw);
        Vector4 rectHandleTopLeftY = new Vector4(x_min - clw, y_max - LINE_LENGTH, x_min+ clw, y_max + clw);
        Vector4 rectHandleTopRightY = new Vector4(x_max - clw, y_max - LINE_LENGTH, x_max + clw, y_max + clw);
        Vector4 rectHandleBottomLeftY = new Vector4(x_min - clw, y_min - clw, x_min + clw, y_min + LINE_LENGTH);
        Vector4 rectHandleBottomRightY = new Vector4(x_max - clw, y_min - clw, x_max + clw, y_min + LINE_LENGTH);

        Vector4 rectHandleTopCenter = new Vector4(x_center - cl_center_hl, y_max - cl_center_hw, x_center + cl_center_hl, y_max + cl_center_hw);
        Vector4 rectHandleCenterLeft = new Vector4(x_min - cl_center_hw, y_center - cl_center_hl, x_min + cl_center_hw, y_center + cl_center_hl);
        Vector4 rectHandleCenterRight = new Vector4(x_max - cl_center_hw, y_center - cl_center_hl, x_max + cl_center_hw, y_center + cl_center_hl);
        Vector4 rectHandleBottomCenter = new Vector4(x_center - cl_center_hl, y_min - cl_center_hw, x_center + cl_center_hl, y_min + cl_center_hw);

        Vector4 rectLineLeft = new Vector4(div_x_min - cd_center_hw, y_min, div_x_min + cd_center_hw, y_max);
        Vector4 rectLineRight = new Vector4(div_x_max - cd_center_hw, y_min, div_x_max + cd_center_hw, y_max);
        Vector4 rectLineTop = new Vector4(x_min, div_y_min - cd_center_hw, x_max, div_y_min + cd_center_hw);
        Vector4 rectLineBottom = new Vector4(x_min, div_y_max - cd_center_hw, x_max, div_y_max + cd_center_hw);

        rectImage.x /= w;
        rectImage.y /= h;
        rectImage.z /= w;
        rectImage.w /= h;
        rectHandleTopLeftX.x /= w;
        rectHandleTopLeftX.y /= h;
        rectHandleTopLeftX.z /= w;
        rectHandleTopLeftX.w /= h;
        rectHandleTopRightX.x /= w;
        rectHandleTopRightX.y /= h;
        rectHandleTopRightX.z /= w;
        rectHandleTopRightX.w /= h;
        rectHandleBottomLeftX.x /= w;
        rectHandleBottomLeftX.y /= h;
        rectHandleBottomLeftX.z /= w;
        rectHandleBottomLeftX.w /= h;
        rectHandleBottomRightX.x /= w;
        rectHandleBottomRightX.y /= h;
        rectHandleBottomRightX.z /= w;
        rectHandleBottomRightX.w /= h;
        rectHandleTopLeftY.x /= w;
        rectHandleTopLeftY.y /= h;
        rectHandleTopLeftY.z /= w;
        rectHandleTopLeftY.w /= h;
        rectHandleTopRightY.x /= w;
        rectHandleTopRightY.y /= h;
        rectHandleTopRightY.z /= w;
        rectHandleTopRightY.w /= h;
        rectHandleBottomLeftY.x /= w;
        rectHandleBottomLeftY.y /= h;
        rectHandleBottomLeftY.z /= w;
        rectHandleBottomLeftY.w /= h;
        rectHandleBottomRightY.x /= w;
        rectHandleBottomRightY.y /= h;
        rectHandleBottomRightY.z /= w;
        rectHandleBottomRightY.w /= h;
        rectHandleTopCenter.x /= w;
        rectHandleTopCenter.y /= h;
        rectHandleTopCenter.z /= w;
        rectHandleTopCenter.w /= h;
        rectHandleBottomCenter.x /= w;
        rectHandleBottomCenter.y /= h;
        rectHandleBottomCenter.z /= w;
        rectHandleBottomCenter.w /= h;
        rectHandleCenterLeft.x /= w;
        rectHandleCenterLeft.y /= h;
        rectHandleCenterLeft.z /= w;
        rectHandleCenterLeft.w /= h;
        rectHandleCenterRight.x /= w;
        rectHandleCenterRight.y /= h;
        rectHandleCenterRight.z /= w;
        rectHandleCenterRight.w /= h;
        rectLineLeft.x /= w;
        rectLineLeft.y /= h;
        rectLineLeft.z /= w;
        rectLineLeft.w /= h;
        rectLineRight.x /= w;
        rectLineRight.y /= h;
        rectLineRight.z /= w;
        rectLineRight.w /= h;
        rectLineTop.x /= w;
        rectLineTop.y /= h;
        rectLineTop.z /= w;
        rectLineTop.w /= h;
        rectLineBottom.x /= w;
        rectLineBottom.y /= h;
        rectLineBottom.z /= w;
        rectLineBottom.w /= h;

        // Always 1, so the shader is always asked to show the edge centre marks.
        int isCenter = 1;

        // These property names must match those in the mask shader, or the values have no effect.
        mMaterialCropMask.SetVector ("uRectImage", rectImage);
        mMaterialCropMask.SetVector ("uRectHandleTopLeftX", rectHandleTopLeftX);
        mMaterialCropMask.SetVector ("uRectHandleTopRightX", rectHandleTopRightX);
        mMaterialCropMask.SetVector ("uRectHandleBottomLeftX", rectHandleBottomLeftX);
        mMaterialCropMask.SetVector ("uRectHandleBottomRightX", rectHandleBottomRightX);
        mMaterialCropMask.SetVector ("uRectHandleTopLeftY", rectHandleTopLeftY);
        mMaterialCropMask.SetVector ("uRectHandleTopRightY", rectHandleTopRightY);
        mMaterialCropMask.SetVector ("uRectHandleBottomLeftY", rectHandleBottomLeftY);
        mMaterialCropMask.SetVector ("uRectHandleBottomRightY", rectHandleBottomRightY);
        mMaterialCropMask.SetVector ("uRectHandleTopCenter", rectHandleTopCenter);
        mMaterialCropMask.SetVector ("uRectHandleCenterLeft", rectHandleCenterLeft);
        mMaterialCropMask.SetVector ("uRectHandleCenterRight", rectHandleCenterRight);
        mMaterialCropMask.SetVector ("uRectHandleBottomCenter", rectHandleBottomCenter);
        mMaterialCropMask.SetVector ("uRectLineLeft", rectLineLeft);
        mMaterialCropMask.SetVector ("uRectLineRight", rectLineRight);
        mMaterialCropMask.SetVector ("uRectLineTop", rectLineTop);
        mMaterialCropMask.SetVector ("uRectLineBottom", rectLineBottom);
        mMaterialCropMask.SetInt ("uIsShowCenterHandle", isCenter);
    }
}
