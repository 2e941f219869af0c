// Stand-in for the Unity engine: time, input read from a keyboard-and-mouse stand-in, and the
// frame loop that sends the script messages.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        // The physics rate; FixedUpdate runs as many times a frame as this fits into the time passed.
        public static float fixedDeltaTime = 1f / 60;
    }

    // The keyboard and mouse: what the scene or a test holds and points at.
    public static class InputDevice
    {
        public static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        public static readonly HashSet<string> buttonsHeld = new HashSet<string>();
        public static Vector3 mousePosition;
    }

    // Reads InputDevice as it stood at the start of the frame. Down and Up are true during the
    // frame after the change.
    public static class Input
    {
        static HashSet<string> held = new HashSet<string>();
        static HashSet<string> previous = new HashSet<string>();

        public static Vector3 mousePosition => InputDevice.mousePosition;

        public static float GetAxis(string name) => InputDevice.axes.TryGetValue(name, out float value) ? value : 0;
        public static bool GetButton(string name) => held.Contains(name);
        public static bool GetButtonDown(string name) => held.Contains(name) && !previous.Contains(name);
        public static bool GetButtonUp(string name) => !held.Contains(name) && previous.Contains(name);

        internal static void NextFrame()
        {
            previous = held;
            held = new HashSet<string>(InputDevice.buttonsHeld);
        }
    }

    // The engine's part: keeps the scene's components and steps frames.
    public static class EngineLoop
    {
        static readonly List<Component> components = new List<Component>();
        static readonly HashSet<Behaviour> started = new HashSet<Behaviour>();
        static float fixedTime;

        internal static void Register(Component component) => components.Add(component);

        internal static List<T> All<T>() where T : Component => components.OfType<T>().ToList();

        // Empties the scene and sets time and input back to their start.
        public static void Reset()
        {
            components.Clear();
            started.Clear();
            Time.time = 0;
            Time.deltaTime = 0;
            fixedTime = 0;
            InputDevice.axes.Clear();
            InputDevice.buttonsHeld.Clear();
            InputDevice.mousePosition = Vector3.zero;
            Input.NextFrame();
            Input.NextFrame();
        }

        // Start once; FixedUpdate, rigidbody motion and OnCollisionStay for each physics step due;
        // then Update.
        public static void Step(float deltaTime)
        {
            Time.time += deltaTime;
            Input.NextFrame();

            foreach (Behaviour behaviour in Running())
            {
                if (started.Add(behaviour))
                {
                    SendMessage(behaviour, "Start");
                }
            }
            // A small tolerance keeps float rounding from moving a step to the next frame.
            Time.deltaTime = Time.fixedDeltaTime;
            while (fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
            {
                fixedTime += Time.fixedDeltaTime;
                FixedStep();
            }

            Time.deltaTime = deltaTime;
            foreach (Behaviour behaviour in Running())
            {
                SendMessage(behaviour, "Update");
            }
        }

        static void FixedStep()
        {
            foreach (Behaviour behaviour in Running())
            {
                SendMessage(behaviour, "FixedUpdate");
            }

            List<Rigidbody> moving = All<Rigidbody>().FindAll(rb => !rb.isKinematic && rb.gameObject.activeSelf);
            foreach (Rigidbody rb in moving)
            {
                rb.position += rb.velocity * Time.deltaTime;
            }
            Collider[] touching = new Collider[components.Count];
            foreach (Rigidbody rb in moving)
            {
                SphereCollider own = rb.GetComponent<SphereCollider>();
                if (own == null || !own.enabled)
                {
                    continue;
                }
                // Every other collider the physics query finds touching it, on any layer.
                int count = Physics.OverlapSphereNonAlloc(own.transform.position, own.radius, touching, ~0);
                for (int i = 0; i < count; i++)
                {
                    if (touching[i] != own)
                    {
                        Collision collision = new Collision(touching[i].gameObject);
                        foreach (Behaviour behaviour in rb.gameObject.Components.OfType<Behaviour>().Where(b => b.enabled))
                        {
                            SendMessage(behaviour, "OnCollisionStay", collision);
                        }
                    }
                }
            }
        }

        static List<Behaviour> Running() => All<Behaviour>().FindAll(b => b.enabled && b.gameObject.activeSelf);

        // Finds the message by name, private or public, as the engine does.
        internal static void SendMessage(Component target, string message, params object[] args)
        {
            MethodInfo method = target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method != null && method.GetParameters().Length == args.Length)
            {
                method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
        }
    }
}
