// Stand-in for Unity 4's object model: Object, GameObject, Component, Transform, Behaviour and
// MonoBehaviour, coroutines, Time, Application, Debug, LayerMask, Screen and RenderSettings.
// It draws nothing; the frame loop that calls the scripts' messages is in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public class Object
    {
        internal bool m_Destroyed;
        private string m_Name = string.Empty;

        public virtual string name { get { return m_Name; } set { m_Name = value; } }

        private static bool IsNull(Object o) { return (object)o == null || o.m_Destroyed; }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return (an || bn) ? (an && bn) : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return ReferenceEquals(this, other) || (other == null && m_Destroyed); }
        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
        public override string ToString() { return name; }

        public static Object Instantiate(Object original) { return Engine.Clone(original, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Engine.Clone(original, position, rotation); }
        public static void Destroy(Object obj) { Engine.Destroy(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
            if (go != null) go.transform.root.gameObject.m_DontDestroyOnLoad = true;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_DontDestroyOnLoad;
        private readonly Transform m_Transform;

        public GameObject(string name)
        {
            this.name = name;
            m_Transform = new Transform();
            Attach(m_Transform);
            Engine.s_Objects.Add(this);
        }

        public Transform transform { get { return m_Transform; } }
        public int layer { get; set; }
        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy { get { return m_ActiveSelf && (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            if (value) Engine.AwakeHierarchy(this);
        }

        public T AddComponent<T>() where T : Component
        {
            T component = (T)Activator.CreateInstance(typeof(T), true);
            Attach(component);
            if (activeInHierarchy) Engine.Awake(component);
            return component;
        }

        internal void Attach(Component component)
        {
            component.m_GameObject = this;
            m_Components.Add(component);
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null)
            {
                behaviour.m_Id = ++Engine.s_LastBehaviourId;
                Engine.s_Behaviours.Add(behaviour);
            }
        }

        public T GetComponent<T>() where T : Component
        {
            return m_Components.OfType<T>().FirstOrDefault(c => !c.m_Destroyed);
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.transform; } }
        public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }

        public T GetComponent<T>() where T : Component { return m_GameObject.GetComponent<T>(); }
    }

    public class Behaviour : Component
    {
        private bool m_Enabled = true;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_Started;
        internal int m_Id;

        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
        public void StopAllCoroutines() { Engine.StopCoroutines(this); }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal int m_ResumeFrame;
        internal float m_ResumeTime;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public class Transform : Component
    {
        private Vector3 m_LocalPosition = Vector3.zero, m_LocalScale = Vector3.one, m_LocalEulerAngles = Vector3.zero;
        private Quaternion m_LocalRotation = Quaternion.identity;
        private Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
        public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; m_LocalEulerAngles = value.eulerAngles; } }
        public Vector3 localEulerAngles { get { return m_LocalEulerAngles; } set { m_LocalEulerAngles = value; m_LocalRotation = Quaternion.Euler(value); } }

        public Vector3 position
        {
            get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
            set { m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }

        internal Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        internal Vector3 lossyScale { get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); } }

        internal Transform root { get { return m_Parent == null ? this : m_Parent.root; } }

        // As in Unity 4, a new parent keeps the world position, rotation and scale.
        public Transform parent
        {
            get { return m_Parent; }
            set
            {
                Vector3 worldPosition = position, worldScale = lossyScale;
                Quaternion worldRotation = rotation;
                if (m_Parent != null) m_Parent.m_Children.Remove(this);
                m_Parent = value;
                if (m_Parent != null) m_Parent.m_Children.Add(this);
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = m_Parent == null ? Vector3.one : m_Parent.lossyScale;
                m_LocalScale = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
            }
        }

        public int childCount { get { return m_Children.Count; } }
        public Transform GetChild(int index) { return m_Children[index]; }

        public Transform Find(string name)
        {
            Transform current = this;
            foreach (string part in name.Split('/'))
            {
                current = current.m_Children.FirstOrDefault(child => child.name == part);
                if (current == null) return null;
            }
            return current;
        }

        // Used by Instantiate: links a cloned transform under its cloned parent with the same local values.
        internal void CopyLocal(Transform source, Transform parent)
        {
            m_LocalPosition = source.m_LocalPosition;
            m_LocalRotation = source.m_LocalRotation;
            m_LocalEulerAngles = source.m_LocalEulerAngles;
            m_LocalScale = source.m_LocalScale;
            m_Parent = parent;
            if (parent != null) parent.m_Children.Add(this);
        }

        internal void Detach()
        {
            if (m_Parent != null) m_Parent.m_Children.Remove(this);
            m_Parent = null;
        }

        internal Vector3 TransformPoint(Vector3 point)
        {
            Vector3 local = m_LocalRotation * Vector3.Scale(m_LocalScale, point) + m_LocalPosition;
            return m_Parent == null ? local : m_Parent.TransformPoint(local);
        }

        internal Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 inParent = (m_Parent == null ? point : m_Parent.InverseTransformPoint(point)) - m_LocalPosition;
            Vector3 unrotated = Quaternion.Inverse(m_LocalRotation) * inParent;
            return new Vector3(unrotated.x / m_LocalScale.x, unrotated.y / m_LocalScale.y, unrotated.z / m_LocalScale.z);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Application
    {
        internal static bool s_CancelQuit;

        public static string dataPath { get; internal set; }
        /// <summary>
        /// Fixed at false, while Unity gives true when the game runs inside the editor.
        /// </summary>
        public static bool isEditor { get { return false; } }

        public static void LoadLevel(string name) { Engine.s_PendingLevel = name; }
        public static void CancelQuit() { s_CancelQuit = true; }

        public static void Quit()
        {
            s_CancelQuit = false;
            foreach (MonoBehaviour behaviour in Engine.s_Behaviours.ToList())
                if (Engine.IsLive(behaviour)) Engine.Send(behaviour, "OnApplicationQuit");
            if (!s_CancelQuit) Environment.Exit(0);
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: {0}", message); }
        public static void LogError(object message) { Console.WriteLine("Error: {0}", message); }
        public static void LogException(Exception exception) { Console.WriteLine("Exception: {0}", exception); }
        /// <summary>
        /// Draws nothing; Unity shows the ray in the editor's Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    public static class LayerMask
    {
        internal static readonly Dictionary<string, int> s_Layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }
        };

        /// <summary>
        /// Only the five built-in names in s_Layers resolve and any other name gives -1, while
        /// Unity also finds the layers named in the project's settings.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            int layer;
            return s_Layers.TryGetValue(layerName, out layer) ? layer : -1;
        }
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1024;
        public static int height { get; internal set; } = 768;
        /// <summary>
        /// Only stored: the cursor is neither hidden nor locked, as Unity does when this is set
        /// true.
        /// </summary>
        public static bool lockCursor { get; set; }
    }

    public static class RenderSettings
    {
        /// <summary>
        /// Only stored; nothing is lit by it, unlike Unity's ambient light for the scene.
        /// </summary>
        public static Color ambientLight { get; set; }
    }
}
