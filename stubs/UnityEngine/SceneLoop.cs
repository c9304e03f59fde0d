// Plain stand-in for the Unity engine: not Unity, only what this project's scripts, example and tests call.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The host's frame loop, this stand-in's own call in place of a running Unity player.
    /// </summary>
    public static class SceneLoop
    {
        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public int frame;
            public float resumeAt;
        }

        static readonly List<Component> components = new List<Component>();
        static readonly HashSet<Component> awakened = new HashSet<Component>();
        static readonly HashSet<Component> started = new HashSet<Component>();
        static readonly List<Routine> routines = new List<Routine>();
        static int frameCount;

        /// <summary>
        /// Runs one frame of delta real seconds: time, Awake and OnEnable, Start, Update,
        /// coroutines, audio, then OnDrawGizmos into Gizmos.draws.
        /// </summary>
        public static void Frame(float delta)
        {
            frameCount++;
            Time.deltaTime = delta * Time.timeScale;
            Time.time += Time.deltaTime;
            foreach (Component component in components.ToArray())
            {
                if (awakened.Add(component))
                {
                    Call(component, "Awake", null);
                    Call(component, "OnEnable", null);
                }
            }
            foreach (Component component in components.ToArray())
            {
                if (started.Add(component))
                {
                    Call(component, "Start", null);
                }
            }
            foreach (Component component in components.ToArray())
            {
                Call(component, "Update", null);
            }
            foreach (Routine routine in routines.ToArray())
            {
                if (routines.Contains(routine) && routine.frame < frameCount && Time.time >= routine.resumeAt && !Step(routine))
                {
                    routines.Remove(routine);
                }
            }
            foreach (AudioSource source in components.OfType<AudioSource>())
            {
                source.Advance(delta);
            }
            Gizmos.draws.Clear();
            foreach (Component component in components.ToArray())
            {
                Call(component, "OnDrawGizmos", null);
            }
        }

        /// <summary>
        /// Empties the scene and resets time, for a fresh start.
        /// </summary>
        public static void Clear()
        {
            components.Clear();
            awakened.Clear();
            started.Clear();
            routines.Clear();
            Gizmos.draws.Clear();
            Time.time = 0f;
            Time.deltaTime = 0f;
            Time.timeScale = 1f;
        }

        internal static void Add(Component component)
        {
            components.Add(component);
        }

        /// <summary>
        /// Calls the named method, public or not, with no argument or with value; does nothing
        /// when the component has no such method.
        /// </summary>
        internal static void Call(Component component, string methodName, object value)
        {
            foreach (MethodInfo method in component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                ParameterInfo[] parameters = method.GetParameters();
                if (method.Name != methodName)
                {
                    continue;
                }
                if (parameters.Length == 0 && value == null)
                {
                    method.Invoke(component, null);
                    return;
                }
                if (parameters.Length == 1 && parameters[0].ParameterType.IsInstanceOfType(value))
                {
                    method.Invoke(component, new[] { value });
                    return;
                }
            }
        }

        internal static void StartRoutine(MonoBehaviour owner, IEnumerator body)
        {
            Routine routine = new Routine { owner = owner, body = body };
            if (Step(routine))
            {
                routines.Add(routine);
            }
        }

        internal static void StopRoutines(MonoBehaviour owner, string methodName)
        {
            routines.RemoveAll(routine => routine.owner == owner && routine.body.GetType().Name.StartsWith("<" + methodName + ">"));
        }

        /// <summary>
        /// Runs the routine to its next yield; false when it has ended.
        /// </summary>
        static bool Step(Routine routine)
        {
            if (!routine.body.MoveNext())
            {
                return false;
            }
            routine.frame = frameCount;
            routine.resumeAt = Time.time;
            if (routine.body.Current is WaitForSeconds wait)
            {
                routine.resumeAt += wait.seconds;
            }
            return true;
        }
    } // End SceneLoop
}
