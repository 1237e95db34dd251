// Stands in for DOTween (DG.Tweening, .Core, .Plugins.Options and its UI, Sprite and TMP shortcut modules):
// tweens really run on StandIn.Engine's frame clock (TweenPhase), scaled or unscaled, with eases, delays,
// loops, From, callbacks, Sequences, Kill/Complete by tween or by target. No rendering.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening.Plugins.Options
{
    /// <summary>
    /// These carry no fields here, while DOTween's option structs hold plugin settings such as
    /// snapping, so no tween in this stub can read such settings.
    /// </summary>
    public struct FloatOptions { }
    public struct VectorOptions { }
    public struct ColorOptions { }
    public struct QuaternionOptions { }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>
    /// Unlike DOTween's TweenerCore, which exposes startValue, endValue, getter, setter and
    /// plugOptions as public fields, this one keeps them private, and T1 plays no part: every value
    /// is held and interpolated as T2.
    /// </summary>
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        readonly Func<T2> _get;
        readonly Action<T2> _set;
        readonly Func<T2, T2, float, T2> _lerp;
        T2 _start, _end;
        bool _fromSet;

        internal TweenerCore(object target, Func<T2> get, Action<T2> set, T2 end, float duration, Func<T2, T2, float, T2> lerp)
        {
            this.target = target; _get = get; _set = set; _end = end; this.duration = duration; _lerp = lerp;
        }

        internal void SetFrom(T2 from, bool now)
        {
            _start = from;
            _fromSet = true;
            if (now) _set(from);
        }

        internal T2 EndValue => _end;
        internal override void Startup() { if (!_fromSet) _start = _get(); }
        internal override void Apply(float t) => _set(_lerp(_start, _end, t));
    }
}

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);

    /// <summary>
    /// DOTween's Ease also has the Flash eases and internal members, which this stub leaves out;
    /// the values that are kept match DOTween's, from Unset as 0 up to InOutBounce.
    /// </summary>
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce
    }

    public enum LoopType { Restart, Yoyo }

    public abstract class Tween
    {
        internal object target;
        internal float duration, delay, waited, elapsed;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool unscaled, playing = true, active = true, started;
        internal TweenCallback onComplete;

        internal float Full => loops < 0 ? float.PositiveInfinity : duration * loops;
        internal virtual void Startup() { }
        internal abstract void Apply(float easedT);
        internal virtual bool Dead() => target is UnityEngine.Object o && o == null;

        // Puts the tween at `pos` seconds past its delay; true when that is its end.
        internal bool Goto(float pos)
        {
            if (!started) { started = true; Startup(); }
            bool end = pos >= Full;
            float local;
            int loop;
            if (end) { loop = loops - 1; local = 1; }
            else if (duration <= 0) { loop = 0; local = 1; }
            else { float q = pos / duration; loop = (int)q; local = q - loop; }
            if (loopType == LoopType.Yoyo && (loop & 1) == 1) local = 1 - local;
            Apply(Eases.Eval(ease, local));
            return end;
        }

        internal void Finish()
        {
            if (!active) return;
            active = false;
            TweenManager.All.Remove(this);
            onComplete?.Invoke();
        }

        internal void DoComplete()
        {
            if (!active || loops < 0) return;
            elapsed = Full;
            Goto(Full);
            Finish();
        }

        internal void DoKill(bool complete)
        {
            if (complete) DoComplete();
            active = false;
            TweenManager.All.Remove(this);
        }
    }

    public abstract class Tweener : Tween { }

    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween tween, TweenCallback callback)> _items = new();
        internal float lastAt;
        float _prev = -1;

        internal Sequence() { ease = Ease.Linear; }

        internal Sequence Add(float at, Tween t, TweenCallback callback)
        {
            if (t != null)
            {
                TweenManager.All.Remove(t);
                duration = Math.Max(duration, at + t.delay + t.Full);
            }
            _items.Add((at, t, callback));
            lastAt = at;
            return this;
        }

        internal Sequence Interval(float interval)
        {
            lastAt = duration;
            duration += interval;
            return this;
        }

        internal override bool Dead()
        {
            if (base.Dead()) return true;
            foreach (var it in _items) if (it.tween != null && it.tween.Dead()) return true;
            return false;
        }

        internal override void Apply(float easedT)
        {
            float p = easedT * duration;
            if (p < _prev)
            {
                // Going back (a new loop): children are rewound last-first, so earlier ones win.
                for (int i = _items.Count - 1; i >= 0; i--) Drive(_items[i], p);
                _prev = -1;
            }
            for (int i = 0; i < _items.Count; i++)
            {
                var it = _items[i];
                if (it.tween != null) Drive(it, p);
                else if (it.at > _prev && it.at <= p) it.callback();
            }
            _prev = p;
        }

        static void Drive((float at, Tween tween, TweenCallback callback) it, float p)
        {
            var t = it.tween;
            if (t == null || !t.active) return;
            float begin = it.at + t.delay;
            if (!t.started && p < begin) return;
            float local = Math.Clamp(p - begin, 0, t.Full);
            if (t.started && local == t.elapsed) return;
            bool wasEnd = t.started && t.elapsed >= t.Full;
            t.elapsed = local;
            if (t.Goto(local) && !wasEnd) t.onComplete?.Invoke();
        }
    }

    static class Eases
    {
        /// <summary>
        /// Families follow the Ease order from Sine (0) to Bounce (9). Elastic (7) shares the Back
        /// curve, and Bounce (9) falls to the quadratic default. So the elastic and bounce eases do
        /// not spring or bounce as DOTween's do: OutBounce here runs exactly as OutQuad, and
        /// InElastic overshoots backwards as InBack does.
        /// </summary>
        static float In(int family, float t) => family switch
        {
            0 => 1 - MathF.Cos(t * MathF.PI / 2),
            1 => t * t,
            2 => t * t * t,
            3 => t * t * t * t,
            4 => t * t * t * t * t,
            5 => MathF.Pow(2, 10 * (t - 1)),
            6 => 1 - MathF.Sqrt(1 - t * t),
            7 or 8 => t * t * (2.70158f * t - 1.70158f),
            _ => t * t
        };

        internal static float Eval(Ease e, float t)
        {
            if (t <= 0) return 0;
            if (t >= 1) return 1;
            if (e == Ease.Unset) e = Ease.OutQuad;
            int i = (int)e - (int)Ease.InSine;
            if (i < 0) return t;
            int family = i / 3;
            return (i % 3) switch
            {
                0 => In(family, t),
                1 => 1 - In(family, 1 - t),
                _ => t < .5f ? In(family, 2 * t) / 2 : 1 - In(family, 2 - 2 * t) / 2
            };
        }
    }

    static class TweenManager
    {
        internal static readonly List<Tween> All = new();

        static TweenManager()
        {
            StandIn.Engine.TweenPhase += Tick;
            StandIn.Engine.OnReset += () =>
            {
                foreach (var t in All) t.active = false;
                All.Clear();
            };
        }

        internal static T Add<T>(T t) where T : Tween
        {
            All.Add(t);
            return t;
        }

        internal static int Kill(object target, bool complete)
        {
            int n = 0;
            foreach (var t in All.ToArray())
                if (t.active && ReferenceEquals(t.target, target)) { t.DoKill(complete); n++; }
            return n;
        }

        static void Tick(float dt, float unscaledDt)
        {
            foreach (var t in All.ToArray())
            {
                if (!t.active || !t.playing) continue;
                // As DOTween's safe mode: a tween whose target was destroyed is killed.
                if (t.Dead()) { t.DoKill(false); continue; }
                float d = t.unscaled ? unscaledDt : dt;
                if (t.waited < t.delay)
                {
                    t.waited += d;
                    if (t.waited < t.delay) continue;
                    d = t.waited - t.delay;
                }
                t.elapsed += d;
                if (t.Goto(t.elapsed)) t.Finish();
            }
        }
    }

    static class Lerp
    {
        internal static readonly Func<float, float, float, float> F = (a, b, t) => a + (b - a) * t;
        internal static readonly Func<Vector2, Vector2, float, Vector2> V2 = (a, b, t) => a + (b - a) * t;
        internal static readonly Func<Vector3, Vector3, float, Vector3> V3 = (a, b, t) => a + (b - a) * t;
        internal static readonly Func<Color, Color, float, Color> C =
            (a, b, t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
    }

    public static class DOTween
    {
        public static Sequence Sequence() => TweenManager.Add(new Sequence());

        /// <summary>
        /// Matches tweens by target only, since tweens here carry no id. There is no
        /// alsoCheckIfIsPlaying argument, and a paused tween that is still active counts as
        /// tweening.
        /// </summary>
        public static bool IsTweening(object targetOrId) => TweenManager.All.Exists(t => t.active && ReferenceEquals(t.target, targetOrId));

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => TweenManager.Add(new TweenerCore<float, float, FloatOptions>(null, () => getter(), v => setter(v), endValue, duration, Lerp.F));
    }

    public static class DOVirtual
    {
        // As DOTween's, the delayed call ignores Time.timeScale.
        public static Tween DelayedCall(float delay, TweenCallback callback)
        {
            var s = DOTween.Sequence().Interval(delay).Add(delay, null, callback);
            s.unscaled = true;
            return s;
        }

        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
        {
            var t = new TweenerCore<float, float, FloatOptions>(null, () => from, v => onVirtualUpdate(v), to, duration, Lerp.F);
            t.SetFrom(from, false);
            return TweenManager.Add(t);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.unscaled = isIndependentUpdate; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops == 0 ? 1 : loops; return t; }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loopType = loopType;
            return t.SetLoops(loops);
        }

        public static TweenerCore<T1, T2, TPlugOptions> From<T1, T2, TPlugOptions>(this TweenerCore<T1, T2, TPlugOptions> t,
            T2 fromValue, bool setImmediately = true) where TPlugOptions : struct
        {
            t.SetFrom(fromValue, setImmediately);
            return t;
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> From(this TweenerCore<Vector3, Vector3, VectorOptions> t,
            float fromValue, bool setImmediately = true)
            => t.From(new Vector3(fromValue, fromValue, fromValue), setImmediately);

        public static TweenerCore<Color, Color, ColorOptions> From(this TweenerCore<Color, Color, ColorOptions> t,
            float fromAlphaValue, bool setImmediately = true)
        {
            var c = t.EndValue;
            c.a = fromAlphaValue;
            return t.From(c, setImmediately);
        }

        public static Sequence Append(this Sequence s, Tween t) => s.Add(s.duration, t, null);
        public static Sequence Join(this Sequence s, Tween t) => s.Add(s.lastAt, t, null);
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) => s.Add(s.duration, null, callback);
        public static Sequence AppendInterval(this Sequence s, float interval) => s.Interval(interval);
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false) => t?.DoKill(complete);
        public static void Complete(this Tween t) => t?.DoComplete();
        public static bool IsPlaying(this Tween t) => t != null && t.active && t.playing;
        public static T Pause<T>(this T t) where T : Tween { if (t != null) t.playing = false; return t; }
        public static T Play<T>(this T t) where T : Tween { if (t != null) t.playing = true; return t; }
    }

    public static class ShortcutExtensions
    {
        static TweenerCore<Vector3, Vector3, VectorOptions> V3(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float d,
            Func<Vector3, Vector3, float, Vector3> lerp = null)
            => TweenManager.Add(new TweenerCore<Vector3, Vector3, VectorOptions>(target, get, set, end, d, lerp ?? Lerp.V3));

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration)
            => V3(target, () => target.position, v => target.position = v, endValue, duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration)
            => V3(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration)
            => V3(target, () => target.localPosition, v => { var p = target.localPosition; p.y = v.y; target.localPosition = p; },
                new Vector3(endValue, endValue, endValue), duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
            => V3(target, () => target.localScale, v => target.localScale = v, endValue, duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
            => target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleX(this Transform target, float endValue, float duration)
            => V3(target, () => target.localScale, v => { var s = target.localScale; s.x = v.x; target.localScale = s; },
                new Vector3(endValue, endValue, endValue), duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleY(this Transform target, float endValue, float duration)
            => V3(target, () => target.localScale, v => { var s = target.localScale; s.y = v.y; target.localScale = s; },
                new Vector3(endValue, endValue, endValue), duration);

        // RotateMode.Fast: each axis takes the shorter way round.
        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration)
            => TweenManager.Add(new TweenerCore<Quaternion, Vector3, QuaternionOptions>(target, () => target.localEulerAngles,
                v => target.localEulerAngles = v, endValue, duration, (a, b, t) => a + new Vector3(Turn(a.x, b.x), Turn(a.y, b.y), Turn(a.z, b.z)) * t));

        static float Turn(float a, float b) => ((b - a) % 360 + 540) % 360 - 180;

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
            => V3(target, () => target.localScale, v => target.localScale = v, default, duration,
                (a, _, t) => a + punch * Punch(t, vibrato, elasticity)).SetEase(Ease.Linear);

        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
            => V3(target, () => target.localEulerAngles, v => target.localEulerAngles = v, default, duration,
                (a, _, t) => a + punch * Punch(t, vibrato, elasticity)).SetEase(Ease.Linear);

        /// <summary>
        /// A damped sine: vibrato+1 half-waves, with the negative ones scaled by elasticity and the
        /// size shrinking linearly to zero, so t=1 gives back the start value. For example, with
        /// vibrato 10 and t=1/22, sin(π/2)·21/22 ≈ 0.95 of punch. DOTween instead tweens through a
        /// list of vibrato points, so values between start and end differ from it.
        /// </summary>
        static float Punch(float t, int vibrato, float elasticity)
        {
            float s = MathF.Sin(MathF.PI * t * (vibrato + 1));
            return (s < 0 ? s * elasticity : s) * (1 - t);
        }

        /// <summary>
        /// randomness and snapping are not used here. Each of vibrato equal time slices holds one
        /// offset drawn from a square of half-size strength in x and y. The position jumps from
        /// slice to slice and shrinks linearly when fadeOut is set, where DOTween moves smoothly
        /// between randomly aimed points. For example, vibrato 10 at t=0.35 uses offsets[3]·0.65,
        /// and t=1 returns to the start.
        /// </summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1, int vibrato = 10,
            float randomness = 90, bool snapping = false, bool fadeOut = true)
        {
            var offsets = new Vector3[Math.Max(vibrato, 1)];
            for (int i = 0; i < offsets.Length; i++)
                offsets[i] = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), 0) * strength;
            return V3(target, () => target.localPosition, v => target.localPosition = v, default, duration,
                (a, _, t) => t >= 1 ? a : a + offsets[(int)(t * offsets.Length)] * (fadeOut ? 1 - t : 1)).SetEase(Ease.Linear);
        }

        public static Sequence DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration)
        {
            var jump = new TweenerCore<Vector3, Vector3, VectorOptions>(target, () => target.position, v => target.position = v,
                endValue, duration, (a, b, t) =>
                {
                    float f = t * numJumps % 1;
                    return a + (b - a) * t + new Vector3(0, jumpPower * 4 * f * (1 - f), 0);
                }) { ease = Ease.Linear };
            var s = DOTween.Sequence().Append(jump);
            s.target = target;
            return s;
        }

        public static int DOKill(this Component target, bool complete = false) => TweenManager.Kill(target, complete);
        public static int DOKill(this Material target, bool complete = false) => TweenManager.Kill(target, complete);

        public static int DOComplete(this Component target)
        {
            int n = 0;
            foreach (var t in TweenManager.All.ToArray())
                if (t.active && ReferenceEquals(t.target, target)) { t.DoComplete(); n++; }
            return n;
        }

        public static TweenerCore<float, float, FloatOptions> DOFloat(this Material target, float endValue, string property, float duration)
            => TweenManager.Add(new TweenerCore<float, float, FloatOptions>(target, () => target.GetFloat(property),
                v => target.SetFloat(property, v), endValue, duration, Lerp.F));

        static TweenerCore<Color, Color, ColorOptions> Fade(object target, Func<Color> get, Action<Color> set, float endValue, float duration)
        {
            var end = get();
            end.a = endValue;
            // Only alpha is written, as DOTween's alpha-only fades.
            return TweenManager.Add(new TweenerCore<Color, Color, ColorOptions>(target, get,
                c => { var x = get(); x.a = c.a; set(x); }, end, duration, Lerp.C));
        }

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Material target, float endValue, float duration)
            => Fade(target, () => target.color, c => target.color = c, endValue, duration);

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this SpriteRenderer target, float endValue, float duration)
            => Fade(target, () => target.color, c => target.color = c, endValue, duration);

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this SpriteRenderer target, Color endValue, float duration)
            => TweenManager.Add(new TweenerCore<Color, Color, ColorOptions>(target, () => target.color, c => target.color = c,
                endValue, duration, Lerp.C));

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Graphic target, float endValue, float duration)
            => Fade(target, () => target.color, c => target.color = c, endValue, duration);

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration)
            => TweenManager.Add(new TweenerCore<Color, Color, ColorOptions>(target, () => target.color, c => target.color = c,
                endValue, duration, Lerp.C));

        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration)
            => TweenManager.Add(new TweenerCore<float, float, FloatOptions>(target, () => target.alpha, v => target.alpha = v,
                endValue, duration, Lerp.F));

        public static TweenerCore<float, float, FloatOptions> DOFillAmount(this Image target, float endValue, float duration)
            => TweenManager.Add(new TweenerCore<float, float, FloatOptions>(target, () => target.fillAmount,
                v => target.fillAmount = v, endValue, duration, Lerp.F));

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosX(this RectTransform target, float endValue, float duration)
            => TweenManager.Add(new TweenerCore<Vector2, Vector2, VectorOptions>(target, () => target.anchoredPosition,
                v => { var p = target.anchoredPosition; p.x = v.x; target.anchoredPosition = p; }, new Vector2(endValue, endValue), duration, Lerp.V2));

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosY(this RectTransform target, float endValue, float duration)
            => TweenManager.Add(new TweenerCore<Vector2, Vector2, VectorOptions>(target, () => target.anchoredPosition,
                v => { var p = target.anchoredPosition; p.y = v.y; target.anchoredPosition = p; }, new Vector2(endValue, endValue), duration, Lerp.V2));
    }
}
