/*
 * Home screen controller: Start finds the window's four buttons and connects them to opening a
 * photo through the app, the about and disclaimer scenes, and quitting.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SceneHome : MonoBehaviour
{
    private void Start()
    {
        Transform objectWindow = transform.Find("Window");

        objectWindow.Find("ButtonOpen").GetComponent<Button>().onClick.AddListener(OnButtonOpenPressed);
        objectWindow.Find("ButtonAbout").GetComponent<Button>().onClick.AddListener(OnButtonAboutPressed);
        objectWindow.Find("ButtonDisclaimer").GetComponent<Button>().onClick.AddListener(OnButtonDisclaimerPressed);
        objectWindow.Find("ButtonExit").GetComponent<Button>().onClick.AddListener(OnButtonExitPressed);
    }

    public void OnButtonOpenPressed()
    {
        App.Instance().OpenPhoto();
    }

    public void OnButtonAboutPressed()
    {
        SceneManager.LoadScene("SceneAbout");
    }

    public void OnButtonDisclaimerPressed()
    {
        SceneManager.LoadScene("SceneDisclaimer");
    }

    public void OnButtonExitPressed()
    {
        // Application.Quit has no effect in the Unity editor and on some platforms.
        Application.Quit();
    }
}
