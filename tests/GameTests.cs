/*
 * Drives the game's scenes through whole player flows and checks what the screens, PlayerPrefs and
 * scene objects hold afterwards. Each test starts from cleared PlayerPrefs and loads a scene
 * through Load, which can first store the level to play. It then advances time with Engine.Run or
 * Engine.Frame so that timed effects have finished before it asserts. Find and Shown look up UI
 * graphics by object name, Building and Stars read the one building and the lit stars, and
 * EndLevel forces level 1 to end with one special shot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

// The scenes as example/ builds them, run by the engine stand-in's frames.
public class GameTests
{
    /// <summary>
    /// Single throws unless exactly one Building exists, so every test that reads it also checks
    /// that the scene holds one building.
    /// </summary>
    private static Building Building => Object.FindObjectsOfType<Building>().Single();
    private static int Stars => Scenes.Stars.Count(s => s.activeSelf);

    [OneTimeSetUp]
    public void RegisterScenes() => Scenes.Register();

    /// <summary>
    /// Runs before each test so that a stored level or name cannot carry over;
    /// LevelStartsFromTheKeptLevelAndName, for instance, expects the score shown as 0 and its own
    /// level.
    /// </summary>
    [SetUp]
    public void ClearPrefs() => PlayerPrefs.DeleteAll();

    // After the default 1.1 s a level is being played.
    private static void Load(int scene, int level = 0, float seconds = 1.1f)
    {
        // A level of 0 leaves CurrentLevel as it is, so the game falls back to whatever it uses
        // when nothing is stored.
        if (level > 0)
        {
            PlayerPrefs.SetInt("CurrentLevel", level);
        }
        SceneManager.LoadScene(scene);
        Engine.Run(seconds);
    }

    /// <summary>
    /// Gives null when no graphic has that name, which CallsForTheOtherScreens relies on after
    /// HideWin.
    /// </summary>
    private static Graphic Find(string name) => Object.FindObjectsOfType<Graphic>().FirstOrDefault(g => g.gameObject.name == name);
    /// <summary>
    /// The graphic may be a Text or a TextMeshProUGUI, which share no type that declares text, so
    /// the field is read through dynamic; a missing name fails here at run time.
    /// </summary>
    private static string Shown(string name) => ((dynamic)Find(name)).text;

    // A special shot lands on the middle of level 1's building.
    private static void EndLevel(bool byPlayer)
    {
        // Whether the shooter is interactable decides who the final shot is credited to, which the
        // bonus and star tests depend on.
        Scenes.Game.Shooter.interactable = byPlayer;
        var shot = GameDB.Instance.bullets[3];
        shot.transform.position = new Vector3(0, 1, 0);
        // The trigger message is sent straight to the first part, so the shot needs no flight
        // time, and the 2.5 s run lets the level's end play out.
        shot.SendMessage("OnTriggerEnter", Building.transform.GetChild(0).GetComponent<BoxCollider>());
        Engine.Run(2.5f);
    }

    [Test]
    public void NameIsKeptFromTwoCharacters()
    {
        Load(0);
        Scenes.Loader.playerName.text = "A";
        Scenes.Loader.OnButtonPressed();
        Engine.Run(0.2f);
        // One character is refused: the error fades in, the start button stays hidden and the
        // stored name remains the default 你.
        Assert.That(Scenes.Loader.error.color.a, Is.GreaterThan(0));
        Assert.That(Scenes.Loader.btn_start.activeSelf, Is.False);
        Assert.That(PlayerPrefs.GetString("PlayerName"), Is.EqualTo("你"));
        Scenes.Loader.playerName.text = "Al";
        Scenes.Loader.OnButtonPressed();
        // Two characters are accepted at once, with no frames run in between.
        Assert.That(Scenes.Loader.btn_start.activeSelf && PlayerPrefs.GetString("PlayerName") == "Al");
    }

    [Test]
    public void StartFollowsTheLoadIntoTheGame()
    {
        Load(0);
        Scenes.Loader.OnBtnStartGame();
        // Pressing start hides both the button and the links group in the same call.
        Assert.That(Scenes.Loader.btn_start.activeSelf || Scenes.Loader.ysAndMore.activeSelf, Is.False);
        var bar = new List<float>();
        for (int i = 0; i < 50 && SceneManager.GetActiveScene().name == "Title"; i++)
        {
            Engine.Frame(0.02f);
            // At most 50 frames of 0.02 s, so the bar must fill and the Game scene must load
            // within one second; Is.Ordered then requires that the value never goes down.
            bar.Add(Scenes.Loader.slider.value);
        }
        Assert.That(bar, Is.Ordered.And.Contains(0.5f).And.Contains(1f));
        Assert.That(SceneManager.GetActiveScene().name, Is.EqualTo("Game"));
    }

    [Test]
    public void LinksOpenBothPages()
    {
        Load(0);
        var console = new System.IO.StringWriter();
        Console.SetOut(console);
        Scenes.Loader.ysAndMore.SendMessage("OpenPP");
        Scenes.Loader.ysAndMore.SendMessage("OpenCrd");
        // Each call must write one line starting with open and https, and the first of them must
        // contain privacy-policy.
        Assert.That(console.ToString(), Does.Match("open https://.*privacy-policy.*\n.*open https://"));
    }

    [Test]
    public void LevelStartsFromTheKeptLevelAndName()
    {
        PlayerPrefs.SetString("PlayerName", "Ann");
        Load(1, 3, 0.1f);
        Assert.That(Building.transform.GetChild(0).GetComponent<Renderer>().material.name, Does.StartWith("Dusk"));
        Assert.That(Object.FindObjectsOfType<Light>()[0].intensity == 0.6f && RenderSettings.fogDensity == 0.03f);
        Assert.That(new[] { Shown("Player score"), Shown("Opponent score"), Shown("Top score") }, Is.All.EqualTo($"0/{Building.maxScore}"));
        // The expected Ann34 is the kept name Ann, then Level showing 3, then Next level showing
        // 4.
        Assert.That(Scenes.Player.GetName() + Shown("Level") + Shown("Next level"), Is.EqualTo("Ann34"));
        Assert.That(Scenes.Enemy.GetName(), Is.Not.Empty);
        Assert.That(Shown("Message"), Is.EqualTo("第 3 关"));
        // After one more second, the level banner has given way to the active player's turn
        // message.
        Engine.Run(1f);
        Assert.That(Find("Message").color.a > 0 && Shown("Message") == Scenes.Game.activePlayer.GetName() + " 的回合");
        Assert.That(Scenes.Loading.activeSelf, Is.False);
    }

    [Test]
    public void ATapFiresAndTheOpponentAnswers()
    {
        Load(1);
        // The tap point lies on level 1's first part, which is then checked to have gone.
        Input.Tap(new Vector3(-0.5f, 0.5f, 0));
        Engine.Run(0.6f);
        Assert.That(Building.transform.GetChild(0).gameObject.activeSelf, Is.False);
        // The player and the top score add up to 200, while the popup shows the single +100.
        Assert.That(Scenes.Player.GetScore + Scenes.Top.GetScore, Is.EqualTo(200));
        Assert.That(Shown("Player popup"), Is.EqualTo("+100"));
        Engine.Run(0.5f);
        var shot = Object.FindObjectsOfType<Bullet>().Single();
        // The opponent's answering shot is any bullet except the one at index 0.
        Assert.That(GameDB.Instance.bullets.IndexOf(shot), Is.GreaterThan(0));
        Engine.Run(0.1f);
        // A w below 1 means that the shot has turned away from the identity rotation.
        Assert.That(shot.transform.localRotation.w, Is.LessThan(1f));
        Engine.Run(1f);
        Assert.That(shot.gameObject.activeSelf, Is.False);
    }

    [Test]
    public void TheLastPartDownWinsTheLevel()
    {
        Load(1);
        // One plain shot between level 1's four parts takes them all.
        Input.Tap(new Vector3(0, 1, 0));
        Engine.Run(3f);
        // Four parts at 100 each plus the integer 400 / 7 = 57 gives 457.
        Assert.That(Scenes.Player.GetScore, Is.EqualTo(400 + 400 / 7));
        Assert.That(Shown("Winner"), Is.EqualTo("你 获胜!"));
        Assert.That(Scenes.WinPanel.activeSelf && Stars == 3);
        Assert.That(PlayerPrefs.GetInt("CurrentLevel"), Is.EqualTo(2));
    }

    [Test]
    public void NextReloadsAtTheKeptLevel()
    {
        Load(1, 2);
        var first = Scenes.Game;
        first.LoadNext();
        Assert.That(Scenes.Loading.activeSelf);
        Engine.Run(0.1f);
        // Comparing with null uses the engine's destroyed check, so the old Game must be gone; the
        // new one starts at the stored level 2 rather than 3.
        Assert.That(first == null && Scenes.Game.CurrentLevel == 2);
    }

    [Test]
    public void SettingsAreKeptAndRenameNeedsThreeCharacters()
    {
        Load(1);
        Scenes.Sound.isOn = true;
        Scenes.Vibro.isOn = true;
        // With Sound switched on, the listener's volume is 0.
        Assert.That(AudioListener.volume, Is.Zero);
        // Two characters are refused here, although the title screen takes them.
        Scenes.Rename.text = "Bo";
        Scenes.Settings.ChangeName();
        Engine.Run(0.2f);
        Assert.That(Find("Rename error").color.a > 0 && Scenes.Player.GetName() == "你");
        Scenes.Rename.text = "Bob";
        Scenes.Settings.ChangeName();
        Load(1);
        // After the reload, both settings read false while the new name is kept.
        Assert.That(Scenes.Settings.IsSound || Scenes.Settings.IsVibro, Is.False);
        Assert.That(Scenes.Player.GetName(), Is.EqualTo("Bob"));
    }

    [Test]
    public void CallsForTheOtherScreens()
    {
        Load(1);
        var shots = GameDB.Instance.bullets;
        // Level 1's rewards are fixed.
        Assert.That(Scenes.Game.GetRewards(), Is.EqualTo(new Dictionary<Bullet, int> { { shots[1], 4 }, { shots[2], 2 }, { shots[3], 1 } }));
        Assert.That(shots.IndexOf(Scenes.Game.GetRandomBullet()), Is.InRange(1, 3));
        Assert.That(Scenes.Game.GetNumStarsToUnlock(), Is.EqualTo(1));
        Scenes.Game.HideWin();
        // HideWin leaves no Message graphic to be found, and ShowWin brings one back.
        Assert.That(Find("Message"), Is.Null);
        Scenes.Game.ShowWin();
        Assert.That(Find("Message"), Is.Not.Null);
    }

    [Test]
    public void EachPassUsesEveryBuildingOnceAndEnvironmentsChangeEveryThreeLevels()
    {
        string At(int level)
        {
            Load(1, level, 0.1f);
            // Joins the building name and the environment name so that one string covers both
            // choices.
            return Building.name + Scenes.Game.CurrentEnv.name;
        }
        var pass = new[] { At(4), At(3) };
        Assert.That(pass, Is.Unique.And.All.EndsWith("Dusk"));
        // Loading level 4 again gives the same building as before, so the pass order is fixed.
        Assert.That(At(4), Is.EqualTo(pass[0]));
        Assert.That(At(6), Does.EndWith("Day"));
    }

    [Test]
    public void StarsComeFromTheScoreRatioAndATieIsThePlayers()
    {
        Load(1);
        // The opponent is 200 points ahead before the player's shot ends the level, and the player
        // then finishes with two stars.
        Scenes.Enemy.AddScore(200);
        EndLevel(true);
        Assert.That(Stars, Is.EqualTo(2));
        // The turn switch pending at the level's end is dropped.
        Assert.That(Scenes.Game.Shooter.interactable);
        // Level 1 is stored again because the win above moved CurrentLevel on, and EndLevel only
        // hits level 1's building.
        Load(1, 1);
        // 457 matches what the player scores from the ending shot, so the scores tie and the
        // player still wins with one star.
        Scenes.Enemy.AddScore(400 + 400 / 7);
        EndLevel(true);
        Assert.That(Scenes.Game.IsWinner && Stars == 1);
    }

    [Test]
    public void TheLastShooterGetsTheBonusAndALossKeepsTheLevel()
    {
        Load(1, 1);
        EndLevel(false);
        // The final shot is not the player's, so the opponent ends 457 ahead and CurrentLevel
        // stays at 1.
        Assert.That(Scenes.Enemy.GetScore - Scenes.Player.GetScore, Is.EqualTo(400 + 400 / 7));
        Assert.That(Scenes.LosePanel.activeSelf && PlayerPrefs.GetInt("CurrentLevel") == 1);
    }

    [Test]
    public void APartScoresOnceAndThePopupIsClampedToTheRoomLeft()
    {
        Load(1);
        var part = Building.transform.GetChild(0).position;
        Building.Explode(part, 0.1f);
        // Exploding the same spot twice must still count that part only once.
        Building.Explode(part, 0.1f);
        Engine.Run(2f);
        Assert.That(Shown("Player score"), Is.EqualTo("100/400"));
        Scenes.Player.AddScore(400);
        // After 100 points, the room left below the 400 maximum is 300, so the popup for adding
        // 400 shows +300.
        Assert.That(Shown("Player popup"), Is.EqualTo("+300"));
    }
}
