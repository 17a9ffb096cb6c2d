// A plain stand-in for the Unity engine: colliders, rays and raycasts against boxes.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    // A box around the transform's position.
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1, 1, 1);

        /// <summary>
        /// The box ignores the transform's scale, which Unity applies to center and size.
        /// </summary>
        Vector3 min
        {
            get { return transform.position + center - size * 0.5f; }
        }

        Vector3 max
        {
            get { return transform.position + center + size * 0.5f; }
        }

        internal bool Overlaps(BoxCollider other)
        {
            for (int i = 0; i < 3; i++)
            {
                if (min[i] >= other.max[i] || other.min[i] >= max[i])
                    return false;
            }
            return true;
        }

        // The distance along the ray to where it enters the box, or -1 if it misses.
        internal float Enter(Ray ray)
        {
            float near = 0, far = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float o = ray.origin[i], d = ray.direction[i];
                if (d == 0)
                {
                    if (o < min[i] || o > max[i])
                        return -1;
                    continue;
                }
                float t1 = (min[i] - o) / d, t2 = (max[i] - o) / d;
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            // A ray starting inside the box gets 0 and hits, where Unity's Raycast never detects a
            // collider around its origin.
            return near <= far ? near : -1;
        }
    }

    public class Rigidbody : Component
    {
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;

        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public static class Physics
    {
        /// <summary>
        /// A mask of -1 takes every layer, while Unity's default leaves out the Ignore Raycast
        /// layer. Unity's hit also reports the collider, distance and normal, where this one gives
        /// only the point.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask = -1)
        {
            hit = new RaycastHit();
            var distances = Engine.Live().Where(o => (layerMask & (1 << o.layer)) != 0)
                .SelectMany(o => o.components).OfType<BoxCollider>().Where(c => c.enabled)
                .Select(c => c.Enter(ray)).Where(d => d >= 0 && d <= maxDistance).OrderBy(d => d).ToList();
            if (!distances.Any())
                return false;
            hit.point = ray.origin + ray.direction * distances[0];
            return true;
        }
    }

    // Looks straight down on the floor: screen x and y are world x and z, counted from the camera's position.
    public class Camera : Component
    {
        public static Camera main => Engine.Live().Where(o => o.tag == "MainCamera").Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null);

        public Ray ScreenPointToRay(Vector3 position)
        {
            var p = transform.position;
            return new Ray(new Vector3(p.x + position.x, p.y, p.z + position.y), new Vector3(0, -1, 0));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var p = transform.position;
            return new Vector3(position.x - p.x, position.z - p.z, p.y - position.y);
        }
    }

    public static class Input
    {
        static bool pressed;
        static bool down;

        public static Vector3 mousePosition { get; private set; }

        public static bool GetMouseButtonDown(int button) => button == 0 && down;

        // The host's press at a screen point, which Unity takes from the mouse: the one member Unity doesn't have.
        public static void Press(Vector3 screenPoint)
        {
            mousePosition = screenPoint;
            pressed = true;
        }

        internal static void NextFrame()
        {
            down = pressed;
            pressed = false;
        }
    }
}
