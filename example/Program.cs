// The start: the engine's part of running the game. It loads the title scene, passes each typed
// command on as the player's input, runs the frames for a moment and prints what the screen shows.
using System;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

Scenes.Register();
SceneManager.LoadScene(0);
Show(1);
string line;
// Input ends at end of stream or at a line that trims to "quit".
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    // Only the first space splits, so "rename Bob Lee" gives the command "rename" and the text
    // "Bob Lee".
    var words = line.Trim().Split(' ', 2);
    var text = words.Length > 1 ? words[1] : "";
    // Invariant culture so "0.5" parses the same under any locale; a missing or malformed number
    // throws here.
    float Number(int i) => float.Parse(text.Split(' ')[i], CultureInfo.InvariantCulture);
    // Every accepted command is followed by 2.4 s of frames; "wait" only sets that length.
    var seconds = 2.4f;
    switch (words[0])
    {
        // These guards use the engine's Object truth test, so a command whose scene object is
        // destroyed falls through to default.
        case "name" when Scenes.Loader:
            Scenes.Loader.playerName.text = text;
            Scenes.Loader.OnButtonPressed();
            break;
        case "start" when Scenes.Loader && Scenes.Loader.btn_start.activeSelf:
            Scenes.Loader.OnBtnStartGame();
            break;
        case "privacy" when Scenes.Loader:
            Scenes.Loader.ysAndMore.SendMessage("OpenPP");
            break;
        case "credits" when Scenes.Loader:
            Scenes.Loader.ysAndMore.SendMessage("OpenCrd");
            break;
        case "fire" when Scenes.Game:
            Input.Tap(new Vector3(Number(0), Number(1), 0));
            break;
        case "wait":
            seconds = Number(0);
            break;
        case "sound" when Scenes.Settings:
            Scenes.Sound.isOn = !Scenes.Sound.isOn;
            break;
        case "vibro" when Scenes.Settings:
            Scenes.Vibro.isOn = !Scenes.Vibro.isOn;
            break;
        case "rename" when Scenes.Settings:
            Scenes.Rename.text = text;
            Scenes.Settings.ChangeName();
            break;
        case "next" when Scenes.Game && Scenes.WinPanel.activeSelf:
            Scenes.Game.LoadNext();
            break;
        case "retry" when Scenes.Game && (Scenes.WinPanel.activeSelf || Scenes.LosePanel.activeSelf):
            Scenes.Game.ReloadScene();
            break;
        default:
            Console.WriteLine("not here: " + line);
            // Skips Show, so an unknown or unavailable command runs no frames.
            continue;
    }
    Show(seconds);
}

static void Show(float seconds)
{
    Engine.Run(seconds);
    Console.WriteLine($"== {SceneManager.GetActiveScene().name}");
    // Alpha 0 counts as hidden, which keeps the transparent error texts out of the listing.
    foreach (var g in Object.FindObjectsOfType<Graphic>().Where(g => g.color.a > 0))
    {
        var text = g is Text t ? t.text : g is TextMeshProUGUI tmp ? tmp.text : "";
        if (text != "")
        {
            Console.WriteLine($"  {g.gameObject.name}: {text}");
        }
    }
    // Game tests false while the title scene is shown, and the panels below belong to the game
    // scene.
    if (!Scenes.Game)
    {
        return;
    }
    foreach (var panel in new[] { Scenes.Loading, Scenes.WinPanel, Scenes.LosePanel }.Where(p => p.activeInHierarchy))
    {
        Console.WriteLine($"  [{panel.name}] " + (panel == Scenes.WinPanel ? Scenes.Stars.Count(s => s.activeSelf) + " stars" : ""));
    }
    // Colliders with a Building parent only, which leaves out the Backdrop and the shots.
    var parts = Object.FindObjectsOfType<BoxCollider>().Where(b => b.GetComponentInParent<Building>());
    Console.WriteLine("  parts at " + string.Join(" ", parts.Select(p => p.transform.position)));
}
