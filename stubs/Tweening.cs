// Stand-in for DOTween: each tween moves its value over its duration on the engine stand-in's
// frames, then calls OnComplete. A tween whose target is destroyed stops.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening;

public class Tween
{
    internal Component target;
    internal float duration, elapsed;
    internal Action<float> apply;
    internal Action onComplete;

    public Tween OnComplete(Action action)
    {
        onComplete = action;
        return this;
    }
}

public static class ShortcutExtensions
{
    private static readonly List<Tween> _tweens = new List<Tween>();

    public static Tween DOScale(this Transform t, Vector3 end, float duration)
    {
        var from = t.localScale;
        return Add(t, duration, k => t.localScale = from + (end - from) * k);
    }

    public static Tween DOColor(this Graphic g, Color end, float duration)
    {
        var from = g.color;
        return Add(g, duration, k => g.color = Color.Lerp(from, end, k));
    }

    // Ends back at the start scale.
    public static Tween DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato, float elasticity)
    {
        var from = t.localScale;
        return Add(t, duration, k => t.localScale = from + punch * (MathF.Sin(k * MathF.PI * vibrato) * (1 - k)));
    }

    public static void DOPause(this Component target) => _tweens.RemoveAll(t => t.target == target);

    private static Tween Add(Component target, float duration, Action<float> apply)
    {
        var tween = new Tween { target = target, duration = duration, apply = apply };
        _tweens.Add(tween);
        return tween;
    }

    internal static void Step(float deltaTime)
    {
        _tweens.RemoveAll(t => !t.target);
        // A tween that OnComplete or DOPause removed on the way is skipped.
        foreach (var t in _tweens.ToArray())
        {
            if (_tweens.Contains(t))
            {
                // Against float drift.
                t.elapsed = MathF.Round(t.elapsed + deltaTime, 4);
                t.apply(Math.Min(1, t.elapsed / t.duration));
            }
            if (_tweens.Contains(t) && t.elapsed >= t.duration)
            {
                _tweens.Remove(t);
                t.onComplete?.Invoke();
            }
        }
    }
}
