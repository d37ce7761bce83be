// The engine's part of loading the two scenes: their objects, with every serialized field set
// before Awake. Art is a blank placeholder: plain objects, no meshes.
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// References to the objects of the scene built last; after a reload they point at the new objects
/// and the old ones test false.
/// </summary>
public static class Scenes
{
    public static Loader Loader;
    public static GameManager Game;
    public static Settings Settings;
    public static PlayerScore Player, Enemy, Top;
    public static Toggle Sound, Vibro;
    public static TMP_InputField Rename;
    public static GameObject Loading, WinPanel, LosePanel;
    public static GameObject[] Stars;

    public static void Register()
    {
        // The order gives the scene indexes: Program and the tests load 0 for Title and 1 for
        // Game.
        SceneManager.AddScene("Title", Title);
        SceneManager.AddScene("Game", GameScene);
    }

    private static void Title()
    {
        var canvas = Add<Canvas>("Canvas", null).transform;
        var panel = Add<Transform>("Name panel", canvas);
        // The error text starts at alpha 0, so it is hidden until the Loader shows it.
        Loader = Add<Loader>("Loader", canvas,
            "playerName", Add<InputField>("Name", panel),
            "error", Add<Text>("Error", canvas, "text", "名字太短", "color", new Color(1, 0, 0, 0)),
            "errorColor", new Color(1, 0, 0),
            "slider", Add<Slider>("Loading bar", canvas),
            "btn_start", Hidden("Start button", canvas),
            "ysAndMore", Add<OpenUrl>("Links", canvas).gameObject);
    }

    private static void GameScene()
    {
        var canvas = Add<Canvas>("Canvas", null).transform;
        // Top is built first because Player and Enemy take it as their topScore; Top's own
        // topScore stays null.
        Top = Bar("Top", canvas, null);
        Player = Bar("Player", canvas, Top);
        Enemy = Bar("Opponent", canvas, Top);
        WinPanel = Hidden("Win", canvas);
        LosePanel = Hidden("Lose", canvas);
        // Three stars; Victory.Win shows the first starCount of them.
        Stars = new GameObject[3];
        for (int i = 0; i < Stars.Length; i++)
        {
            Stars[i] = Add<Transform>("Star", WinPanel.transform).gameObject;
        }

        var buildings = Add<Transform>("Buildings", null);
        // Hall has four parts at (±0.5, 0.5) and (±0.5, 1.5), each 0.71 from (0, 1), so one
        // radius-1 blast there takes them all. Tower stacks three parts at x 0.
        Building("Hall", buildings, 400, -0.5f, 0.5f, 0.5f, 0.5f, -0.5f, 1.5f, 0.5f, 1.5f);
        Building("Tower", buildings, 300, 0, 0.5f, 0, 1.5f, 0, 2.5f);
        var environments = Add<Transform>("Environments", null);
        Environment("Day", environments, 1f, new Color(0.8f, 0.9f, 1f), 0.01f);
        Environment("Dusk", environments, 0.6f, new Color(0.9f, 0.5f, 0.3f), 0.03f);
        // A 1000 by 1000 box spanning z 5 to 7, so a body moving into that depth gets
        // OnTriggerEnter.
        Add<BoxCollider>("Backdrop", null, "size", new Vector3(1000, 1000, 2)).transform.position = new Vector3(0, 0, 6);
        Add<Camera>("Main Camera", null);

        var shots = new List<Bullet>();
        // Blast radius grows with the index: 1, 1.2, 1.4, 1.6. The tests treat index 0 as the
        // plain shot and 1 to 3 as special.
        for (int i = 0; i < 4; i++)
        {
            var shot = Add<Bullet>("Shot " + i, null);
            // Physics.Simulate moves only objects with a Rigidbody and sends them the trigger
            // messages.
            shot.gameObject.AddComponent<Rigidbody>();
            Set(shot.gameObject.AddComponent<BombTrigger>(), "radius", 1f + i * 0.2f);
            Set(shot.gameObject.AddComponent<RotateForward>(), "objToRotate", shot.transform, "speed", 720f);
            shot.gameObject.SetActive(false);
            shots.Add(shot);
        }
        // List order is the index order the tests use.
        Add<GameDB>("GameDB", null, "bullets", shots);

        Game = Add<GameManager>("GameManager", null,
            "light", Add<Light>("Light", null),
            "shoot", Add<Shoot>("Cannon", null,
                "muzzle", Add<Transform>("Muzzle", null, "position", new Vector3(0, 1, -10)),
                "target", Add<Transform>("Target", null, "position", new Vector3(0, 1.5f, 0))),
            "yourColor", new Color(0, 0.5f, 1), "enemyColor", new Color(1, 0.3f, 0),
            "player", Player, "enemy", Enemy, "topScore", Top,
            "toplevel", Add<TextMeshProUGUI>("Level", canvas),
            "topNextLevel", Add<TextMeshProUGUI>("Next level", canvas),
            "winsText", Add<Text>("Winner", canvas),
            "win", Add<Victory>("Victory", canvas, "winPanel", WinPanel, "losePanel", LosePanel, "stars", Stars),
            "loading", Loading = Add<Transform>("Loading", canvas).gameObject,
            "confetti", Hidden("Confetti", canvas),
            "buildingSpawn", buildings, "envSpawn", environments,
            "message", Add<Text>("Message", canvas),
            "img", Add<Image>("Turn colour", canvas),
            "winSound", new AudioClip(), "loseLose", new AudioClip(), "start", new AudioClip(), "turnChange", new AudioClip(),
            "audio", Add<AudioSource>("Audio", null));

        Sound = Add<Toggle>("Sound off", canvas);
        Vibro = Add<Toggle>("Vibration off", canvas);
        Rename = Add<TMP_InputField>("New name", canvas);
        Settings = Add<Settings>("Settings", canvas, "soundToggle", Sound, "vibroToggle", Vibro, "newName", Rename,
            "error", Add<TextMeshProUGUI>("Rename error", canvas, "text", "名字太短", "color", new Color(1, 0, 0, 0)),
            "errorColor", new Color(1, 0, 0), "playerScore", Player);
    }

