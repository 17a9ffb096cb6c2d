// A plain stand-in for the Unity engine: the scene and its frame loop, which Unity runs itself.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.AI;

namespace UnityEngine
{
    public static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<GameObject> doomed = new List<GameObject>();
        static List<(Collider, Collider)> touching = new List<(Collider, Collider)>();

        internal static IEnumerable<GameObject> Live() => objects.Where(o => o.activeInHierarchy).ToList();

        static List<T> Live<T>() => Live().SelectMany(o => o.components).OfType<T>().ToList();

        // Unloads the scene: every object is gone, and time starts again.
        public static void Clear()
        {
            // Unlike Unity's scene unload, Clear sends no OnDestroy.
            objects.ForEach(o => { o.destroyed = true; o.components.ForEach(c => c.destroyed = true); });
            objects.Clear();
            doomed.Clear();
            touching.Clear();
            Time.time = 0;
            Time.timeScale = 1;
        }

        // Runs one frame of the given length, in Unity's order.
        public static void Frame(float seconds)
        {
            Time.deltaTime = seconds * Time.timeScale;
            Time.time += Time.deltaTime;
            Input.NextFrame();
            // Agents move before Update, as Unity's AI update does, so that Update sees how far they went.
            foreach (var agent in Live<NavMeshAgent>())
                agent.Move(Time.deltaTime);
            var behaviours = Live<MonoBehaviour>();
            // Awake waits for the next frame here, while Unity calls it during Instantiate or
            // scene load.
            foreach (var b in behaviours.Where(b => !b.awoken))
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            foreach (var b in behaviours.Where(b => !b.started))
            {
                b.started = true;
                Send(b, "Start");
            }
            foreach (var b in Live<MonoBehaviour>().Where(b => b.started))
                Send(b, "Update");
            foreach (var b in Live<MonoBehaviour>())
            {
                var due = b.invokes.Where(i => i.time <= Time.time).ToList();
                b.invokes.RemoveAll(due.Contains);
                due.ForEach(i => Send(b, i.method));
            }
            foreach (var o in Live().Where(o => o.GetComponent<Animator>() != null))
                SendAll(o, "OnAnimatorMove");
            Triggers();
            while (doomed.Any())
            {
                var o = doomed[0];
                doomed.RemoveAt(0);
                Remove(o);
            }
        }

        static void Triggers()
        {
            var colliders = Live<BoxCollider>().Where(c => c.enabled).ToList();
            var now = new List<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    var a = colliders[i];
                    var b = colliders[j];
                    // Any pair with a trigger side fires here. Unity also needs a Rigidbody on one
                    // of the two, and it sends OnTriggerStay and OnTriggerExit, which this stub
                    // never does.
                    if ((a.isTrigger || b.isTrigger) && a.Overlaps(b))
                        now.Add((a, b));
                }
            }
            var began = now.Where(p => !touching.Contains(p) && !touching.Contains((p.Item2, p.Item1))).ToList();
            touching = now;
            foreach (var (a, b) in began)
            {
                SendAll(a.gameObject, "OnTriggerEnter", b);
                SendAll(b.gameObject, "OnTriggerEnter", a);
            }
        }

        static void Remove(GameObject o)
        {
            foreach (var child in o.transform.children.ToList())
                Remove(child.gameObject);
            if (o.destroyed)
                return;
            SendAll(o, "OnDestroy");
            o.destroyed = true;
            o.components.ForEach(c => c.destroyed = true);
            o.transform.parent = null;
            objects.Remove(o);
        }

        static void SendAll(GameObject o, string method, params object[] args) => o.components.OfType<MonoBehaviour>().ToList().ForEach(b => Send(b, method, args));

        // Calls a message method by name whatever its access; an exception is logged and play goes on, as in Unity.
        static void Send(MonoBehaviour b, string method, params object[] args)
        {
            var m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m == null || b.destroyed)
                return;
            try
            {
                m.Invoke(b, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException);
            }
        }
    }
}
