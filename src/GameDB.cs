using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The scene's shots. Index 0 is the player's plain shot, 1 to 3 the special shots.
/// </summary>
public class GameDB : MonoBehaviour
{
    public static GameDB Instance;
    public List<Bullet> bullets;

    private void Awake()
    {
        Instance = this;
    }
}
