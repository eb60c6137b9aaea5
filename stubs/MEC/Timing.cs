// Stand-in for More Effective Coroutines (MovementEffects.Timing): IEnumerator<float> coroutines run on the engine
// loop from an updater component on a hidden DontDestroyOnLoad object; yielding Timing.WaitForSeconds(s) waits s
// seconds of game time, any other yield waits one frame.
using System.Collections.Generic;
using UnityEngine;

namespace MovementEffects
{
    public struct CoroutineHandle
    {
        internal readonly int Id;
        internal CoroutineHandle(int id) { Id = id; }
    }

    public class Timing : MonoBehaviour
    {
        class Routine
        {
            public int Id;
            public IEnumerator<float> Body;
            public float ResumeAt;
        }

        static Timing instance;
        static int nextId;
        static readonly List<Routine> routines = new List<Routine>();

        // Starts the coroutine and runs it up to its first yield now, as MEC does.
        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine)
        {
            if (coroutine == null) return new CoroutineHandle();
            if (instance == null)
            {
                GameObject go = new GameObject("[MEC Timing]");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<Timing>();
                routines.Clear();
            }
            Routine r = new Routine { Id = ++nextId, Body = coroutine };
            routines.Add(r);
            Advance(r);
            return new CoroutineHandle(r.Id);
        }

        // The time (in Time.time) at which a coroutine yielding it resumes.
        public static float WaitForSeconds(float waitTime)
        {
            return Time.time + waitTime;
        }

        static void Advance(Routine r)
        {
            bool more;
            try { more = r.Body.MoveNext(); }
            catch (System.Exception e) { Debug.LogException(e); more = false; }
            if (more) r.ResumeAt = r.Body.Current;
            else routines.Remove(r);
        }

        void Update()
        {
            foreach (Routine r in routines.ToArray())
                if (routines.Contains(r) && Time.time >= r.ResumeAt) Advance(r);
        }
    }
}
