// Stand-in for the Unity engine: rigidbodies, sphere colliders, rays, queries and the camera.
using System;

namespace UnityEngine
{
    // Position and rotation are its transform's; the frame loop moves it by velocity, with no gravity.
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Quaternion rotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        /// <summary>
        /// Moves the transform at once; Unity applies MovePosition during the next physics step.
        /// </summary>
        public void MovePosition(Vector3 value) => position = value;
        public void MoveRotation(Quaternion value) => rotation = value;
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    // A sphere centred on its transform.
    public class SphereCollider : Collider
    {
        /// <summary>
        /// Used as is; Unity scales a sphere collider's radius by the transform's largest scale.
        /// </summary>
        public float radius = 0.5f;

        internal bool Overlaps(Vector3 center, float otherRadius) => Vector3.Distance(center, transform.position) <= radius + otherRadius;

        // Distance along the ray to the sphere's surface, or -1 for a miss.
        internal float Hit(Ray ray)
        {
            Vector3 m = ray.origin - transform.position;
            Vector3 d = ray.direction;
            float b = m.x * d.x + m.y * d.y + m.z * d.z;
            float c = m.x * m.x + m.y * m.y + m.z * m.z - radius * radius;
            float disc = b * b - c;
            if (disc < 0)
            {
                return -1;
            }
            float t = -b - MathF.Sqrt(disc);
            // A ray starting inside the sphere hits at distance 0 here; Unity's raycast does not
            // report a collider its origin is inside.
            return t >= 0 ? t : (c <= 0 ? 0 : -1);
        }
    }

    public class Collision
    {
        public GameObject gameObject { get; }
        public Transform transform => gameObject.transform;

        public Collision(GameObject other)
        {
            gameObject = other;
        }
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Transform transform { get; internal set; }
    }

    public struct LayerMask
    {
        public int value;
    }

    public static class Physics
    {
        static bool Counts(SphereCollider c, int layerMask) => c.enabled && c.gameObject.activeSelf && (layerMask & (1 << c.gameObject.layer)) != 0;

        // The nearest hit within maxDistance of an enabled collider on a layer in the mask.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            float nearest = maxDistance;
            bool found = false;
            foreach (SphereCollider c in EngineLoop.All<SphereCollider>())
            {
                float t = Counts(c, layerMask) ? c.Hit(ray) : -1;
                if (t >= 0 && t <= nearest)
                {
                    nearest = t;
                    found = true;
                    hitInfo.point = ray.GetPoint(t);
                    hitInfo.transform = c.transform;
                }
            }
            return found;
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask)
        {
            int count = 0;
            foreach (SphereCollider c in EngineLoop.All<SphereCollider>())
            {
                if (count < results.Length && Counts(c, layerMask) && c.Overlaps(position, radius))
                {
                    results[count++] = c;
                }
            }
            return count;
        }
    }

    // A perspective camera with a fixed vertical field of view and pixel size.
    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public int pixelWidth = 800;
        public int pixelHeight = 600;

        // The first enabled camera in the scene.
        public static Camera main => EngineLoop.All<Camera>().Find(c => c.enabled);

        public Ray ScreenPointToRay(Vector3 position)
        {
            float tanHalf = MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float x = (2 * position.x / pixelWidth - 1) * tanHalf * pixelWidth / pixelHeight;
            float y = (2 * position.y / pixelHeight - 1) * tanHalf;
            // Starts at the camera's position; Unity starts the ray on the near clip plane.
            return new Ray(transform.position, transform.rotation * new Vector3(x, y, 1));
        }
    }
}
