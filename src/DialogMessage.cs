/*
 * Shows a message panel with an icon, a title, body text and up to two buttons, and hides it
 * again. Start looks up child objects by fixed names under "Body", loads the five icon textures
 * from Resources, wires both button clicks and hides the panel, so Show relies on Start having run
 * first. Show picks the icon from the message type, sets the texts, stores the per-button
 * callbacks and toggles each button by whether its title is null. A button click only forwards to
 * the stored callback, and the panel stays visible until Hide is called.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// DialogMessage class.
/// </summary>
public class DialogMessage : MonoBehaviour
{
    // type
    public enum MessageType { Information, Warning, Success, Error, Question }
    /// <summary>
    /// Parameterless handler invoked when the matching button is clicked.
    /// </summary>
    public delegate void ButtonPressedCallback();

    /// <summary>
    /// The "Body" child whose active state Show and Hide toggle, so the object carrying this script
    /// itself stays active.
    /// </summary>
    private GameObject mObjectDialog = null;
    /// <summary>
    /// LanguageClient components that receive their text through SetString.
    /// </summary>
    private LanguageClient mTextTitle, mTextContent, mTextButtonOk, mTextButtonCancel;
    private Button mButtonOk, mButtonCancel;
    private RawImage mImageIcon;

    /// <summary>
    /// Loaded once in Start from the Resources folder "DialogMessage" and reused by every Show.
    /// </summary>
    private Texture2D mIconInformation, mIconSuccess, mIconError, mIconWarning, mIconQuestion;

    private MessageType mMessageType;

    private ButtonPressedCallback mOnButtonOkPressedCallback;
    private ButtonPressedCallback mOnButtonCancelPressedCallback;
    
    /// <summary>
    /// Start.
    /// </summary>
    private void Start()
    {
        // dialog message
        Transform dialog_message = transform.Find("Body");

        // window
        Transform window = dialog_message.Find("Window");

        // title bar
        Transform title_bar = window.Find("TitleBar");

        // content
        Transform content = window.Find("Content");

        // bottom bar
        Transform bottom_bar = content.Find("BottomBar");

        mObjectDialog = dialog_message.gameObject;

        // Each lookup uses a fixed child name, so a renamed child makes Find return null and the
        // GetComponent call on it throws.
        mButtonOk = bottom_bar.Find("ButtonOk").GetComponent<Button>();
        mButtonCancel = bottom_bar.Find("ButtonCancel").GetComponent<Button>();
        mImageIcon = content.Find("ImageIcon").GetComponent<RawImage>();
        mButtonOk.onClick.AddListener(OnButtonOkPressed);
        mButtonCancel.onClick.AddListener(OnButtonCancelPressed);
        mTextButtonOk = mButtonOk.transform.Find("Text").GetComponent<LanguageClient>();
        mTextButtonCancel = mButtonCancel.transform.Find("Text").GetComponent<LanguageClient>();

        mTextTitle = content.Find("TextTitle").GetComponent<LanguageClient>();
        mTextContent = content.Find("TextContent").GetComponent<LanguageClient>();

        mIconInformation = Resources.Load<Texture2D>("DialogMessage/IconInformation");
        mIconSuccess = Resources.Load<Texture2D>("DialogMessage/IconSuccess");
        mIconError = Resources.Load<Texture2D>("DialogMessage/IconError");
        mIconWarning = Resources.Load<Texture2D>("DialogMessage/IconWarning");
        mIconQuestion = Resources.Load<Texture2D>("DialogMessage/IconQuestion");
        
        // Callbacks start empty, so a click before the first Show does nothing.
        mOnButtonOkPressedCallback = null;
        mOnButtonCancelPressedCallback = null;

        Hide();
    }
    
    /// <summary>
    /// Show.
    /// </summary>
    public void Show(MessageType type, string title, string content, string okButtonTitle = "", string cancelButtonTitle = "", ButtonPressedCallback okButtonCallback = null, ButtonPressedCallback cancelButtonCallback = null)
    {
        // The default branch covers values cast into the enum outside its five members and falls
        // back to the information icon.
        switch (type)
        {
            case MessageType.Information:
                mImageIcon.texture = mIconInformation;
                break;

            case MessageType.Warning:
                mImageIcon.texture = mIconWarning;
                break;

            case MessageType.Success:
                mImageIcon.texture = mIconSuccess;
                break;

            case MessageType.Error:
                mImageIcon.texture = mIconError;
                break;

            case MessageType.Question:
                mImageIcon.texture = mIconQuestion;
                break;

            default:
                mImageIcon.texture = mIconInformation;
                break;
        }

        mTextTitle.SetString(title);
        mTextContent.SetString(content);

        // Only null hides a button, so the default empty string keeps it visible with an empty
        // label; for example, Show(MessageType.Error, t, c) shows both buttons, while passing null
        // for cancelButtonTitle hides Cancel.
        bool ok_valid = null != okButtonTitle;
        bool cancel_valid = null != cancelButtonTitle;

        // When a title is null, the callback stored for that button is left as it was.
        if (ok_valid)
        {
            mTextButtonOk.SetString(okButtonTitle);
            mOnButtonOkPressedCallback = okButtonCallback;
        }

        if (cancel_valid)
        {
            mTextButtonCancel.SetString(cancelButtonTitle);
            mOnButtonCancelPressedCallback = cancelButtonCallback;
        }

        // SetActive is called only when the current state differs from the wanted one.
        if (mButtonOk.gameObject.activeSelf != ok_valid)
            mButtonOk.gameObject.SetActive(null != okButtonTitle);

        if (mButtonCancel.gameObject.activeSelf != cancel_valid)
            mButtonCancel.gameObject.SetActive(null != cancelButtonTitle);

        mObjectDialog.SetActive(true);
    }
    
    /// <summary>
    /// Hide.
    /// </summary>
    public void Hide()
    {
        mObjectDialog.SetActive(false);
    }

    /// <summary>
    /// Clicking does not hide the dialog; the callback has to call Hide if the dialog should close.
    /// </summary>
    private void OnButtonOkPressed()
    {
        if (null != mOnButtonOkPressedCallback)
            mOnButtonOkPressedCallback();
    }

    private void OnButtonCancelPressed()
    {
        if (null != mOnButtonCancelPressedCallback)
            mOnButtonCancelPressedCallback();
    }
}
