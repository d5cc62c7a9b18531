/*
 * Drives a screen that rotates and flips the current history image. Start finds the UI under
 * Window, wires the buttons and the view's drag callbacks, and loads the current history texture
 * through SetTexture. Flip and drag actions only change uRotation and uIsFlip on mMaterialRotate.
 * 90° presses also swap the fitted size, and SetImageSize passes the image rect to the mask
 * material as a grid of thirds. OK bakes the preview by blitting through mMaterialRotate into a
 * new texture, adds it to the history when it differs from the current entry, and loads SceneMain;
 * Close loads SceneMain without touching the history.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SceneRotate : MonoBehaviour
{
    private FreeImageView mImageView;            // 图片画布
    private Button mButtonClose;                 // 按钮

    private CustomButton mButtonReset;           // 按钮
    private CustomButton mButtonOk;              // 按钮
    private CustomButton mButtonFlipH;           // 按钮
    private CustomButton mButtonFlipV;           // 按钮
    private CustomButton mButtonRotateCW;        // 按钮
    private CustomButton mButtonRotateCCW;       // 按钮

    /// <summary>
    /// Rect outlined by the mask grid, in view coordinates; it is set through UpdateRotateRect,
    /// which also refreshes the mask material.
    /// </summary>
    private Rect mRectRotate;                    // 旋转矩形
    private Rect mRectImage;                     // 图片区域

    /// <summary>
    /// Toggled by each 90° button press, so two presses clear it again; dragging never changes it.
    /// </summary>
    private bool mIsRotated90;                   // 是否旋转了90度（旋转90度后宽高交换）
    private bool mIsDragingHandle;               // 是否正在拖拽手柄
    /// <summary>
    /// Pointer position, in view coordinates, from the previous drag event; OnDrag measures from
    /// here and then replaces it.
    /// </summary>
    private Vector2 mDragingPosition;            // 拖拽位置
    /// <summary>
    /// Source for both the preview and the bake; it is replaced by the baked texture after each
    /// apply.
    /// </summary>
    private Texture2D mTextureOriginal;          // 用于操作的纹理
    private Material mMaterialRotateMask;        // 旋转蒙版材质
    private Material mMaterialRotate;            // 旋转材质

    /// <summary>
    /// 开始
    /// </summary>
    private void Start()
    {
        Transform window = transform.Find("Window");
        Transform titleBar = window.Find("TitleBar");
        Transform content = window.Find("Content");
        Transform topBar = content.Find("TopBar");
        Transform view = content.Find("View");

        mImageView = view.GetComponent<FreeImageView>();
        mImageView.mIsEnabledFreeView = false;
        // Drags on the view are routed to this class, which turns them into rotation.
        mImageView.mOnBeginDrag = OnBeginDrag;
        mImageView.mOnDrag = OnDrag;
        mImageView.mOnEndDrag = OnEndDrag;

        mButtonClose = titleBar.Find("ButtonClose").GetComponent<Button>();
        mButtonReset = topBar.Find("ButtonReset").GetComponent<CustomButton>();
        mButtonOk = topBar.Find("ButtonOk").GetComponent<CustomButton>();
        mButtonFlipH = topBar.Find("ButtonFlipH").GetComponent<CustomButton>();
        mButtonFlipV = topBar.Find("ButtonFlipV").GetComponent<CustomButton>();
        mButtonRotateCW = topBar.Find("ButtonRotateCW").GetComponent<CustomButton>();
        mButtonRotateCCW = topBar.Find("ButtonRotateCCW").GetComponent<CustomButton>();

        mButtonClose.onClick.AddListener(OnButtonCancelPressed);
        mButtonReset.onClick.AddListener(OnButtonResetPressed);
        mButtonOk.onClick.AddListener(OnButtonOkPressed);
        mButtonFlipH.onClick.AddListener(OnButtonFlipHPressed);
        mButtonFlipV.onClick.AddListener(OnButtonFlipVPressed);
        mButtonRotateCW.onClick.AddListener(OnButtonRotateCWPressed);
        mButtonRotateCCW.onClick.AddListener(OnButtonRotateCCWPressed);

        // The ImageMask material receives the grid rectangles; the Image material draws the
        // transformed preview and also performs the bake.
        mMaterialRotateMask = mImageView.transform.Find("ImageMask").GetComponent<Image>().material;
        mMaterialRotate = mImageView.transform.Find("Image").GetComponent<RawImage>().material;

        SetTexture(App.Instance().mHistoryList.Current());
    }

    /// <summary>
    /// 设置图片纹理
    /// </summary>
    public void SetTexture(Texture2D texture)
    {
        // Border 30 here but 5 in the rotate and reset handlers, so a loaded or baked image is
        // fitted with a wider margin.
        int border = 30;

        // 设置显示图片
        mImageView.SetImageTexture(texture, border);

        // 缓存相关的数据
        mTextureOriginal = texture;

        // 初始化数据
        mIsRotated90 = false;
        mIsDragingHandle = false;
        mRectRotate = Rect.zero;
        mRectImage = Rect.zero;

        // 因为在缓存 mTextureOriginal 之后，下面的代码才执行，因此 mIsRotated90 的状态只会是 false
        Vector2 sizeImage = FreeImageView.GetFitSize(
            mIsRotated90 ? new Vector2(mTextureOriginal.height, mTextureOriginal.width) : new Vector2(mTextureOriginal.width, mTextureOriginal.height),
            mImageView.mRectTransformView.rect.size,
            border);
        SetImageSize(sizeImage);

        // 设置新的纹理
        mMaterialRotate.SetTexture("_MainTex", texture);

        // 设置材质参数
        mMaterialRotate.SetFloat("uRotation", 0);
        // Identity parameters: after an apply, the new texture already contains the transform, so
        // keeping the old values would apply it twice.
        mMaterialRotate.SetInt("uIsFlip", -1);
        mMaterialRotate.SetInt("uIsWrapSize", -1);

        // 因为 SetImageSize() 内部调用过 UpdateRotateRect() 并保存了旋转矩形区域，因此需要在这里刷新
        UpdateRotateRect(mRectImage);
    }

    /// <summary>
    /// 设置图片的大小
    /// </summary>
    private void SetImageSize(Vector2 sizeImage)
    {
        // 设置图片大小
        mImageView.mRectTransformImage.sizeDelta = sizeImage;
        // Scale is reset to 1 and the image is centred; e.g. a view of 800×600 and an image of
        // 400×300 give anchored position (200, 150).
        mImageView.mRectTransformImage.localScale = new Vector3(1, 1, 1);
        mImageView.mRectTransformImage.anchoredPosition = new Vector2(
            (mImageView.mRectTransformView.rect.width - sizeImage.x) * 0.5f,
            (mImageView.mRectTransformView.rect.height - sizeImage.y) * 0.5f);

        // 更新图片在画布上的投影矩形区域
        mRectImage = mImageView.GetImageRectInView();

        // 更新蒙版绘制区域
        UpdateRotateRect(mRectImage);
    }

    /// <summary>
    /// 取消按钮点击
    /// </summary>
    public void OnButtonCancelPressed()
    {
        // 返回主场景
        SceneManager.LoadScene("SceneMain");
    }

    /// <summary>
    /// 确定按钮点击
    /// </summary>
    public void OnButtonOkPressed()
    {
        // 应用最新的变换
        OnButtonApplyRotatePressed();

        // 处理图片历史记录
        if (mTextureOriginal != App.Instance().mHistoryList.Current())
        {
            // Compared by object, not by pixels; the apply above has just replaced
            // mTextureOriginal with a newly created texture.
            App.Instance().AddHistory(mTextureOriginal);
        }

        // 返回主场景
        SceneManager.LoadScene("SceneMain");
    }

    /// <summary>
    /// 旋转按钮点击
    /// </summary>
    public void OnButtonApplyRotatePressed()
    {
        // Output size follows only the 90° flag: a 1920×1080 texture after one 90° press renders
        // into 1080×1920, while drag angles keep the size.
        int widthRT = mIsRotated90 ? mTextureOriginal.height : mTextureOriginal.width;
        int heightRT = mIsRotated90 ? mTextureOriginal.width : mTextureOriginal.height;

        RenderTexture rttemp = RenderTexture.GetTemporary(widthRT, heightRT, 0, RenderTextureFormat.ARGB32);

        // Clamp so that samples past the edges repeat the edge pixels instead of wrapping to the
        // far side.
        mTextureOriginal.wrapMode = TextureWrapMode.Clamp;
        rttemp.wrapMode = TextureWrapMode.Clamp;
        rttemp.DiscardContents();

        // Pass 0 of mMaterialRotate draws the source with the current preview parameters into the
        // temporary target.
        Graphics.Blit(mTextureOriginal, rttemp, mMaterialRotate, 0);

        // ReadPixels copies from the active render texture, so it must be set before the read.
        RenderTexture.active = rttemp;

        Texture2D texture = new Texture2D(widthRT, heightRT, TextureFormat.ARGB32, false);
        texture.wrapMode = TextureWrapMode.Clamp;
        texture.ReadPixels(new Rect(0, 0, widthRT, heightRT), 0, 0);
        texture.Apply();

        // The baked texture becomes the new source, and SetTexture resets the preview parameters
        // and the 90° flag.
        SetTexture(texture);

        RenderTexture.active = null;
        RenderTexture.ReleaseTemporary(rttemp);
    }

    /// <summary>
    /// 水平翻转按钮点击
    /// </summary>
    public void OnButtonFlipHPressed()
    {
        // 更新参数
        float fRotation = mMaterialRotate.GetFloat("uRotation");
        int isFlip = mMaterialRotate.GetInt("uIsFlip");

        // The angle changes sign and the flip value toggles between -1 and 1; e.g. 30 becomes -30.
        fRotation = -fRotation;
        isFlip = -isFlip;

        // 应用参数
        mMaterialRotate.SetFloat("uRotation", fRotation);
        mMaterialRotate.SetInt("uIsFlip", isFlip);
    }

    /// <summary>
    /// 垂直翻转按钮点击
    /// </summary>
    public void OnButtonFlipVPressed()
    {
        // 更新参数
        float fRotation = mMaterialRotate.GetFloat("uRotation");
        int isFlip = mMaterialRotate.GetInt("uIsFlip");

        // A horizontal flip plus a half turn, since 180 - r = (-r) + 180; e.g. 30 becomes 150.
        fRotation = 180.0f - fRotation;
        isFlip = -isFlip;

        // 应用参数
        mMaterialRotate.SetFloat("uRotation", fRotation);
        mMaterialRotate.SetInt("uIsFlip", isFlip);
    }

    /// <summary>
    /// 顺时针旋转90度
    /// </summary>
    public void OnButtonRotateCWPressed()
    {
        // 更新状态
        mIsRotated90 = !mIsRotated90;

        // Refits the image with width and height swapped while the flag is set, using a border of
        // 5.
        int border = 5;

        // 计算图像大小
        Vector2 sizeImage = FreeImageView.GetFitSize(
            mIsRotated90 ? new Vector2(mTextureOriginal.height, mTextureOriginal.width) : new Vector2(mTextureOriginal.width, mTextureOriginal.height),
            mImageView.mRectTransformView.rect.size,
            border);

        // 更改图像大小
        SetImageSize(sizeImage);

        // 更新参数
        float fRotation = mMaterialRotate.GetFloat("uRotation");
        fRotation += 90;

        // 应用参数
        mMaterialRotate.SetFloat("uRotation", fRotation);
        // uIsWrapSize follows the flag: 1 after an odd number of 90° presses since the last load
        // or reset, -1 otherwise.
        mMaterialRotate.SetInt("uIsWrapSize", mIsRotated90 ? 1 : -1);
    }

    /// <summary>
    /// 逆时针旋转90度
    /// </summary>
    public void OnButtonRotateCCWPressed()
    {
        // 更新状态
        mIsRotated90 = !mIsRotated90;

        int border = 5;

        // 计算图像大小
        Vector2 sizeImage = FreeImageView.GetFitSize(
            mIsRotated90 ? new Vector2(mTextureOriginal.height, mTextureOriginal.width) : new Vector2(mTextureOriginal.width, mTextureOriginal.height),
            mImageView.mRectTransformView.rect.size,
            border);

        // 更改图像大小
        SetImageSize(sizeImage);

        // 更新参数
        float fRotation = mMaterialRotate.GetFloat("uRotation");
        // Same as the clockwise handler, except that the angle drops by 90.
        fRotation -= 90;

        // 应用参数
        mMaterialRotate.SetFloat("uRotation", fRotation);
        mMaterialRotate.SetInt("uIsWrapSize", mIsRotated90 ? 1 : -1);
    }

    /// <summary>
    /// 重置按钮点击
    /// </summary>
    public void OnButtonResetPressed()
    {
        // 更新状态
        mIsRotated90 = false;

        // Only the preview is reset; a transform already baked into mTextureOriginal stays.
        int border = 5;

        // 计算图像大小
        Vector2 sizeImage = FreeImageView.GetFitSize(
            mIsRotated90 ? new Vector2(mTextureOriginal.height, mTextureOriginal.width) : new Vector2(mTextureOriginal.width, mTextureOriginal.height),
            mImageView.mRectTransformView.rect.size,
            border);

        // 更改图像大小
        SetImageSize(sizeImage);

        // 更新参数
        mMaterialRotate.SetFloat("uRotation", 0);
        mMaterialRotate.SetInt("uIsWrapSize", -1);
        mMaterialRotate.SetInt("uIsFlip", -1);
    }

    #region 画布拖拽事件

    public void OnBeginDrag(PointerEventData eventData)
    {
        mIsDragingHandle = true;
        // Uses Input.mousePosition rather than eventData, converted to view coordinates.
        mDragingPosition = mImageView.ScreenPositionToViewPosition(Input.mousePosition);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (mIsDragingHandle)
        {
            Vector2 viewPosition = mImageView.ScreenPositionToViewPosition(Input.mousePosition);

            // The pivot is the middle of the view. Vector2.Angle is unsigned, 0 to 180, so the
            // PNMath.GetSide result multiplied in below sets the direction; e.g. centre (400, 300)
            // with the pointer moving from (500, 300) to (400, 400) gives 90.
            Vector2 centerPosition = mImageView.mRectTransformView.rect.size * 0.5f;
            float angle = Vector2.Angle(viewPosition - centerPosition, mDragingPosition - centerPosition);
            int side = PNMath.GetSide(centerPosition, mDragingPosition, viewPosition);

            float fRotation = mMaterialRotate.GetFloat("uRotation");
            fRotation += side * angle;

            // 应用参数
            mMaterialRotate.SetFloat("uRotation", fRotation);

            // Saving the new position makes each event add only the angle turned since the
            // previous one.
            mDragingPosition = viewPosition;
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        mIsDragingHandle = false;
    }

    #endregion

    private void UpdateRotateRect(Rect rect)
    {
        mRectRotate = rect;

        UpdateMaterialParameters();
    }

    private void UpdateMaterialParameters()
    {
        // Rectangles go to the shader as (xMin, yMin, xMax, yMax) divided by the view size, which
        // makes them 0..1 fractions of the view.
        float width = mImageView.mRectTransformView.rect.width;
        float height = mImageView.mRectTransformView.rect.height;

        // Grid lines are 1.5 units wide, reaching 0.75 to each side of their position.
        float dashed = 1.5f;
        float hdashed = dashed * 0.5f;

        float xImageMin = mRectRotate.xMin, xImageMax = mRectRotate.xMax;
        float yImageMin = mRectRotate.yMin, yImageMax = mRectRotate.yMax;

        // Vertical lines sit at one and two thirds of the rect's width; e.g. x 100..700 puts the
        // left line near 300.
        float xLineLeft = xImageMin + mRectRotate.width * 0.3333f;
        float xLineRight = xImageMin + mRectRotate.width * 0.6666f;
        // ylineTop uses two thirds of the height from yMin, so larger y is treated as higher.
        float ylineTop = yImageMin + mRectRotate.height * 0.6666f;
        float ylineBottom = yImageMin + mRectRotate.height * 0.3333f;

        Vector4 rectImage = new Vector4(xImageMin, yImageMin, xImageMax, yImageMax);
        Vector4 rectLineLeft = new Vector4(xLineLeft - hdashed, yImageMin, xLineLeft + hdashed, yImageMax);
        Vector4 rectLineRight = new Vector4(xLineRight - hdashed, yImageMin, xLineRight + hdashed, yImageMax);
        Vector4 rectLineTop = new Vector4(xImageMin, ylineTop - hdashed, xImageMax, ylineTop + hdashed);
        Vector4 rectLineBottom = new Vector4(xImageMin, ylineBottom - hdashed, xImageMax, ylineBottom + hdashed);

        // E.g. a view of 800×600 and a rect of x 100..700, y 50..550 give rectImage of about
        // (0.125, 0.083, 0.875, 0.917).
        rectImage.x /= width;
        rectImage.y /= height;
        rectImage.z /= width;
        rectImage.w /= height;

        rectLineLeft.x /= width;
        rectLineLeft.y /= height;
        rectLineLeft.z /= width;
        rectLineLeft.w /= height;

        rectLineRight.x /= width;
        rectLineRight.y /= height;
        rectLineRight.z /= width;
        rectLineRight.w /= height;

        rectLineTop.x /= width;
        rectLineTop.y /= height;
        rectLineTop.z /= width;
        rectLineTop.w /= height;

        rectLineBottom.x /= width;
        rectLineBottom.y /= height;
        rectLineBottom.z /= width;
        rectLineBottom.w /= height;

        mMaterialRotateMask.SetVector("uRectImage", rectImage);
        mMaterialRotateMask.SetVector("uRectLineLeft", rectLineLeft);
        mMaterialRotateMask.SetVector("uRectLineRight", rectLineRight);
        mMaterialRotateMask.SetVector("uRectLineTop", rectLineTop);
        mMaterialRotateMask.SetVector("uRectLineBottom", rectLineBottom);
    }
}
