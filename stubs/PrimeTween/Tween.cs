// A small working replacement for the PrimeTween library: own code, only the members src calls.
using System;
using System.Collections.Generic;
using UnityEngine;
using SN = System.Numerics;

namespace PrimeTween
{
    /// <summary>The easing curves src uses.</summary>
    public enum Ease
    {
        OutSine,
        InOutSine
    }

    /// <summary>A handle to one running change of a value over time.</summary>
    public struct Tween
    {
        internal readonly Motion motion;

        internal Tween(Motion motion) => this.motion = motion;

        public static Tween Position(Transform target, Vector3 endValue, float duration, Ease ease)
        {
            Vector3 start = target.position;
            return Run(target, duration, ease, t => target.position = Vector3.Lerp(start, endValue, t));
        }

        public static Tween Rotation(Transform target, Quaternion endValue, float duration, Ease ease)
        {
            SN.Quaternion start = new(target.rotation.x, target.rotation.y, target.rotation.z, target.rotation.w);
            SN.Quaternion end = new(endValue.x, endValue.y, endValue.z, endValue.w);
            return Run(target, duration, ease, t =>
            {
                SN.Quaternion q = SN.Quaternion.Slerp(start, end, t);
                target.rotation = t >= 1 ? endValue : new Quaternion(q.X, q.Y, q.Z, q.W);
            });
        }

        public static Tween Scale(Transform target, Vector3 endValue, float duration, Ease ease)
        {
            Vector3 start = target.localScale;
            return Run(target, duration, ease, t => target.localScale = Vector3.Lerp(start, endValue, t));
        }

        public static Tween Custom(float startValue, float endValue, float duration, Action<float> onValueChange, Ease ease) =>
            Run(null, duration, ease, t => onValueChange(Mathf.Lerp(startValue, endValue, t)));

        // Stops every running tween on target; returns how many.
        public static int StopAll(object onTarget) => TweenRunner.motions.RemoveAll(m => m.target == onTarget);

        private static Tween Run(object target, float duration, Ease ease, Action<float> apply)
        {
            TweenRunner.Ensure();
            var motion = new Motion { target = target, duration = duration, ease = ease, apply = apply };
            TweenRunner.motions.Add(motion);
            return new Tween(motion);
        }
    }

    /// <summary>A handle to tweens that run side by side and then call OnComplete once.</summary>
    public struct Sequence
    {
        private readonly Members group;

        private Sequence(Members group) => this.group = group;

        // Only single cycles are used by src.
        public static Sequence Create(int cycles = 1) => new(new Members());

        public Sequence Group(Tween tween)
        {
            group.motions.Add(tween.motion);
            tween.motion.done = group.Check;
            return this;
        }

        public Sequence OnComplete(Action onComplete)
        {
            group.onComplete = onComplete;
            return this;
        }

        // Halts where it is, without OnComplete; a sequence never created does nothing.
        public void Stop()
        {
            if (group == null)
                return;
            group.onComplete = null;
            foreach (Motion motion in group.motions)
                TweenRunner.motions.Remove(motion);
        }

        private class Members
        {
            public readonly List<Motion> motions = new();
            public Action onComplete;

            public void Check()
            {
                if (!motions.TrueForAll(m => m.finished))
                    return;
                Action complete = onComplete;
                onComplete = null;
                complete?.Invoke();
            }
        }
    }

    /// <summary>One tween's state, advanced by the runner.</summary>
    internal class Motion
    {
        public object target;
        public float duration, elapsed;
        public Ease ease;
        public Action<float> apply;
        public Action done;
        public bool finished;
    }

    /// <summary>Advances every tween by Time.deltaTime each frame; kept across scene loads.</summary>
    internal class TweenRunner : MonoBehaviour
    {
        public static readonly List<Motion> motions = new();
        private static TweenRunner runner;

        public static void Ensure()
        {
            if (runner != null)
                return;
            var gameObject = new GameObject("PrimeTween");
            DontDestroyOnLoad(gameObject);
            runner = gameObject.AddComponent<TweenRunner>();
        }

        private void Update()
        {
            foreach (Motion motion in motions.ToArray())
            {
                if (!motions.Contains(motion))
                    continue;
                motion.elapsed += Time.deltaTime;
                float t = motion.duration > 0 ? Mathf.Clamp01(motion.elapsed / motion.duration) : 1;
                // The end is reached exactly, not through the curve.
                motion.apply(t >= 1 ? 1 : Evaluate(motion.ease, t));
                if (t < 1)
                    continue;
                motions.Remove(motion);
                motion.finished = true;
                motion.done?.Invoke();
            }
        }

        private static float Evaluate(Ease ease, float t) => ease == Ease.OutSine
            ? MathF.Sin(t * MathF.PI / 2)
            : -(MathF.Cos(MathF.PI * t) - 1) / 2;
    }
}
