// Stand-in for the Unity player's loop: the scene in play, its messages (Awake, Start, Update),
// coroutines and the loading of scenes from the build list. Not a Unity class: the start drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public const int FramesPerSecond = 60;

        /// <summary>The build list, in order, and what builds a scene of it.</summary>
        public static string[] scenes = new string[0];
        public static Action<string> build;
        public static bool quit;

        internal static readonly List<Transform> roots = new List<Transform>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static int frame;
        internal static string nextScene;
        static bool loading;

        /// <summary>Every active object of the scene, parents before their children.</summary>
        public static IEnumerable<GameObject> All()
        {
            return roots.ToArray().SelectMany(Walk);
        }

        internal static IEnumerable<GameObject> Walk(Transform transform)
        {
            if (!transform.gameObject.activeSelf)
            {
                return Enumerable.Empty<GameObject>();
            }
            return new[] { transform.gameObject }.Concat(transform.children.ToArray().SelectMany(Walk));
        }

        /// <summary>Runs one frame: Start where due, Update, the coroutines, then a scene load asked for.</summary>
        public static void Frame()
        {
            MonoBehaviour[] scripts = All().SelectMany(go => go.GetComponents<MonoBehaviour>()).ToArray();
            // Start and Update run here whatever a script's enabled flag says, where Unity skips
            // both for a disabled script.
            foreach (MonoBehaviour script in scripts.Where(s => !s.started && s.gameObject.activeInHierarchy))
            {
                script.started = true;
                Call(script, "Start");
            }
            foreach (MonoBehaviour script in scripts.Where(s => s.started && s.gameObject.activeInHierarchy))
            {
                Call(script, "Update");
            }
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                // A coroutine stops here only when its object is destroyed; Unity also stops the
                // coroutines of an object that is set inactive.
                if (coroutine.owner.gameObject.destroyed || (frame >= coroutine.resumeFrame && !coroutine.Step()))
                {
                    coroutines.Remove(coroutine);
                }
            }
            frame++;
            Input.keysUp.Clear();
            if (nextScene != null)
            {
                Load(nextScene);
            }
        }

        static void Load(string name)
        {
            nextScene = null;
            foreach (Transform root in roots.ToArray())
            {
                Object.Destroy(root.gameObject);
            }
            coroutines.Clear();
            Application.loadedLevelName = name;
            Application.loadedLevel = Array.IndexOf(scenes, name);
            frame = 0;
            loading = true;
            build(name);
            loading = false;
            foreach (Transform root in roots.ToArray())
            {
                Wake(root.gameObject);
            }
        }

        /// <summary>Calls Awake on each script that has just become active.</summary>
        internal static void Wake(GameObject go)
        {
            if (loading || !go.activeInHierarchy)
            {
                return;
            }
            foreach (MonoBehaviour script in go.GetComponents<MonoBehaviour>().Where(s => !s.awoken))
            {
                script.awoken = true;
                Call(script, "Awake");
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                Wake(child.gameObject);
            }
        }

        /// <summary>Calls a message by name, private ones too; an exception is logged and play goes on.</summary>
        internal static void Call(MonoBehaviour script, string message)
        {
            MethodInfo method = script.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (method != null)
            {
                try
                {
                    method.Invoke(script, null);
                }
                catch (TargetInvocationException e)
                {
                    Log(e.InnerException);
                }
            }
        }

        internal static void Log(Exception e)
        {
            Debug.Log(e.GetType().Name + ": " + e.Message);
        }
    }

    public class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal int resumeFrame;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        /// <summary>Runs up to the next yield; false once the routine has ended.</summary>
        internal bool Step()
        {
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                try
                {
                    if (!top.MoveNext())
                    {
                        stack.Pop();
                        continue;
                    }
                }
                catch (Exception e)
                {
                    Engine.Log(e);
                    return false;
                }
                if (top.Current is IEnumerator)
                {
                    stack.Push((IEnumerator)top.Current);
                    continue;
                }
                WaitForSeconds wait = top.Current as WaitForSeconds;
                resumeFrame = Engine.frame + (wait == null ? 1 : Math.Max(1, (int)Math.Round(wait.seconds * Engine.FramesPerSecond)));
                return true;
            }
            return false;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }
}
