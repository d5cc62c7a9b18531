/*
 * Drives the main editing screen: Start looks up the UI children by hierarchy name, wires every
 * button, and shows the current image from the app-wide history. Each frame, Update keeps the zoom
 * slider in step with the view's scale. While the mouse is held on the compare button, Update
 * swaps in the original texture. Undo, redo and reset ask the App singleton for a texture, pass it
 * through SetTexture, and refresh button interactability. Menu items load tool scenes, and closing
 * asks for confirmation only when the history holds edits.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


public class SceneMain : MonoBehaviour
{
    FreeImageView mImageView = null;
    GameObject mObjectTopBar = null;
    GameObject mObjectMenuDialog = null;
    GameObject mObjectMenuMask = null;
    GameObject mObjectMessageDialog = null;
    DialogMessage mDialogMessage = null;
    Slider mSliderZoom = null;
    LanguageClient mTextZoom = null;

    Button mButtonClose = null;
    Button mButtonMenu = null;
    CustomButton mButtonReset = null;
    CustomButton mButtonUndo = null;
    CustomButton mButtonRedo = null;
    CustomButton mButtonCompare = null;
    CustomButton mButtonMenuBack = null;
    CustomButton mButtonFileSave = null;
    CustomButton mButtonFileClose = null;

    RectTransform mRectTransformButtonCompare = null;
    bool mIsCompareMode = false;
    static DialogMessage.ButtonPressedCallback bc;

    /// <summary>
    /// Every child name looked up here must exist; Transform.Find returns null for a missing one,
    /// and the following access throws.
    /// </summary>
    void Start()
    {
        Transform tfWindow = transform.Find("Window");
        Transform tfTitleBar = tfWindow.Find("TitleBar");
        Transform tfContent = tfWindow.Find("Content");
        Transform tfMenuDialog = tfWindow.Find("MenuDialog");
        Transform tfMessageDialog = tfWindow.Find("MessageDialog");
        Transform tfTopBar = tfContent.Find("TopBar");
        Transform tfBottomBar = tfContent.Find("BottomBar");
        Transform tfView = tfContent.Find("View");
        Transform tfMenuDialogSystemBar = tfMenuDialog.Find("Window").Find("SystemBar");

        mObjectTopBar = tfTopBar.gameObject;
        mObjectMenuDialog = tfMenuDialog.gameObject;
        mObjectMenuMask = tfMenuDialog.Find("Window").Find("ToolsPanel").Find("ImageMask").gameObject;
        mObjectMessageDialog = tfMessageDialog.gameObject;
        mDialogMessage = mObjectMessageDialog.GetComponent<DialogMessage>();
        mImageView = tfView.GetComponent<FreeImageView>();
        mSliderZoom = tfBottomBar.Find("ZoomBar").Find("Slider").GetComponent<Slider>();
        mTextZoom = tfBottomBar.Find("ZoomBar").Find("Text").GetComponent<LanguageClient>();

        mButtonClose = tfTitleBar.Find("ButtonClose").GetComponent<Button>();
        mButtonMenu = tfTopBar.Find("ButtonMenu").GetComponent<Button>();
        mButtonReset = tfTopBar.Find("ButtonReset").GetComponent<CustomButton>();
        mButtonUndo = tfTopBar.Find("ButtonUndo").GetComponent<CustomButton>();
        mButtonRedo = tfTopBar.Find("ButtonRedo").GetComponent<CustomButton>();
        mButtonCompare = tfTopBar.Find("ButtonCompare").GetComponent<CustomButton>();
        mButtonMenuBack = tfMenuDialogSystemBar.Find("ButtonBack").GetComponent<CustomButton>();
        mButtonFileSave = tfMenuDialogSystemBar.Find("ButtonSave").GetComponent<CustomButton>();
        mButtonFileClose = tfMenuDialogSystemBar.Find("ButtonClose").GetComponent<CustomButton>();

        mButtonClose.onClick.AddListener(OnButtonCancelPressed);
        mButtonMenu.onClick.AddListener(OnButtonMenuPressed);
        mButtonReset.onClick.AddListener(OnButtonResetPressed);
        mButtonUndo.onClick.AddListener(OnButtonUndoPressed);
        mButtonRedo.onClick.AddListener(OnButtonRedoPressed);
        mButtonMenuBack.onClick.AddListener(OnButtonMenuBackPressed);
        mButtonFileSave.onClick.AddListener(OnButtonFileSavePressed);
        mButtonFileClose.onClick.AddListener(OnButtonFileClosePressed);
        mRectTransformButtonCompare = mButtonCompare.GetComponent<RectTransform>();

        // The menu dialog starts hidden and is shown only by the menu button.
        mObjectMenuDialog.SetActive(false);

        // Whatever texture is current in the shared history is what this scene displays on entry.
        SetTexture(App.Instance().mHistoryList.Current());
    }

    void Update()
    {
          // Scales are compared as whole percentages so float noise doesn't keep rewriting the
          // slider. Setting the slider fires onValueChanged, and since value/scale is then 1 the
          // position stays put.
          int valueZoom = Mathf.RoundToInt(mSliderZoom.value * 100);
          int valueView = Mathf.RoundToInt(mImageView.GetImageScale() * 100);
          if (valueZoom != valueView)
          {
              mSliderZoom.value = mImageView.GetImageScale();
          }

          // Compare mode is entered on a held mouse button over the button's rect rather than on a
          // click. The flag keeps the before texture from being reassigned every frame.
          if (mIsCompareMode == false && Input.GetMouseButton(0) && RectTransformUtility.RectangleContainsScreenPoint(mRectTransformButtonCompare, Input.mousePosition, mImageView.mCanvas.worldCamera))
          {
              mIsCompareMode = true;
              mImageView.mImage.texture = App.Instance().GetTextureBefore();
          }

          // Releasing the button anywhere restores the current history texture.
          if (mIsCompareMode == true && !Input.GetMouseButton(0))
          {
              mIsCompareMode = false;
              mImageView.mImage.texture = App.Instance().mHistoryList.Current();
          }
    }

    void SetTexture(Texture2D texture)
    {
          mImageView.SetImageTexture(texture, 30);
          // The slider range spans from the view's minimum scale up to 10 (1000%).
          mSliderZoom.minValue = mImageView.GetImageMinScale();
          mSliderZoom.maxValue = 10;
          mSliderZoom.onValueChanged.AddListener(OnSliderZoomValueChanged);

          // Any texture change cancels a pending compare-mode display.
          mIsCompareMode = false;
          UpdateButtonStates();
    }

    /// <summary>
    /// Indexes outside 1–19 only close the menu. Index 9 loads its scene additively and
    /// asynchronously, so this scene stays loaded beneath it; every other index replaces the scene.
    /// </summary>
    public void OnMenuDialogButtonItemPressed(int index)
    {
          mObjectMenuDialog.SetActive(false);

          if (index == 1)
          {
              SceneManager.LoadScene("SceneRotate");
          }
          if (index == 2)
          {
              SceneManager.LoadScene("SceneCrop");
          }
          if (index == 3)
          {
              SceneManager.LoadScene("SceneResize");
          }
          if (index == 4)
          {
              SceneManager.LoadScene("SceneCircleWarp");
          }
          if (index == 5)
          {
              SceneManager.LoadScene("SceneCircleRegionWarp");
          }
          if (index == 6)
          {
              SceneManager.LoadScene("SceneRegionPointWarp");
          }
          if (index == 7)
          {
              SceneManager.LoadScene("SceneRegionWarp");
          }
          if (index == 8)
          {
              SceneManager.LoadScene("SceneMLSWarp");
          }
          if (index == 9)
          {
              SceneManager.LoadSceneAsync("SceneCurveEdit", LoadSceneMode.Additive);
          }
          if (index == 10)
          {
              SceneManager.LoadScene("SceneCircleCopy");
          }
          if (index == 11)
          {
              SceneManager.LoadScene("SceneRegionClone");
          }
          if (index == 12)
          {
              SceneManager.LoadScene("SceneSkin");
          }
          if (index == 13)
          {
              SceneManager.LoadScene("SceneRemoveAcne");
          }
          if (index == 14)
          {
              SceneManager.LoadScene("SceneRemoveRedEye");
          }
          if (index == 15)
          {
              SceneManager.LoadScene("SceneHandDrawn");
          }
          if (index == 16)
          {
              SceneManager.LoadScene("SceneBlur");
          }

          if (index == 17)
          {
              SceneManager.LoadScene("SceneColorAdjust");
          }

          if (index == 18)
          {
              SceneManager.LoadScene("SceneErase");
          }

          if (index == 19)
          {
              SceneManager.LoadScene("SceneMosaic");
          }
    }

    void OnButtonMenuPressed()
    {
          // With no image, the mask panel is shown over the tools, and save and close are
          // disabled.
          bool hasImage = App.Instance().mHistoryList.Current() != null;
          bool hasMask = !hasImage;

          bool canSave = hasImage;
          bool canClose = hasImage;

          if (mButtonFileSave.interactable != canSave)
          {
              mButtonFileSave.interactable = canSave;
          }
          if (mButtonFileClose.interactable != canClose)
          {
              mButtonFileClose.interactable = canClose;
          }
          
          mObjectMenuMask.SetActive(hasMask);          
          mObjectMenuDialog.SetActive(true);
    }

    /// <summary>
    /// The title-bar close behaves exactly like the menu's file close.
    /// </summary>
    void OnButtonCancelPressed()
    {
          OnButtonFileClosePressed();
    }

    void OnButtonResetPressed()
    {
          string title = "SceneMainMessageResetS1";
          string content = "SceneMainMessageResetS2";
          string okButtonTitle = "SceneMainMessageResetS3";
          string cancelButtonTitle = "SceneMainMessageResetS4";
        
          // Confirming resets the history to its starting texture and redisplays it; cancelling
          // only hides the dialog.
          DialogMessage.ButtonPressedCallback okButtonCallback = () =>
          {
              SetTexture(App.Instance().ResetHistory());

              mDialogMessage.Hide();
              UpdateButtonStates();
          };
        
        
          DialogMessage.ButtonPressedCallback cancelButtonCallback = () =>
          {
              mDialogMessage.Hide();
          };
        
          DialogMessage.MessageType type = DialogMessage.MessageType.Question;
          mDialogMessage.Show(type, title, content, okButtonTitle, cancelButtonTitle, okButtonCallback, cancelButtonCallback);
    }

    void OnButtonUndoPressed()
    {
          SetTexture(App.Instance().UndoHistory());
          UpdateButtonStates();
    }

    void OnButtonRedoPressed()
    {
          SetTexture(App.Instance().RedoHistory());
          UpdateButtonStates();
    }

    void OnButtonMenuBackPressed()
    {
          mObjectMenuDialog.SetActive(false);
    }

    void OnButtonFileSavePressed()
    {
          App.Instance().SavePhoto();
    }

    /// <summary>
    /// More than one history entry means edits exist, so confirmation is required. Confirming
    /// clears the app state before returning home, and with a single entry the scene changes
    /// immediately.
    /// </summary>
    void OnButtonFileClosePressed()
    {
          if (App.Instance().mHistoryList.Count() > 1)
          {
              string title = "SceneMainMessageCloseS1";
              string content = "SceneMainMessageCloseS2";
              string okButtonTitle = "SceneMainMessageCloseS3";
              string cancelButtonTitle = "SceneMainMessageCloseS4";
              DialogMessage.ButtonPressedCallback okButtonCallback = () =>
              {
                  App.Instance().Clear();
                  SceneManager.LoadScene("SceneHome");
              };
              DialogMessage.ButtonPressedCallback cancelButtonCallback = () =>
              {
                  mDialogMessage.Hide();
              };
              DialogMessage.MessageType type = DialogMessage.MessageType.Question;
              mDialogMessage.Show(type, title, content, okButtonTitle, cancelButtonTitle, okButtonCallback, cancelButtonCallback);
          }
          else
          {
          SceneManager.LoadScene("SceneHome");
        }
    }

    /// <summary>
    /// Zoom is anchored at the view centre: new position = center − (center −
    /// position)·(value/scale). With center (400,300), position (100,100) and scale 1→2, the image
    /// moves to (−200,−100), keeping the centre pixel fixed.
    /// </summary>
    void OnSliderZoomValueChanged(float value)
    {
          // The label shows the scale as a truncated integer percentage.
          mTextZoom.SetStringFormatArgs((int)(value * 100));

          Vector2 position = mImageView.GetImagePosition();
          float scale = mImageView.GetImageScale();
          float multiple = value / scale;
          Vector2 center = mImageView.mRectTransformView.rect.size * 0.5f;
          mImageView.SetImageScale(value);
          mImageView.SetImagePosition(center - (center - position) * multiple);
          mImageView.UpateAdjust();
    }

    /// <summary>
    /// Interactable is assigned only when it differs, avoiding redundant UI state changes.
    /// </summary>
    void UpdateButtonStates()
    {
          bool canRedo = App.Instance().mHistoryList.CanRedo();
          bool canUndo = App.Instance().mHistoryList.CanUndo();
          bool canReset = App.Instance().mHistoryList.CanReset();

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
    }
}
