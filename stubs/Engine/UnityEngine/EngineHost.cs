// Stand-in only, no Unity counterpart: the host's handle on the engine stand-in. It holds the scene,
// runs the frames with Unity's life cycle (Awake, OnEnable/OnDisable, Start, Update, coroutines and
// Invokes, LateUpdate, Destroy at the end of the frame, OnDestroy) and tells what the screen shows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>Runs the engine's part for the player and the tests.</summary>
    public static class EngineHost
    {
        /// <summary>
        /// Frames advance only when the host calls RunFrame, and the deltaTime it passes is added
        /// to Time.time, instead of Unity's own clock driving them; the scene and the queues of
        /// invokes, coroutines and destroys live in static lists that Reset empties.
        /// </summary>
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Object> pendingDestroys = new List<Object>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static int frame;

        /// <summary>Set by Application.Quit().</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Advances Time, then Start, Update, Invokes, coroutines and LateUpdate of the scene, then the pending Destroys.</summary>
        public static void RunFrame(float deltaTime)
        {
            frame++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            List<Behaviour> behaviours = SceneObjects().Where(go => go.activeInHierarchy)
                .SelectMany(go => go.components.OfType<Behaviour>()).ToList();
            foreach (Behaviour b in behaviours)
            {
                if (!b.started && Live(b))
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
            behaviours.ForEach(b => Send(b, "Update", true));
            foreach (Invocation i in invokes.ToList())
            {
                if (invokes.Contains(i) && Time.time >= i.At)
                {
                    if (i.Rate < 0)
                    {
                        invokes.Remove(i);
                    }
                    i.At += i.Rate;
                    Call(i.Owner, i.Method);
                }
            }
            foreach (Coroutine c in coroutines.ToList())
            {
                if (!c.done && Ready(c))
                {
                    Step(c);
                }
            }
            coroutines.RemoveAll(c => c.done);
            behaviours.ForEach(b => Send(b, "LateUpdate", true));
            while (pendingDestroys.Count > 0)
            {
                List<Object> batch = pendingDestroys.ToList();
                pendingDestroys.Clear();
                batch.ForEach(DestroyNow);
            }
        }

        /// <summary>Text of every active, enabled, non-empty Text under enabled Canvases, in hierarchy order.</summary>
        public static List<string> ScreenTexts()
        {
            List<string> texts = new List<string>();
            foreach (GameObject go in SceneObjects().Where(go => go.activeInHierarchy && UnderEnabledCanvas(go)))
            {
                texts.AddRange(go.components.OfType<UI.Text>().Where(t => t.enabled && !string.IsNullOrEmpty(t.text)).Select(t => t.text));
            }
            return texts;
        }

        private static bool UnderEnabledCanvas(GameObject go)
        {
            bool any = false;
            for (Transform t = go.transform; t is not null; t = t.parent)
            {
                foreach (Canvas c in t.owner.components.OfType<Canvas>())
                {
                    if (!c.enabled)
                    {
                        return false;
                    }
                    any = true;
                }
            }
            return any;
        }

        /// <summary>Takes a tree out of the scene: an inactive template for Instantiate (build prefabs after this, nothing in them wakes).</summary>
        public static void MakePrefab(GameObject go) => ChangeActivation(go, () => go.transform.Detach());

        /// <summary>Empties the scene and the engine's static state.</summary>
        public static void Reset()
        {
            roots.Clear();
            pendingDestroys.Clear();
            invokes.Clear();
            coroutines.Clear();
            frame = 0;
            Time.time = Time.deltaTime = 0;
            QuitRequested = false;
            Screen.SetResolution(1920, 1080, true);
            QualitySettings.SetQualityLevel(2, true);
            QualitySettings.maximumLODLevel = 0;
            SceneManager.loads.Clear();
            Camera.all.Clear();
        }

        internal static List<GameObject> SceneObjects()
        {
            List<GameObject> list = new List<GameObject>();
            roots.ForEach(go => AddTree(go.transform, list));
            return list;
        }

        internal static List<GameObject> Tree(GameObject top)
        {
            List<GameObject> list = new List<GameObject>();
            AddTree(top.transform, list);
            return list;
        }

        private static void AddTree(Transform t, List<GameObject> list)
        {
            list.Add(t.owner);
            t.children.ForEach(c => AddTree(c, list));
        }

        private static bool Live(Behaviour b) => !b.destroyed && b.enabled && b.owner.activeInHierarchy;

        /// <summary>Runs change, then wakes or sends OnDisable to each GameObject of top's tree whose activeInHierarchy changed.</summary>
        internal static void ChangeActivation(GameObject top, Action change)
        {
            List<GameObject> nodes = Tree(top);
            bool[] was = nodes.Select(n => n.activeInHierarchy).ToArray();
            change();
            for (int i = 0; i < nodes.Count; i++)
            {
                bool now = !nodes[i].destroyed && nodes[i].activeInHierarchy;
                if (now && !was[i])
                {
                    nodes[i].components.OfType<Behaviour>().ToList().ForEach(Wake);
                }
                else if (!now && was[i])
                {
                    Deactivate(nodes[i]);
                }
            }
        }

        internal static void Wake(Behaviour b)
        {
            if (!b.destroyed && !b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (Live(b))
            {
                Send(b, "OnEnable");
            }
        }

        private static void Deactivate(GameObject go)
        {
            foreach (Behaviour b in go.components.OfType<Behaviour>().ToList())
            {
                if (b.awoken && b.enabled && !b.destroyed)
                {
                    Send(b, "OnDisable");
                }
                coroutines.ForEach(c => c.done |= ReferenceEquals(c.owner, b));
            }
        }

        private static void DestroyNow(Object obj)
        {
            // Destroying a Transform does nothing here and logs no message, while Unity refuses it
            // with an error.
            if (obj.destroyed || obj is Transform)
            {
                return;
            }
            if (obj is GameObject go)
            {
                List<GameObject> nodes = Tree(go);
                nodes.Where(n => n.activeInHierarchy).ToList().ForEach(Deactivate);
                List<Component> parts = nodes.SelectMany(n => n.components).ToList();
                parts.OfType<Behaviour>().Where(b => b.awoken).ToList().ForEach(b => Send(b, "OnDestroy"));
                go.transform.Detach();
                nodes.ForEach(n => n.destroyed = true);
                parts.ForEach(Forget);
            }
            else if (obj is Component c)
            {
                if (c is Behaviour b && b.awoken)
                {
                    if (Live(b))
                    {
                        Send(b, "OnDisable");
                    }
                    Send(b, "OnDestroy");
                }
                c.owner.components.Remove(c);
                Forget(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void Forget(Component c)
        {
            c.destroyed = true;
            coroutines.ForEach(co => co.done |= ReferenceEquals(co.owner, c));
            invokes.RemoveAll(i => ReferenceEquals(i.Owner, c));
        }

        /// <summary>Calls the message method of that name, if b has one (private too); with onlyLive, only on started live behaviours.</summary>
        internal static void Send(Behaviour b, string message, bool onlyLive = false)
        {
            if (!onlyLive || (b.started && Live(b)))
            {
                // The result of the call is dropped, so a message method written as an
                // IEnumerator, such as an IEnumerator Start, never runs its body here, while Unity
                // starts it as a coroutine.
                Call(b, message);
            }
        }

        /// <summary>Sends a message to the live, awoken behaviours of go.</summary>
        internal static void SendAll(GameObject go, string message)
        {
            go.components.OfType<Behaviour>().Where(b => b.awoken && Live(b)).ToList().ForEach(b => Send(b, message));
        }

        /// <summary>Calls the parameterless method of that name on target (any visibility, inherited too); exceptions are logged as Unity does.</summary>
        internal static object Call(object target, string name)
        {
            Type type = target.GetType();
            if (!methods.TryGetValue((type, name), out MethodInfo method))
            {
                for (Type t = type; t is not null && method is null; t = t.BaseType)
                {
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                }
                methods[(type, name)] = method;
            }
            try
            {
                return method?.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException);
                return null;
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Step(c);
            return c;
        }

        private static bool Ready(Coroutine c)
        {
            switch (c.wait)
            {
                case Coroutine inner:
                    return inner.done;
                case AsyncOperation operation:
                    return operation.isDone;
                case WaitForSeconds _:
                    return frame >= c.resumeFrame && Time.time >= c.resumeTime;
                default:
                    return frame >= c.resumeFrame;
            }
        }

        private static void Step(Coroutine c)
        {
            try
            {
                c.done = !c.routine.MoveNext();
                c.wait = c.done ? null : c.routine.Current;
                c.resumeFrame = frame + 1;
                c.resumeTime = Time.time + ((c.wait as WaitForSeconds)?.seconds ?? 0);
            }
            catch (Exception e)
            {
                c.done = true;
                Debug.Log(e);
            }
            if (c.done)
            {
                coroutines.Where(w => w.wait == c && !w.done).ToList().ForEach(Step);
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeatRate)
        {
            invokes.Add(new Invocation { Owner = owner, Method = method, At = Time.time + time, Rate = repeatRate });
        }

        internal sealed class Invocation
        {
            public MonoBehaviour Owner;
            public string Method;
            public float At;
            public float Rate;
        }
    }
}
