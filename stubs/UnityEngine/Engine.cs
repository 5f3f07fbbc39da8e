// Stand-in for the Unity engine's player loop, and the host's handle on it. The host (player/)
// registers the scenes, feeds the mouse and keyboard, and runs the frames. Each frame is a fixed
// 1/60 s and runs without sleeping: Start, Update, coroutines, LateUpdate, OnGUI once for each
// input event and once for Repaint, then the deferred destroys and the level load.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> s_Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static int s_LastBehaviourId;
        internal static string s_PendingLevel;

        private static readonly List<Object> s_ToDestroy = new List<Object>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
        private static readonly Dictionary<Tuple<Type, string>, MethodInfo> s_Messages = new Dictionary<Tuple<Type, string>, MethodInfo>();
        private static readonly List<Event> s_PendingEvents = new List<Event>();
        private static Vector2 s_Mouse = new Vector2(0f, 0f);

        #region Host
        public static void RegisterScene(string name, Action build) { s_Scenes[name] = build; }
        public static void LoadScene(string name) { s_Scenes[name](); }
        public static void DeclareLayer(string name, int layer) { LayerMask.s_Layers[name] = layer; }
        public static void SetDataPath(string path) { Application.dataPath = path; }
        public static void SetScreenSize(int width, int height) { Screen.width = width; Screen.height = height; }

        /// <summary>The live objects, in creation order.</summary>
        public static IEnumerable<GameObject> Objects { get { return s_Objects.Where(o => !o.m_Destroyed); } }

        /// <summary>What the GUI drew in the last Repaint pass.</summary>
        public static IList<GUI.DrawnControl> Drawn { get { return GUI.s_LastDrawn; } }

        // Mouse positions are GUI coordinates: pixels, origin top-left.
        public static void MoveMouse(float x, float y)
        {
            Vector2 to = new Vector2(x, y);
            bool dragging = Input.s_Held.Any(held => held) || s_PendingEvents.Any(e => e.type == EventType.MouseDown);
            s_PendingEvents.Add(new Event(dragging ? EventType.MouseDrag : EventType.MouseMove, to) { m_Delta = to - s_Mouse });
            s_Mouse = to;
        }
        public static void PressButton(int button) { s_PendingEvents.Add(new Event(EventType.MouseDown, s_Mouse) { m_Button = button }); }
        public static void ReleaseButton(int button) { s_PendingEvents.Add(new Event(EventType.MouseUp, s_Mouse) { m_Button = button }); }
        public static void ScrollWheel(float delta) { s_PendingEvents.Add(new Event(EventType.ScrollWheel, s_Mouse) { m_Delta = new Vector2(0f, delta) }); }
        /// <summary>A typed character; '\b' is Backspace and '\n' is Return.</summary>
        public static void TypeCharacter(char character) { s_PendingEvents.Add(new Event(EventType.KeyDown, s_Mouse) { m_Character = character }); }

        public static void Frame()
        {
            Time.frameCount++;
            Time.deltaTime = 1f / 60f;
            Time.time += Time.deltaTime;
            List<Event> events = ApplyInput();

            List<MonoBehaviour> behaviours = s_Behaviours.ToList();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (IsLive(behaviour) && !behaviour.m_Started)
                {
                    behaviour.m_Started = true;
                    Send(behaviour, "Start");
                }
            }
            foreach (MonoBehaviour behaviour in behaviours) if (IsLive(behaviour) && behaviour.m_Started) Send(behaviour, "Update");
            RunCoroutines();
            foreach (MonoBehaviour behaviour in behaviours) if (IsLive(behaviour) && behaviour.m_Started) Send(behaviour, "LateUpdate");

            events.Add(new Event(EventType.Repaint, s_Mouse));
            foreach (Event e in events)
            {
                GUI.BeginPass(e);
                foreach (MonoBehaviour behaviour in behaviours)
                {
                    if (!IsLive(behaviour) || !behaviour.m_Started || Message(behaviour.GetType(), "OnGUI") == null) continue;
                    GUI.BeginOnGUI(behaviour.m_Id);
                    Send(behaviour, "OnGUI");
                    GUI.EndOnGUI();
                }
                GUI.EndPass();
            }

            ProcessDestroys();
            if (s_PendingLevel != null)
            {
                string level = s_PendingLevel;
                s_PendingLevel = null;
                foreach (GameObject root in Objects.Where(o => o.transform.parent == null && !o.m_DontDestroyOnLoad).ToList()) Destroy(root);
                ProcessDestroys();
                LoadScene(level);
            }
        }

        private static List<Event> ApplyInput()
        {
            Vector3 before = Input.s_Position;
            for (int b = 0; b < 3; b++) Input.s_Down[b] = Input.s_Up[b] = false;
            Input.s_Wheel = 0f;
            foreach (Event e in s_PendingEvents)
            {
                Input.s_Position = new Vector3(e.m_Mouse.x, Screen.height - 1 - e.m_Mouse.y, 0f);
                if (e.type == EventType.MouseDown) Input.s_Down[e.m_Button] = Input.s_Held[e.m_Button] = true;
                if (e.type == EventType.MouseUp)
                {
                    Input.s_Up[e.m_Button] = true;
                    Input.s_Held[e.m_Button] = false;
                }
                if (e.type == EventType.ScrollWheel) Input.s_Wheel += e.m_Delta.y;
            }
            Input.s_Delta = new Vector2(Input.s_Position.x - before.x, Input.s_Position.y - before.y);
            List<Event> events = s_PendingEvents.ToList();
            s_PendingEvents.Clear();
            return events;
        }
        #endregion

        #region Objects
        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            GameObject copy = CloneHierarchy(source, null);
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            AwakeHierarchy(copy);
            return original is GameObject ? (Object)copy : copy.m_Components[source.m_Components.IndexOf((Component)original)];
        }

        private static GameObject CloneHierarchy(GameObject source, Transform parent)
        {
            // Each copy keeps its source's name, the root included, while Unity's Instantiate
            // appends "(Clone)" to the root copy's name.
            GameObject copy = new GameObject(source.name) { layer = source.layer };
            copy.m_ActiveSelf = source.m_ActiveSelf;
            copy.transform.CopyLocal(source.transform, parent);
            foreach (Component component in source.m_Components.Where(c => !(c is Transform) && !c.m_Destroyed)) copy.Attach(CloneComponent(component));
            foreach (Transform child in source.transform.m_Children.ToList()) CloneHierarchy(child.gameObject, copy.transform);
            return copy;
        }

        // A script gets a new instance with only its serialized fields copied (public, or marked
        // [SerializeField]); an engine component is copied whole.
        private static Component CloneComponent(Component component)
        {
            Component copy;
            if (component is MonoBehaviour)
            {
                copy = (Component)Activator.CreateInstance(component.GetType(), true);
                for (Type type = component.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    // Unity also skips public fields marked [NonSerialized], copies serializable
                    // plain classes by value, and points references into the cloned hierarchy at
                    // the copies. Here each matching field's value is copied as it is, so
                    // reference-type values stay shared with the original and still point into the
                    // source hierarchy.
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if ((field.IsPublic || field.IsDefined(typeof(SerializeField), false))) field.SetValue(copy, field.GetValue(component));
                }
            }
            else
            {
                copy = (Component)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(component, null);
            }
            return copy;
        }

        internal static void Awake(Component component)
        {
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour == null || behaviour.m_Awoken) return;
            behaviour.m_Awoken = true;
            Send(behaviour, "Awake");
        }

        internal static void AwakeHierarchy(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component component in go.m_Components.ToList()) Awake(component);
            foreach (Transform child in go.transform.m_Children.ToList()) AwakeHierarchy(child.gameObject);
        }

        internal static void Destroy(Object obj)
        {
            if (obj != null && !s_ToDestroy.Contains(obj)) s_ToDestroy.Add(obj);
        }

        private static void ProcessDestroys()
        {
            while (s_ToDestroy.Count > 0)
            {
                Object obj = s_ToDestroy[0];
                s_ToDestroy.RemoveAt(0);
                if (obj.m_Destroyed) continue;
                GameObject go = obj as GameObject;
                if (go == null)
                {
                    DestroyComponent((Component)obj);
                    continue;
                }
                List<GameObject> hierarchy = new List<GameObject>();
                CollectHierarchy(go, hierarchy);
                foreach (GameObject item in hierarchy) foreach (Component component in item.m_Components.ToList()) DestroyComponent(component);
                foreach (GameObject item in hierarchy)
                {
                    item.m_Destroyed = true;
                    s_Objects.Remove(item);
                }
                go.transform.Detach();
            }
        }

        private static void CollectHierarchy(GameObject go, List<GameObject> hierarchy)
        {
            hierarchy.Add(go);
            foreach (Transform child in go.transform.m_Children) CollectHierarchy(child.gameObject, hierarchy);
        }

        private static void DestroyComponent(Component component)
        {
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null && behaviour.m_Awoken) Send(behaviour, "OnDestroy");
            component.m_Destroyed = true;
            component.gameObject.m_Components.Remove(component);
            if (behaviour != null) s_Behaviours.Remove(behaviour);
            StopCoroutines(component);
        }
        #endregion

        #region Messages
        internal static bool IsLive(MonoBehaviour behaviour)
        {
            return !behaviour.m_Destroyed && behaviour.m_Awoken && behaviour.enabled && behaviour.gameObject.activeInHierarchy;
        }

        private static MethodInfo Message(Type type, string name)
        {
            Tuple<Type, string> key = Tuple.Create(type, name);
            MethodInfo method;
            if (!s_Messages.TryGetValue(key, out method))
            {
                method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                s_Messages[key] = method;
            }
            return method;
        }

        // As in Unity, an exception in a message is logged and the frame goes on.
        internal static void Send(MonoBehaviour behaviour, string name)
        {
            MethodInfo method = Message(behaviour.GetType(), name);
            if (method == null) return;
            try
            {
                method.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { m_Owner = owner, m_Routine = routine };
            if (Step(coroutine)) s_Coroutines.Add(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(Component owner)
        {
            s_Coroutines.RemoveAll(c => c.m_Owner == owner);
        }

        private static bool Step(Coroutine coroutine)
        {
            try
            {
                if (!coroutine.m_Routine.MoveNext()) return false;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
            WaitForSeconds wait = coroutine.m_Routine.Current as WaitForSeconds;
            coroutine.m_ResumeFrame = Time.frameCount + 1;
            coroutine.m_ResumeTime = Time.time + (wait != null ? wait.m_Seconds : 0f);
            return true;
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine coroutine in s_Coroutines.ToList())
            {
                if (!coroutine.m_Owner.gameObject.activeInHierarchy) s_Coroutines.Remove(coroutine);
                else if (Time.frameCount >= coroutine.m_ResumeFrame && Time.time >= coroutine.m_ResumeTime && !Step(coroutine)) s_Coroutines.Remove(coroutine);
            }
        }
        #endregion
    }

    public static class Input
    {
        internal static Vector3 s_Position;
        internal static Vector2 s_Delta;
        internal static float s_Wheel;
        internal static readonly bool[] s_Held = new bool[3], s_Down = new bool[3], s_Up = new bool[3];

        /// <summary>Pixels, origin bottom-left.</summary>
        public static Vector3 mousePosition { get { return s_Position; } }
        public static bool GetMouseButton(int button) { return s_Held[button]; }
        public static bool GetMouseButtonDown(int button) { return s_Down[button]; }
        public static bool GetMouseButtonUp(int button) { return s_Up[button]; }

        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Mouse X": return s_Delta.x * 0.1f;
                case "Mouse Y": return s_Delta.y * 0.1f;
                case "Mouse ScrollWheel": return s_Wheel;
                // An axis name other than these three gives 0 here, while Unity throws an
                // ArgumentException for an axis that is not set up.
                default: return 0f;
            }
        }
    }
}
