/*
 * Runs one level of a turn-based building-destruction match between the player and an opponent
 * with a generated name. Start reads the saved level, LoadLevel activates an environment and a
 * building under the spawn transforms, and Init sizes every score bar to the buildings' combined
 * maximum before starting WinCheck. Turns alternate through SwitchTurn whenever
 * BombTrigger.Exploded is invoked. WinCheck polls until every building is destroyed, then picks
 * the winner, saves the next level and shows the result. Physics advances in FixedUpdate only
 * while IsPhysics is set, and LoadNext reloads the scene so Start reads the saved level again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// When set, LoadBuilding uses this building instead of one chosen by level, and a win does not
    /// advance the saved level.
    /// </summary>
    [SerializeField] Building testBuilding;
    /// <summary>
    /// When set, this replaces the level-based environment choice.
    /// </summary>
    [SerializeField] Enviroment testEnv;
    
    [SerializeField] Light light;
    [SerializeField] private Shoot shoot;
    [SerializeField] Color yourColor;
    [SerializeField] Color enemyColor;

    [SerializeField] List<Building> buildings;
    [SerializeField] private PlayerScore player;
    [SerializeField] private PlayerScore enemy;
    [SerializeField] private PlayerScore topScore;
    [SerializeField] private TMPro.TextMeshProUGUI toplevel;

    [SerializeField] private Text winsText;
    
    
    [SerializeField] private TMPro.TextMeshProUGUI topNextLevel;
    [SerializeField] private Victory win;
    [SerializeField] private GameObject loading;
    [SerializeField] private GameObject confetti;
    [SerializeField] private Transform buildingSpawn;
    [SerializeField] private Transform envSpawn;
    [SerializeField] private Text message;
    [SerializeField] private Image img;
    
    [SerializeField] AudioClip winSound;
    [SerializeField] AudioClip loseLose;
    [SerializeField] AudioClip start;
    [SerializeField] AudioClip turnChange;
    
    
    public static GameManager Instance;
    public AudioSource audio;
    /// <summary>
    /// Side that gets the last-hit bonus; WinCheck sets it for the opening turn and SwitchTurn sets
    /// it to the side that just fired.
    /// </summary>
    public PlayerScore activePlayer;
    public Shoot Shooter => shoot;
    public int CurrentLevel { get; private set; }

    public bool IsWinner { get; private set; }
    public Enviroment CurrentEnv { get; private set; }
    public bool IsPlaying { get; private set; }
    public bool IsPhysics { get; private set; }

    /// <summary>
    /// Sum of maxScore over the loaded buildings, e.g. buildings worth 300 and 400 give 700; every
    /// bar uses it as its maximum.
    /// </summary>
    private int _maxScore;

    /// <summary>
    /// Keeps the first instance as Instance and destroys later ones. The loading screen stays up
    /// until Init hides it, and the serialized list is replaced by an empty one for LoadBuilding to
    /// fill.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }

        loading.SetActive(true);
        buildings = new List<Building>();
        Application.targetFrameRate = 60;
    }

    /// <summary>
    /// Level 1 needs 1 star, levels 2 to 9 need 7, and any later level needs 10.
    /// </summary>
    public int GetNumStarsToUnlock()
    {
        if(CurrentLevel==1)
            return 1;
        
        if(CurrentLevel<10)
            return 7;
        return 10;
    }

    void Start()
    {
        // LoadLevel must run before Init, because Init sums maxScore over the buildings that
        // LoadBuilding adds.
        CurrentLevel = PlayerPrefs.GetInt("CurrentLevel", 1);
        LoadLevel();
        Init();
        audio.PlayOneShot(start);
    }


    public void LoadNext()
    {
        // Reloading is enough to advance, since WinCheck has already saved CurrentLevel + 1 and
        // Start reads it back.
        ReloadScene();
    }
    
    private void Init()
    {
        // Plain assignment makes SwitchTurn the only Exploded handler; OnDestroy removes it.
        BombTrigger.Exploded = SwitchTurn;
        var color = Color.gray;
        message.text = $"第 {CurrentLevel} 关";
        message.color = color;
        message.transform.localScale = Vector3.zero;
        message.transform.DOScale(Vector3.one, 0.3f).OnComplete(() =>
        {
            message.DOColor(new Color(color.r, color.g, color.b, 0), 0.7f);
        });
        _maxScore = 0;

        foreach (var building in buildings)
        {
            _maxScore += building.maxScore;
        }
        
        player.SetScore(_maxScore);
        player.SetName(PlayerPrefs.GetString("PlayerName", "你"));
        enemy.SetScore(_maxScore);
        // About one time in five, a number from 0 to 99 is appended to the generated name.
        enemy.SetName(AINamesGenerator.Utils.GetRandomName()+ (UnityEngine.Random.value>0.8f? UnityEngine.Random.Range(0,100).ToString():""));
        topScore.SetScore(_maxScore);
        toplevel.text = CurrentLevel.ToString();
        topNextLevel.text = (CurrentLevel + 1).ToString();
        
        // The player always opens level 1; on later levels the player opens with probability 0.7,
        // otherwise the opponent does.
        shoot.interactable  = CurrentLevel==1||UnityEngine.Random.value<0.7;
        shoot.Init(shoot.interactable);
        StartCoroutine(WinCheck());
        loading.SetActive(false);
    }

    private void LoadLevel()
    {
        LoadEnviroment();
        LoadBuilding();
        LogLevelStartedEvent(CurrentLevel);
    }

    private void LoadEnviroment()
    {
        if (testEnv)
        {
            CurrentEnv = testEnv;
        }
        else
        {
            // Each environment lasts three levels and the choice wraps: with 4 children, levels 3
            // to 5 use child 1 and level 12 returns to child 0.
            var id = (CurrentLevel / 3) % envSpawn.childCount;
            CurrentEnv = envSpawn.GetChild(id).GetComponent<Enviroment>();
        }

        CurrentEnv.gameObject.SetActive(true);
        CurrentEnv.SetFog();
        light.intensity = CurrentEnv.lightValue;
    }

    private void LoadBuilding()
    {
        if (testBuilding)
        {
            buildings.Add(testBuilding);
        }
        else
        {
            var id = GetNextLevelId();
            var building = buildingSpawn.GetChild(id).GetComponent<Building>();
            // The building takes its materials from CurrentEnv, so LoadEnviroment has to run
            // first.
            building.SetEnvMaterial(CurrentEnv.GetEnvMaterials());
            building.gameObject.SetActive(true);
            buildings.Add(building);
        }
        
        
    }

    /// <summary>
    /// Levels walk the buildings in index order, and each full pass adds one more shuffle of the
    /// index list. With 5 buildings, level 7 gives shuffleCount (7 - 1) / 5 = 1 and index 7 % 5 - 1
    /// = 1. Level 5 gives 5 % 5 - 1 = -1, which the conditional maps to the last index, 4.
    /// </summary>
    private int GetNextLevelId()
    {
        var levelIds = new List<int>();

        
        for (int i = 0; i < buildingSpawn.childCount; i++)
        {
            levelIds.Add(i);
        }

        int shuffleCount = (CurrentLevel - 1) / buildingSpawn.childCount;
        Extentions.ResetRandom();
        for (int i = 0; i < shuffleCount; i++)
        {
            levelIds.Shuffle();
        }

        int levelId = (CurrentLevel % buildingSpawn.childCount - 1 < 0?
            buildingSpawn.childCount - 1 : CurrentLevel % buildingSpawn.childCount - 1);

        return levelIds[levelId];
    }

    /// <summary>
    /// Maps the bullets at indices 1 to 3 to counts. Level 1 always gives 4, 2 and 1; later levels
    /// use Random.Range with an exclusive upper bound, so 2 to 4, 1 to 2 and 0 to 1.
    /// </summary>
    public Dictionary<Bullet, int> GetRewards()
    {
        var rewards = new Dictionary<Bullet, int>();

        
        rewards.Add(GameDB.Instance.bullets[1], CurrentLevel == 1 ? 4 : UnityEngine.Random.Range(2, 5));
        rewards.Add(GameDB.Instance.bullets[2], CurrentLevel == 1 ? 2 : UnityEngine.Random.Range(1, 3));
        rewards.Add(GameDB.Instance.bullets[3], CurrentLevel == 1 ? 1 : UnityEngine.Random.Range(0, 2));

        return rewards;
    }

    public Bullet GetRandomBullet()
    {
        // The draw covers 0 to 100, 101 values: 0 to 55 keep bullet 1 (56 values), 56 to 84 give
        // bullet 2 (29) and 85 to 100 give bullet 3 (16).
        var value = UnityEngine.Random.Range(0, 101);
        var id = 1;
        if (value > 55 && value < 85)
        {
            id = 2;
        }else if (value >= 85)
        {
            id = 3;
        }
        return GameDB.Instance.bullets[id];
    }

    /// <summary>
    /// After a one-second wait this enables play and physics and shows the first turn banner, then
    /// checks every half second whether all buildings report IsDestroyed; an empty list ends the
    /// loop at its first check.
    /// </summary>
    private IEnumerator WinCheck()
    {
        var finished = false;
        yield return new WaitForSeconds(1f);
        activePlayer = shoot.interactable ? player : enemy;
        IsPlaying = true;
        IsPhysics = true;
        message.text = activePlayer.GetName() +" 的回合";
        if (shoot.interactable)
        {
            audio.PlayOneShot(turnChange);
        }
        var color = shoot.interactable ? yourColor : enemyColor;
        message.color = color;
        message.transform.localScale = Vector3.zero;
        message.transform.DOScale(Vector3.one, 0.3f).OnComplete(() =>
        {
            message.DOColor(new Color(color.r,color.g,color.b,0), 1f);
        });
        
        img.DOColor(color, 0.5f).OnComplete(() =>
        {
            img.DOColor(new Color(color.r, color.g, color.b, 0.3f), 1f);
        });
        
        while (!finished)
        {
            yield return new WaitForSeconds(0.5f);
            finished = true;
            foreach (var building in buildings)
            {
                if (!building.IsDestroyed)
                {
                    finished = false;
                    break;
                }
            }

        }
        IsPlaying = false;
        // The side whose shot ended the match gets a seventh of the maximum by integer division,
        // e.g. 100 when _maxScore is 700.
        activePlayer.AddScore(_maxScore/7,$"最后一击 +{_maxScore/7}");
        
        // A tie goes to the player.
        IsWinner = player.GetScore >= enemy.GetScore;
        var source = IsWinner ? player.GetName() : enemy.GetName();
        winsText.text = source + " 获胜!";
        message.text = IsWinner? "胜 利" : "败 北";
        var endColor = IsWinner ? yourColor : enemyColor;
        // Pausing stops the fade started by the turn banner, so the result text stays visible.
        message.DOPause();
        message.color = endColor;
        message.transform.localScale = Vector3.zero;
        message.transform.DOScale(Vector3.one*1.5f, 0.3f).OnComplete(() =>
        {
            message.color = endColor;
            message.transform.DOPause();
            message.DOPause();
        });
        yield return new WaitForSeconds(0.7f);
        
        if (IsWinner)
        {
            audio.PlayOneShot(winSound);
            yield return new WaitForSeconds(0.1f);
            confetti.SetActive(IsWinner);
            if (!testBuilding)
            {
                // Only a won level is saved as passed, and never while a test building is in use.
                PlayerPrefs.SetInt("CurrentLevel",CurrentLevel+1);
            }
        }
        // The global time scale takes shoot.time before the result panel appears.
        Time.timeScale = shoot.time;
        yield return new WaitForSeconds(0.7f);
        if (IsWinner)
        {
            // Stars are the integer ratio of player to enemy score, clamped to 1 to 3, with an
            // enemy score of 0 or less treated as 1. For example, 500 against 200 gives 2 and 500
            // against 0 gives 3.
            var minScore = enemy.GetScore <= 0 ? 1 : enemy.GetScore;
            var stars = Mathf.Clamp(player.GetScore / minScore, 1, 3);
            win.Win(stars);
            LogLevelCompleteEvent(CurrentLevel);
        }
        else
        {
            audio.PlayOneShot(loseLose);
            win.Lose();
            LogLevelFailedEvent(CurrentLevel);
        }
           
        
        // With IsPhysics off, FixedUpdate stops stepping the simulation under the result panel.
        IsPhysics = false;
    }

    public void ShowLoadingScreen()
    {
        loading.SetActive(true);
    }

    /// <summary>
    /// The loading screen is shown before the same scene reloads, which resets all of its state.
    /// </summary>
    public void ReloadScene()
    {
        ShowLoadingScreen();
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }


    /// <summary>
    /// shoot.interactable still describes the side that just fired, so activePlayer points at the
    /// shooter through the delay; the turn flips in SwitchDelayedTurn.
    /// </summary>
    private void SwitchTurn()
    {
        activePlayer = shoot.interactable ? player : enemy;
        StartCoroutine(SwitchDelayedTurn());

    }

    /// <summary>
    /// After half a second, hands the turn to the other side unless WinCheck has already ended
    /// play; in that case the flip and the banner are skipped.
    /// </summary>
    private IEnumerator SwitchDelayedTurn()
    {
        yield return new WaitForSeconds(.5f);
        if (!IsPlaying)
        {
            yield break;
        }

        shoot.interactable = !shoot.interactable;
        var source = shoot.interactable ? player.GetName() : enemy.GetName();
        message.text = source+ " 的回合";
        var color = shoot.interactable ? yourColor : enemyColor;
        message.color = color;
        message.transform.localScale = Vector3.zero;
        message.transform.DOScale(Vector3.one, 0.3f).OnComplete(() =>
        {
            message.DOColor(new Color(color.r, color.g, color.b, 0), 1f);
        });
        
        img.DOColor(color, 0.5f).OnComplete(() =>
        {
            img.DOColor(new Color(color.r, color.g, color.b, 0.3f), 1f);
        });
        // The turn sound plays only when the turn passes to the player.
        if (shoot.interactable)
        {
            audio.PlayOneShot(turnChange);
        }
    }

    private void FixedUpdate()
    {
        // Physics.Simulate is called one fixed step at a time, and only between the first turn and
        // the result.
        if (!IsPhysics)
        {
            return; 
        }
        
        Physics.Simulate(Time.fixedDeltaTime);
    }

    private void OnDestroy()
    {
        BombTrigger.Exploded -= SwitchTurn;
    }

    /// <summary>
    /// HideWin and ShowWin toggle the banner text object used for the level, turn and result
    /// messages.
    /// </summary>
    public void HideWin()
    {
        message.gameObject.SetActive(false);
    }

    public void ShowWin()
    {
        message.gameObject.SetActive(true);
    }
    
    /// <summary>
    /// LoadLevel and WinCheck report the level number to these three methods when a level starts,
    /// fails or is completed.
    /// </summary>
    public void LogLevelStartedEvent(int levelNumber)
    {
        
    }

    public void LogLevelFailedEvent(int levelNumber)
    {
        
    }

    public void LogLevelCompleteEvent(int levelNumber)
    {
        
    }


}
