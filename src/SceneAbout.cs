/*
 * Hooks the Window/Content/ButtonCancel button to a handler that loads SceneHome; if that child
 * path is renamed, Find returns null and Start throws.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SceneAbout : MonoBehaviour
{
    private void Start()
    {
        Transform rootWindow = transform.Find("Window");
        Transform rootContent = rootWindow.Find("Content");
        GameObject objectButtonCancel = rootContent.Find("ButtonCancel").GetComponent<Button>().gameObject;
        objectButtonCancel.GetComponent<Button>().onClick.AddListener(OnButtonBackPressed);
    }
    public void OnButtonBackPressed()
    {
        SceneManager.LoadScene("SceneHome");
    }
}
