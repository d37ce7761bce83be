/*
 * Holds the sound and vibration toggles and the rename field. A toggle that is on means its
 * feature is off: IsSound and IsVibro return the negation, and the sound toggle sets
 * AudioListener.volume to 0. Both states persist in PlayerPrefs as 1 for on and 0 for off.
 */
using DG.Tweening;
using Rfilkov;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Settings : MonoBehaviour
{
    [SerializeField] private Toggle soundToggle;
    [SerializeField] private Toggle vibroToggle;
    
    [SerializeField] private TMP_InputField newName;
    [SerializeField] private TextMeshProUGUI error;
    [SerializeField] private Color errorColor;
    [SerializeField] private PlayerScore playerScore;

    public static Settings Instance;

    public bool IsSound => !soundToggle.isOn;
    public bool IsVibro => !vibroToggle.isOn;

    private void Awake()
    {
        if (!Instance)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
        
        // Saved states are applied before the listeners are attached, so loading them runs neither
        // handler and writes nothing back.
        soundToggle.isOn = PlayerPrefs.GetInt("Sound", 0) == 1;
        vibroToggle.isOn = PlayerPrefs.GetInt("Vibro", 0) == 1;
        AudioListener.volume = soundToggle.isOn?0:1;
        
        soundToggle.onValueChanged.AddListener(SwitchSound);
        vibroToggle.onValueChanged.AddListener(SwitchVibro);
    }

    void Start()
    {
        Vibration.Init();
    }

    private void SwitchSound(bool isOn)
    {
        AudioListener.volume = isOn?0:1;
        PlayerPrefs.SetInt("Sound",isOn?1:0);
    }
    
    private void SwitchVibro(bool isOn)
    {
        PlayerPrefs.SetInt("Vibro",isOn?1:0);
    }

    public void ChangeName()
    {
        // Names need at least three characters; a shorter one fades the error text in and out and
        // changes nothing.
        if (newName.text.Length < 3)
        {
            error.DOColor(errorColor, 0.1f).OnComplete(() =>
            {
                error.DOColor(new Color(errorColor.r, errorColor.g, errorColor.b, 0), 3f);
            });
            return;
        }
        // The new name goes on the given score bar at once and is saved for later games.
        playerScore.SetName(newName.text);
        PlayerPrefs.SetString("PlayerName",newName.text);
    }
}
