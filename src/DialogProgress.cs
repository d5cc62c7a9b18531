/*
 * Shows a progress window while a PNThread runs and reports when the thread ends. StartThread
 * stores the thread and the finish callback, sets the title and shows the progress bar, the
 * spinning image or nothing, according to UIType, before starting the thread. Each frame Update
 * polls the thread: while it reports unfinished, Update redraws the bar or rotates the spinner,
 * and once it reports finished, Update clears its state, hides the window and runs the callback.
 * Start must run before StartThread, since it gathers the child references that StartThread uses.
 */
using UnityEngine;

public class DialogProgress : MonoBehaviour
{
    // type
    public enum UIType { ProgressBar, RoundRotate, None }
    /// <summary>
    /// Called with no arguments once the polled thread reports it is finished.
    /// </summary>
    public delegate void OnThreadFinished();

    // ui
    private UIType mUIType;
    /// <summary>
    /// Set by StartThread and cleared by Update once the thread reports finished; while it is null,
    /// Update does nothing.
    /// </summary>
    private PNThread mThread;
    private OnThreadFinished mOnFinishedEvent;

    private GameObject mDialogObject, mObjectProgressBar;
    private RectTransform mRectTransformBackground, mRectTransformFill, mRectTransformAnimation;
    private LanguageClient mTextTitle, mTextProgress;
    
    /// <summary>
    /// Start.
    /// </summary>
    private void Start()
    {
        mThread = null;
        mOnFinishedEvent = null;

        mDialogObject = transform.Find("Object").gameObject;

        Transform window = mDialogObject.transform.Find("Window");
        mObjectProgressBar = window.Find("ProgressBar").gameObject;
        mTextTitle = window.Find("Text").GetComponent<LanguageClient>();
        mTextProgress = mObjectProgressBar.transform.Find("Text").GetComponent<LanguageClient>();
        mRectTransformBackground = mObjectProgressBar.transform.Find("ImageBackground").GetComponent<RectTransform>();
        mRectTransformFill = mObjectProgressBar.transform.Find("ImageFill").GetComponent<RectTransform>();
        mRectTransformAnimation = window.Find("Animation").GetComponent<RectTransform>();
    }

    /// <summary>
    /// Update.
    /// </summary>
    private void Update()
    {
        // if exists an thread
        if (null != mThread)
        {
            // update it
            if (mThread.Update())
            {
                // The callback is cleared before it runs, so it fires at most once per
                // StartThread, and a StartThread that it makes is kept.
                OnThreadFinished onFinishedEvent = mOnFinishedEvent;
                mOnFinishedEvent = null;
                mThread = null;

                // hide the ui
                if (mDialogObject.activeSelf)
                    mDialogObject.SetActive(false);

                // wait thread finished
                if (null != onFinishedEvent)
                {
                    // Runs after the window is hidden and the state is cleared, so the callback
                    // can call StartThread again and show a new window.
                    onFinishedEvent();
                }
            }
            else
            {
                // update the progress bar
                if (mUIType == UIType.ProgressBar)
                {
                    // mProgress is scaled to a whole percentage by truncation, so 0.426 gives 42;
                    // the fill keeps the background height and takes that fraction of its width,
                    // so 0.5 of a background 300 wide gives 150.
                    mTextProgress.SetStringFormatArgs((int)(mThread.mProgress * 100.0f));
                    mRectTransformFill.sizeDelta = new Vector2(
                        mRectTransformBackground.rect.width * mThread.mProgress,
                        mRectTransformBackground.rect.height);
                }

                // update the rotation ball
                if (mUIType == UIType.RoundRotate)
                {
                    Vector3 euler = mRectTransformAnimation.localRotation.eulerAngles;
                    // Subtracting deltaTime times 360 turns the image one full turn per second in
                    // the negative z direction, whatever the frame rate.
                    euler.z -= Time.deltaTime * 360.0f;
                    mRectTransformAnimation.localRotation = Quaternion.Euler(euler);
                }
            }
        }
    }

    /// <summary>
    /// Start thread and show ui.
    /// </summary>
    public void StartThread(PNThread thread, string titleKey = "ProgressDialogS2",
        UIType uiType = UIType.RoundRotate, OnThreadFinished onFinishedEvent = null)
    {
        // setup
        mThread = thread;
        // Replaces any earlier callback, and the earlier thread is no longer polled.
        mOnFinishedEvent = onFinishedEvent;

        mTextTitle.SetString(titleKey);

        // control flags
        mUIType = uiType;
        // With None the window stays hidden, but Update still polls the thread and runs the
        // callback.
        bool valid = mUIType != UIType.None;
        bool valid_progress = mUIType == UIType.ProgressBar;
        bool valid_anim = mUIType == UIType.RoundRotate;

        if (mDialogObject.activeSelf != valid)
            mDialogObject.SetActive(valid);

        if (mObjectProgressBar.activeSelf != valid_progress)
            mObjectProgressBar.SetActive(valid_progress);

        if (mRectTransformAnimation.gameObject.activeSelf != valid_anim)
            mRectTransformAnimation.gameObject.SetActive(valid_anim);

        // start thread
        mThread.Start();
    }
}
