// Stand-in for the Unity engine: the frame loop (fixed steps, Start, Update, coroutines, LateUpdate, OnGUI, destroys).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class EngineLoop
    {
        internal static event Action FrameStart, FixedAnimators, FixedPhysics, Animators, AfterLateUpdate, BeforeUpdate, OnGUI;
        // Work done at the start of each frame until it returns true (scene loads, InstantiateAsync).
        internal static readonly List<Func<bool>> jobs = new List<Func<bool>>();
        static double accumulator;

        internal static void Reset() { jobs.Clear(); accumulator = 0; }

        internal static void Step()
        {
            Time.Advance();
            Input.Advance();
            Life.Safe(FrameStart);
            foreach (var job in jobs.ToArray())
            {
                bool done = true;
                try { done = job(); } catch (Exception e) { Debug.LogException(e); }
                if (done) jobs.Remove(job);
            }
            StartPass();
            accumulator += Time.deltaTime;
            while (accumulator >= Time.fixedDeltaTime - 1e-6)
            {
                accumulator -= Time.fixedDeltaTime;
                Time.BeginFixed();
                Call("FixedUpdate");
                Life.Safe(FixedAnimators);
                Life.Safe(FixedPhysics);
                Time.inFixed = false;
            }
            Life.Safe(BeforeUpdate);
            StartPass();
            Call("Update");
            Coroutines.Tick();
            Life.Safe(Animators);
            Call("LateUpdate");
            Life.Safe(AfterLateUpdate);
            Life.Safe(OnGUI);
            // Unity calls OnGUI at least twice a frame (a layout and a repaint event, plus one per
            // input event); here each enabled, started behaviour gets it once.
            Call("OnGUI");
            Life.EndOfFrame();
        }

        // Start runs once, in execution order, before a behaviour's first FixedUpdate/Update.
        static void StartPass()
        {
            foreach (var b in Life.behaviours.ToArray())
            {
                if (!b.lifeOn || b.started) continue;
                b.started = true;
                if (Life.Send(b, "Start") is IEnumerator e) b.StartCoroutine(e);
            }
        }

        static void Call(string message)
        {
            foreach (var b in Life.behaviours.ToArray())
                if (b.lifeOn && b.started) Life.Send(b, message);
        }
    }
}
