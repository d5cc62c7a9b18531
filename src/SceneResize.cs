/*
 * Lets the user type a new width and height for the app's current picture, previews that size
 * fitted into the view, and on Ok resamples the picture to that size on the GPU. The two fields
 * update each other through the aspect toggle, and every change calls UpdateSize, which changes
 * only the preview's layout. OnButtonApplyResizePressed renders the original through the resize
 * material into a temporary render texture, reads it back into a new texture and makes that the
 * new original. Ok then adds the result to the app's history when it differs from the current
 * texture, and loads the main scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;

public class SceneResize : MonoBehaviour
{
    private FreeImageView mImageView;
    private Button mButtonClose;
    private CustomButton mButtonReset;
    private CustomButton mButtonOk;
    private InputField mInputFieldWidth;
    private InputField mInputFieldHeight;
    private Toggle mToggleConstraintsRatio;
    private LanguageClient mTextImageSize;

    /// <summary>
    /// The picture that the aspect math and the resize both use; the aspect handlers divide by its
    /// sides.
    /// </summary>
    private Texture2D mTextureOriginal;

    private Material mMaterialResize;

    void Start()
    {
        Transform window = transform.Find("Window");
        Transform titleBar = window.Find("TitleBar");
        Transform content = window.Find("Content");
        Transform topBar = content.Find("TopBar");
        Transform bottomBar = content.Find("BottomBar");
        Transform view = content.Find("View");

        mImageView = view.GetComponent<FreeImageView>();
        // UpdateSize places the preview, so free pan and zoom are switched off.
        mImageView.mIsEnabledFreeView = false;
        mTextImageSize = view.Find("TextSize").GetComponent<LanguageClient>();

        mButtonClose = titleBar.Find("ButtonClose").GetComponent<Button>();
        mButtonReset = topBar.Find("ButtonReset").GetComponent<CustomButton>();
        mButtonOk = topBar.Find("ButtonOk").GetComponent<CustomButton>();

        mButtonClose.onClick.AddListener(OnButtonCancelPressed);
        mButtonReset.onClick.AddListener(OnButtonResetPressed);
        mButtonOk.onClick.AddListener(OnButtonOkPressed);

        mInputFieldWidth = bottomBar.Find("WidthGroup").Find("InputField").GetComponent<InputField>();
        mInputFieldHeight = bottomBar.Find("HeightGroup").Find("InputField").GetComponent<InputField>();
        mToggleConstraintsRatio = bottomBar.Find("Toggle").GetComponent<Toggle>();

        mInputFieldWidth.onValueChanged.AddListener(OnInputFieldValueWidthChanged);
        mInputFieldHeight.onValueChanged.AddListener(OnInputFieldValueHeightChanged);
        mToggleConstraintsRatio.onValueChanged.AddListener(OnTogglePressed);

        mMaterialResize = Resources.Load<Material>("SceneResize/SceneResize");

        SetTexture(App.Instance().mHistoryList.Current());
    }

    public void SetTexture(Texture2D texture)
    {
        mTextureOriginal = texture;
        mInputFieldWidth.text = string.Format("{0}", mTextureOriginal.width);
        mInputFieldHeight.text = string.Format("{0}", mTextureOriginal.height);
        // Setting the field texts fires both input handlers, which may rewrite the other field
        // when the toggle is on. UpdateSize then lays out the preview once more.
        mImageView.mImage.texture = texture;

        UpdateSize();
    }

    public void OnButtonCancelPressed()
    {
        SceneManager.LoadScene("SceneMain");
    }

    public void OnButtonResetPressed()
    {
        mInputFieldWidth.text = string.Format("{0}", mTextureOriginal.width);
        mInputFieldHeight.text = string.Format("{0}", mTextureOriginal.height);
        UpdateSize();
    }

    public void OnButtonOkPressed()
    {
        OnButtonApplyResizePressed();
        // If the typed size was unusable, the apply step returns early and mTextureOriginal is
        // still the app's current texture, so nothing is added. Any applied resize, even to the
        // same size, produces a new texture that is added.
        if (mTextureOriginal != App.Instance().mHistoryList.Current())
        {
            App.Instance().AddHistory(mTextureOriginal);
        }
        SceneManager.LoadScene("SceneMain");
    }

    public void OnButtonApplyResizePressed()
    {
        // Text that is empty or not a number reads as 0, and a size below 1 leaves the picture as
        // it is, since it cannot be used to make a texture.
        int width, height;
        int.TryParse(mInputFieldWidth.text, out width);
        int.TryParse(mInputFieldHeight.text, out height);
        if (width < 1 || height < 1) return;

        // A temporary target of the typed size. The material samples the whole original, so the
        // blit stretches it to fit, and clamp wrapping keeps edge pixels from sampling the
        // opposite edge.
        RenderTexture renderTexture = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.ARGB32);
        mTextureOriginal.wrapMode = TextureWrapMode.Clamp;
        renderTexture.wrapMode = TextureWrapMode.Clamp;
        renderTexture.DiscardContents();
        mMaterialResize.SetTexture("_MainTex", mTextureOriginal);
        Graphics.Blit(null, renderTexture, mMaterialResize);

        // ReadPixels reads from the active render texture. The new texture replaces the original
        // through SetTexture before active is cleared and the temporary target is released.
        RenderTexture.active = renderTexture;
        Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
        texture.wrapMode = TextureWrapMode.Clamp;
        texture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        texture.Apply();

        SetTexture(texture);

        RenderTexture.active = null;
        RenderTexture.ReleaseTemporary(renderTexture);
    }

    public void OnInputFieldValueWidthChanged(string value)
    {
        int width;
        int.TryParse(mInputFieldWidth.text, out width);

        if (mToggleConstraintsRatio.isOn)
        {
            // Height follows the original aspect ratio, for example a width of 800 on a 1600x1200
            // original gives a height of 600. It is set without firing the height handler, so the
            // typed width stays as typed.
            int height = Mathf.RoundToInt((width * mTextureOriginal.height) / (float)mTextureOriginal.width);
            mInputFieldHeight.SetTextWithoutNotify(string.Format("{0}", height));
        }

        UpdateSize();
    }

    public void OnInputFieldValueHeightChanged(string value)
    {
        int height;
        int.TryParse(mInputFieldHeight.text, out height);

        if (mToggleConstraintsRatio.isOn)
        {
            // Width follows the aspect ratio, so a height of 540 on a 1920x1080 original gives
            // 960, and an empty field reads as 0 and gives 0.
            int width = Mathf.RoundToInt((height * mTextureOriginal.width) / (float)mTextureOriginal.height);
            mInputFieldWidth.SetTextWithoutNotify(string.Format("{0}", width));
        }

        UpdateSize();
    }

    public void OnTogglePressed(bool value)
    {
        // Turning the lock on rebuilds the height from the current width; turning it off leaves
        // both fields as they are.
        if (mToggleConstraintsRatio.isOn)
        {
            int width;
            int.TryParse(mInputFieldWidth.text, out width);
            int height = Mathf.RoundToInt((width * mTextureOriginal.height) / (float)mTextureOriginal.width);
            mInputFieldHeight.SetTextWithoutNotify(string.Format("{0}", height));
        }

        UpdateSize();
    }

    public void UpdateSize()
    {
        int width, height;
        int.TryParse(mInputFieldWidth.text, out width);
        int.TryParse(mInputFieldHeight.text, out height);

        // The typed size is fitted into the view with a border of 10 and shown at scale 1,
        // centred. A view 800 wide and a fitted width of 600 give x = 100. The texture itself is
        // not changed until Ok.
        int border = 10;

        Vector2 fitSize = FreeImageView.GetFitSize(new Vector2(width, height), mImageView.mRectTransformView.rect.size, border);

        mImageView.SetImageSize(fitSize);
        mImageView.SetImageScale(1.0f);
        mImageView.SetImagePosition(new Vector2(
            ((mImageView.mRectTransformView.rect.width - fitSize.x) * 0.5f),
            ((mImageView.mRectTransformView.rect.height - fitSize.y) * 0.5f)
            ));

        mTextImageSize.SetStringFormatArgs(width, height);
    }
}
