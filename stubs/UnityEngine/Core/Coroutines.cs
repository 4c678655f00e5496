// Stand-in for the Unity engine: coroutines, yield instructions and AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    /// <summary>
    /// In Unity this class derives from CustomYieldInstruction, an IEnumerator; here it is a plain
    /// YieldInstruction that the coroutine loop handles through its own wait case.
    /// </summary>
    public class WaitForSecondsRealtime : YieldInstruction
    {
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) => waitTime = time;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal double until;
        internal int frame;
        internal bool done;
    }

    /// <summary>
    /// Unity's AsyncOperation also has allowSceneActivation and priority; this stub has neither.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> onDone;
        public bool isDone { get; private set; }
        public float progress { get; internal set; }
        // A handler added after completion runs at once, as Unity documents.
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else onDone += value; }
            remove => onDone -= value;
        }
        internal void Finish()
        {
            isDone = true;
            progress = 1f;
            var d = onDone;
            onDone = null;
            Life.Safe(d == null ? null : () => d(this));
        }
    }

    internal static class Coroutines
    {
        internal static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.go.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine };
            c.stack.Push(routine);
            running.Add(c);
            Run(c);
            return c;
        }

        // Runs until the next yield that waits; a yielded IEnumerator runs nested, its caller resumes when it ends.
        static void Run(Coroutine c)
        {
            while (!c.done)
            {
                if (c.stack.Count == 0) { Stop(c); return; }
                var e = c.stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception x) { Debug.LogException(x); Stop(c); return; }
                if (c.done) return;
                if (!more) { c.stack.Pop(); continue; }
                var y = e.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.wait = y;
                c.frame = Time.frameCount;
                // Any other yielded value, null included, only waits for a later frame; in Unity,
                // WaitForFixedUpdate and WaitForEndOfFrame resume at other points of the frame.
                c.until = y is WaitForSeconds w ? Time.t + w.seconds : y is WaitForSecondsRealtime r ? Time.ut + r.waitTime : 0;
                return;
            }
        }

        static bool Ready(Coroutine c) => Time.frameCount > c.frame && c.wait switch
        {
            WaitForSeconds _ => Time.t >= c.until - 1e-6,
            WaitForSecondsRealtime _ => Time.ut >= c.until - 1e-6,
            Coroutine other => other.done,
            AsyncOperation op => op.isDone,
            _ => true
        };

        internal static void Tick()
        {
            foreach (var c in running.ToArray())
                if (!c.done && Ready(c)) Run(c);
        }

        internal static void Stop(Coroutine c)
        {
            if (c == null || c.done) return;
            c.done = true;
            running.Remove(c);
        }

        internal static void StopAll(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var c in running.ToArray())
                if (ReferenceEquals(c.owner, owner) && (routine == null || c.routine == routine)) Stop(c);
        }
    }
}
