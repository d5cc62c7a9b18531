/*
 * Splash screen that picks the UI language from the system language, waits three seconds of frame
 * time and then opens either the disclaimer or the home scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneSplash : MonoBehaviour
{
    private float mTimeTemp = 0;
    private const float mTimeTotal = 3;

    private void Awake()
    {
        if (Application.systemLanguage == SystemLanguage.Chinese ||
            Application.systemLanguage == SystemLanguage.ChineseSimplified)
        {
            LanguageServer.SetLanguage(LanguageChinese.Instance());
        }
        else
        {
            LanguageServer.SetLanguage(LanguageEnglish.Instance());
        }
    }

    private void Update()
    {
        mTimeTemp += Time.deltaTime;

        if (mTimeTemp >= mTimeTotal)
        {
            OnSplashEnd();
        }
    }

    private void OnSplashEnd()
    {
        int tempHaveAccepted = PlayerPrefs.GetInt("HaveAcceptedTheDisclaimer", 0);

        // Any stored value other than 1, including the default of 0 when the key is missing, sends
        // the user to the disclaimer.
        if (tempHaveAccepted != 1)
        {
            SceneManager.LoadScene("SceneDisclaimer");
        }
        else
        {
            SceneManager.LoadScene("SceneHome");
        }
    }
}
