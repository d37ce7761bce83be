/*
 * Opens two fixed web pages, a privacy policy and a credits page, in the platform's browser.
 */
using UnityEngine;
using UnityEngine.Events;

public class OpenUrl : MonoBehaviour
{
    public void OpenPP()
    {
        Application.OpenURL("https://www.lordelia.com/privacy-policy-castle-smashers");
    }

    public void OpenCrd()
    {
        Application.OpenURL("https://www.lordelia.com");
    }
}
