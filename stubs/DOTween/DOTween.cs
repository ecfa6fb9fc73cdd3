// Stand-in for DOTween (DG.Tweening): tweens and sequences that a hidden driver advances by Time.deltaTime each frame, with the shortcuts the project uses.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal object id;
        internal float duration, position;
        internal bool complete, killed, nested;
        internal UnityEngine.Object target;

        internal bool TargetDestroyed => target is not null && target == null;

        internal abstract void Goto(float pos, bool callbacks);

        internal void Kill()
        {
            killed = true;
            DOTween.active.Remove(this);
        }

        internal void Tick(float dt)
        {
            position = Math.Min(position + dt, duration);
            Goto(position, true);
            if (complete) Kill();
        }
    }

    sealed class TargetDestroyedException : Exception { }

    public sealed class Tweener : Tween
    {
        readonly Func<Action<float>> startup;
        Action<float> apply;

        internal Tweener(UnityEngine.Object target, float duration, Func<Action<float>> startup)
        {
            this.target = target;
            this.duration = Math.Max(0f, duration);
            this.startup = startup;
        }

        internal override void Goto(float pos, bool callbacks)
        {
            if (TargetDestroyed) throw new TargetDestroyedException();
            if (apply == null) apply = startup();
            // Every tweener here eases with OutQuad, which is DOTween's default ease, and nothing
            // in this stub lets another ease, a delay or loops be set.
            apply(pos >= duration ? 1f : OutQuad(pos / duration));
            complete = pos >= duration;
        }

        static float OutQuad(float t) => -t * (t - 2f);
    }

    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween tween, TweenCallback callback)> items = new List<(float, Tween, TweenCallback)>();
        readonly List<bool> done = new List<bool>();
        float lastAt;

        /// <summary>
        /// Items can be added here at any time, while DOTween locks a sequence against further
        /// additions once it has started playing.
        /// </summary>
        void Add(float at, Tween tween, TweenCallback callback)
        {
            if (tween != null)
            {
                if (tween.nested) throw new InvalidOperationException("a tween can be nested in only one sequence");
                tween.nested = true;
                DOTween.active.Remove(tween);
                duration = Math.Max(duration, at + tween.duration);
            }
            items.Add((at, tween, callback));
            done.Add(false);
            lastAt = at;
        }

        public Sequence Append(Tween t) { Add(duration, t, null); return this; }
        public Sequence Join(Tween t) { Add(lastAt, t, null); return this; }
        public Sequence AppendCallback(TweenCallback callback) { Add(duration, null, callback); return this; }
        public Sequence AppendInterval(float interval) { lastAt = duration; duration += Math.Max(0f, interval); return this; }

        internal override void Goto(float pos, bool callbacks)
        {
            for (int i = 0; i < items.Count && !killed; i++)
            {
                var (at, tween, callback) = items[i];
                if (pos < at) break;
                if (done[i]) continue;
                if (tween == null)
                {
                    done[i] = true;
                    if (callbacks) callback?.Invoke();
                }
                else
                {
                    tween.Goto(Math.Min(pos - at, tween.duration), callbacks);
                    done[i] = tween.complete;
                }
            }
            complete = pos >= duration;
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> active = new List<Tween>();
        static DOTweenDriver driver;

        internal static T Play<T>(T t) where T : Tween
        {
            if (driver == null)
            {
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                driver = go.AddComponent<DOTweenDriver>();
            }
            active.Add(t);
            return t;
        }

        internal static void Update(float dt)
        {
            foreach (var t in active.ToArray())
            {
                if (t.killed) continue;
                try { t.Tick(dt); }
                catch (Exception e) { Killed(t, e); }
            }
        }

        static void Killed(Tween t, Exception e)
        {
            if (!(e is TargetDestroyedException)) Debug.LogWarning("DOTween: a tween was killed after an error in it: " + e);
            t.Kill();
        }

        public static Sequence Sequence() => Play(new Sequence());

        public static int CompleteAll(bool withCallbacks = false)
        {
            int count = 0;
            foreach (var t in active.ToArray())
            {
                if (t.killed) continue;
                try { t.position = t.duration; t.Goto(t.duration, withCallbacks); count++; }
                catch (Exception e) { Killed(t, e); }
                t.Kill();
            }
            return count;
        }
    }

    sealed class DOTweenDriver : MonoBehaviour
    {
        void Update() => DOTween.Update(Time.deltaTime);

        void OnDestroy()
        {
            foreach (var t in DOTween.active.ToArray()) t.Kill();
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }
    }

    public static class ShortcutExtensions
    {
        static float Lerp(float a, float b, float p) => a + (b - a) * p;

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping)
        {
            return DOTween.Play(new Tweener(target, duration, () =>
            {
                Vector2 from = target.anchoredPosition;
                return p =>
                {
                    float x = Lerp(from.x, endValue.x, p), y = Lerp(from.y, endValue.y, p);
                    target.anchoredPosition = snapping ? new Vector2((float)Math.Round(x), (float)Math.Round(y)) : new Vector2(x, y);
                };
            }));
        }

        public static Tweener DOFade(this Image target, float endValue, float duration)
        {
            return DOTween.Play(new Tweener(target, duration, () =>
            {
                float from = target.color.a;
                return p => { Color c = target.color; c.a = Lerp(from, endValue, p); target.color = c; };
            }));
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return DOTween.Play(new Tweener(target, duration, () =>
            {
                float from = target.alpha;
                return p => target.alpha = Lerp(from, endValue, p);
            }));
        }

        public static Tweener DOText(this Text target, string endValue, float duration)
        {
            return DOTween.Play(new Tweener(target, duration, () =>
            {
                string from = target.text ?? "", to = endValue ?? "";
                return p =>
                {
                    int n = Math.Min(to.Length, (int)Math.Round(to.Length * p));
                    target.text = to.Substring(0, n) + (from.Length > n ? from.Substring(n) : "");
                };
            }));
        }
    }
}
