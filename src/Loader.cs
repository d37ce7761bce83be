/*
 * Runs the start screen: a name of at least two characters is saved to PlayerPrefs, then the start
 * button loads the Game scene asynchronously while a slider follows its progress.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Loader : MonoBehaviour
{
    private AsyncOperation loadingOp;
    public InputField playerName;
    public Text error;
    public Color errorColor;
    
    public Slider slider;
    
    public GameObject btn_start;
    public GameObject ysAndMore;
    private void Awake()
    {
        Application.targetFrameRate = 60;
    }

    void Start()
    {
        // The stored name goes back to the default on every launch and changes only when
        // OnButtonPressed accepts a name.
        PlayerPrefs.SetString("PlayerName","你");
        slider.gameObject.SetActive(false);
    }

    public void OnButtonPressed()
    {
        if (playerName.text.Length < 2)
        {
            // The error text fades in over 0.1 seconds and out over 3.
            error.DOColor(errorColor, 0.1f).OnComplete(() =>
            {
                error.DOColor(new Color(errorColor.r, errorColor.g, errorColor.b, 0), 3f);
            });
            return;
        }
        PlayerPrefs.SetString("PlayerName",playerName.text);
        btn_start.SetActive(true);
        playerName.transform.parent.gameObject.SetActive(false);
    }

    IEnumerator LoadGame()
    {
        btn_start.SetActive(false);
        ysAndMore.SetActive(false);
        slider.value = slider.minValue;
        slider.gameObject.SetActive(true);
        playerName.transform.parent.gameObject.SetActive(false);
        yield return new WaitForSeconds(0.1f);
        loadingOp = Application.LoadLevelAsync ("Game");
    }

    public void OnBtnStartGame()
    {
        StartCoroutine(LoadGame());
    }

    private void Update()
    {
        // loadingOp stays null until LoadGame starts the load, so the slider is left alone before
        // then.
        if (loadingOp != null)
        {
            slider.value = loadingOp.progress;
        }
    }
}
