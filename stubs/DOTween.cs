// Stand-in for DOTween (DG.Tweening): sequences and the transform tweens that src/ uses. Tweens play by
// themselves, moved on by Time.deltaTime each frame from a runner object that DOTween puts into the scene.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening;

public enum Ease
{
    Linear,
    InOutSine
}

public enum RotateMode
{
    FastBeyond360
}

public class Tween
{
    internal float duration;
    internal Action begin;
    internal Action<float> apply;
    internal List<Tween> parts;
    int loops = 1;
    /// <summary>
    /// When no ease is set, tweens in this stub run Linear, whereas DOTween's default ease is
    /// OutQuad.
    /// </summary>
    Ease ease;
    float time;
    int part, done;
    bool begun;

    public Tween SetEase(Ease ease)
    {
        this.ease = ease;
        return this;
    }

    public Tween SetLoops(int loops)
    {
        this.loops = loops;
        return this;
    }

    public void Play()
    {
    }

    public void Kill() => DOTween.playing.Remove(this);

    /// <summary>
    /// Runs dt more seconds; returns the time left over once the last loop has ended, or -1 while
    /// it runs. Start values are taken when first reached, and each loop starts over from them.
    /// </summary>
    internal float Run(float dt)
    {
        while (true)
        {
            if (!begun)
            {
                begun = true;
                begin?.Invoke();
            }
            if (parts == null)
            {
                time += dt;
                float t = duration > 0 ? Math.Min(time / duration, 1) : 1;
                apply?.Invoke(ease == Ease.InOutSine ? (1 - (float)Math.Cos(t * Math.PI)) / 2 : t);
                dt = time - duration;
                if (dt < 0)
                {
                    return -1;
                }
            }
            for (; parts != null && part < parts.Count; part++)
            {
                dt = parts[part].Run(dt);
                if (dt < 0)
                {
                    return -1;
                }
            }
            if (++done == loops)
            {
                return dt;
            }
            int loopsDone = done;
            Restart();
            done = loopsDone;
        }
    }

    void Restart()
    {
        time = 0;
        part = done = 0;
        parts?.ForEach(p => p.Restart());
    }
}

public class Sequence : Tween
{
    public Sequence Append(Tween tween)
    {
        DOTween.playing.Remove(tween);
        parts.Add(tween);
        return this;
    }

    public Sequence AppendInterval(float interval) => Append(new Tween { duration = interval });

    public Sequence AppendCallback(Action callback) => Append(new Tween { apply = t => callback() });
}

public static class DOTween
{
    internal static List<Tween> playing = new List<Tween>();
    static GameObject runner;

    public static Sequence Sequence() => Add(new Sequence { parts = new List<Tween>() });

    internal static T Add<T>(T tween) where T : Tween
    {
        if (!runner)
        {
            runner = new GameObject("[DOTween]");
            runner.AddComponent<DOTweenComponent>();
        }
        playing.Add(tween);
        return tween;
    }
}

public class DOTweenComponent : MonoBehaviour
{
    void Update()
    {
        foreach (var tween in DOTween.playing.ToArray())
        {
            if (DOTween.playing.Contains(tween) && tween.Run(Time.deltaTime) >= 0)
            {
                DOTween.playing.Remove(tween);
            }
        }
    }
}

public static class ShortcutExtensions
{
    public static Tween DOScale(this Transform target, float endValue, float duration) =>
        To(() => target.localScale, v => target.localScale = v, new Vector3(endValue, endValue, endValue), duration);

    public static Tween DOLocalMove(this Transform target, Vector3 endValue, float duration) =>
        To(() => target.localPosition, v => target.localPosition = v, endValue, duration);

    /// <summary>
    /// The angles run straight from start to end.
    /// </summary>
    public static Tween DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode) =>
        To(() => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration);

    static Tween To(Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration)
    {
        var start = Vector3.zero;
        return DOTween.Add(new Tween { duration = duration, begin = () => start = get(), apply = t => set(start + (end - start) * t) });
    }
}
