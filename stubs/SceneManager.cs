// Stand-in for the engine's scene loading: the host registers each scene with a method that
// builds its objects; a load takes effect at the next frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement;

public struct Scene { public int buildIndex; public string name; }

public static class SceneManager
{
    private static readonly List<(string name, Action build)> _scenes = new List<(string, Action)>();
    private static Scene _active;
    private static int? _pending;
    private static AsyncOperation _op;

    // The build index is the order of registration.
    public static void AddScene(string name, Action build) => _scenes.Add((name, build));
    public static Scene GetActiveScene() => _active;
    public static void LoadScene(int buildIndex) => _pending = buildIndex;

    internal static AsyncOperation LoadAsync(string name) =>
        _op = new AsyncOperation { scene = _scenes.FindIndex(s => s.name == name) };

    internal static void LoadPending()
    {
        if (_op != null)
        {
            if (_op.progress >= 1)
            {
                _pending = _op.scene;
                _op = null;
            }
            else
            {
                _op.progress += 0.25f;
            }
        }
        if (_pending is not int index)
        {
            return;
        }
        _pending = null;
        Engine.objects.ToList().ForEach(Object.Destroy);
        _active = new Scene { buildIndex = index, name = _scenes[index].name };
        Engine.loading = true;
        _scenes[index].build();
        Engine.loading = false;
        Engine.objects.ToList().ForEach(Engine.Wake);
    }
}