    /// <summary>
    /// Child names are "&lt;name&gt; bar", "&lt;name&gt; score" and so on; the tests look texts up
    /// by these names, e.g. "Player score".
    /// </summary>
    private static PlayerScore Bar(string name, Transform canvas, PlayerScore top)
    {
        var bar = Add<Transform>(name, canvas);
        return Set(bar.gameObject.AddComponent<PlayerScore>(),
            "score", Add<Slider>(name + " bar", bar), "topScore", top,
            "name", Add<Text>(name + " name", bar), "scoreText", Add<TextMeshProUGUI>(name + " score", bar),
            "scoreAddText", Add<TextMeshProUGUI>(name + " popup", bar), "bonusText", Add<Text>(name + " bonus", bar),
            "_canvas", canvas.GetComponent<Canvas>());
    }

    // Unit parts at the given x, y pairs.
    private static void Building(string name, Transform spawn, int maxScore, params float[] xy)
    {
        var building = Add<Building>(name, spawn, "maxScore", maxScore);
        // One part per x, y pair; a trailing odd value is ignored.
        var renderers = new Renderer[xy.Length / 2];
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i] = Add<Renderer>(name + " part", building.transform);
            renderers[i].transform.position = new Vector3(xy[2 * i], xy[2 * i + 1], 0);
            renderers[i].gameObject.AddComponent<BoxCollider>();
        }
        // Buildings and environments start inactive; the tests expect exactly one active Building
        // per level.
        Set(building, "parts", renderers).gameObject.SetActive(false);
    }

    private static void Environment(string name, Transform spawn, float light, Color fog, float density)
    {
        // Named after the environment; the test on level 3 checks that part materials start with
        // "Dusk".
        var materials = new[] { new Material { name = name } };
        Add<Enviroment>(name, spawn, "lightValue", light, "fogColor", fog, "fogDensity", density, "materials", materials)
            .gameObject.SetActive(false);
    }

    private static GameObject Hidden(string name, Transform parent)
    {
        var g = Add<Transform>(name, parent).gameObject;
        g.SetActive(false);
        return g;
    }

    // A new object with the component, its fields set by name: "field", value, ...
    private static T Add<T>(string name, Transform parent, params object[] fields) where T : Component
    {
        // Graphics get a RectTransform, which replaces the plain Transform.
        var g = typeof(Graphic).IsAssignableFrom(typeof(T)) ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        g.transform.SetParent(parent);
        // Reuses an existing component, so Add<Transform> returns the object's own transform
        // instead of adding a second one.
        return Set(g.GetComponent<T>() ?? g.AddComponent<T>(), fields);
    }

    /// <summary>
    /// Fields come in name, value pairs. An odd count, an unknown name or a value of the wrong type
    /// throws.
    /// </summary>
    private static T Set<T>(T target, params object[] fields)
    {
        for (int i = 0; i < fields.Length; i += 2)
        {
            // Looks up on T itself, so a private field declared in a base class is not found.
            typeof(T).GetField((string)fields[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .SetValue(target, fields[i + 1]);
        }
        return target;
    }
}
