// A plain stand-in for the Unity engine: navigation agents, animators and animation curves.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.AI
{
    // Walks straight to its destination at its speed, from where its transform stands when it first moves.
    public class NavMeshAgent : Component
    {
        public float speed = 3.5f;
        /// <summary>
        /// This stub ignores both stoppingDistance and radius: agents walk to the exact point and
        /// through each other, while Unity stops within stoppingDistance and avoids other agents.
        /// </summary>
        public float stoppingDistance;
        public float radius = 0.5f;
        public bool updatePosition = true;
        Vector3? next;
        Vector3? destination;

        public Vector3 nextPosition => next ?? transform.position;

        public float remainingDistance => destination.HasValue ? (destination.Value - nextPosition).magnitude : 0;

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            return true;
        }

        internal void Move(float seconds)
        {
            if (!destination.HasValue)
                return;
            var from = updatePosition ? transform.position : nextPosition;
            var way = destination.Value - from;
            var step = speed * seconds;
            next = way.magnitude <= step ? destination.Value : from + way * (step / way.magnitude);
            if (updatePosition)
                transform.position = next.Value;
        }
    }
}

namespace UnityEngine
{
    public class Animator : Component
    {
        Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public void SetBool(string name, bool value) => bools[name] = value;

        public bool GetBool(string name) => bools.TryGetValue(name, out var value) && value;
    }

    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    // Evaluated linearly between its keys and clamped at both ends.
    public class AnimationCurve
    {
        Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys) => this.keys = keys.OrderBy(k => k.time).ToArray();

        public float Evaluate(float time)
        {
            if (time <= keys[0].time)
                return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                {
                    var a = keys[i - 1];
                    var b = keys[i];
                    // Unity eases between keys using their tangents, which this constructor sets
                    // to 0; the stub draws straight lines instead.
                    return a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
                }
            }
            return keys[keys.Length - 1].value;
        }
    }
}
