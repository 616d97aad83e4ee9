// A plain stand-in for the Unity engine, which can't be had here: its objects, scene and player
// loop, driven by a host one frame at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>The host's side: the scene's objects, the scenes it can build, and one frame.</summary>
    public static class Engine
    {
        public static readonly List<GameObject> objects = new List<GameObject>();
        /// <summary>Gives the builder of a scene by its name, or null for a scene that isn't there.</summary>
        public static Func<string, Action> scenes = name => null;

        internal static readonly List<Object> destroying = new List<Object>();
        internal static readonly List<AudioSource> sounds = new List<AudioSource>();
        static readonly List<(MonoBehaviour owner, IEnumerator routine, float at)> routines =
            new List<(MonoBehaviour, IEnumerator, float)>();
        static float time, physicsTime;

        /// <summary>Takes an object and its children out of the scene, as a prefab: it never runs.</summary>
        public static GameObject Prefab(GameObject prefab)
        {
            objects.Remove(prefab);
            foreach (var child in prefab.transform.children) Prefab(child.gameObject);
            return prefab;
        }

        public static void Frame(float seconds)
        {
            Time.deltaTime = seconds * Time.timeScale;
            time += Time.deltaTime;
            StartAll();
            for (physicsTime += Time.deltaTime; physicsTime >= Time.fixedDeltaTime; physicsTime -= Time.fixedDeltaTime)
            {
                Send("FixedUpdate");
                Collider2D.Step();
            }
            StartAll();
            Send("Update");
            // Routines here end only when their object is destroyed; in Unity, a coroutine also
            // stops when its GameObject is deactivated.
            foreach (var routine in routines.ToArray())
                if (routine.at <= time && routines.Remove(routine) && !routine.owner.destroyed)
                    Run(routine.owner, routine.routine);

            foreach (var sound in sounds)
                Console.WriteLine(FormattableString.Invariant(
                    $"sound {sound.gameObject.name} volume {sound.volume:0.##} pitch {sound.pitch:0.##}"));
            sounds.Clear();
            foreach (var destroyed in destroying)
            {
                if (destroyed is GameObject gameObject) Kill(gameObject);
                else if (destroyed is Component component && component.gameObject.components.Remove(component))
                    component.destroyed = true;
            }
            destroying.Clear();
            Input.EndFrame();
            Application.EndFrame();
            SceneManager.EndFrame();
        }

        internal static void Kill(GameObject gameObject)
        {
            gameObject.destroyed = true;
            objects.Remove(gameObject);
            foreach (var component in gameObject.components) component.destroyed = true;
            foreach (var child in gameObject.transform.children) Kill(child.gameObject);
        }

        internal static void Run(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine.MoveNext())
                routines.Add((owner, routine, time + ((routine.Current as WaitForSeconds)?.seconds ?? 0)));
        }

        static IEnumerable<MonoBehaviour> Behaviours()
        {
            foreach (var gameObject in objects.ToArray())
                foreach (var component in gameObject.components.ToArray())
                    if (component is MonoBehaviour behaviour && gameObject.activeInHierarchy)
                        yield return behaviour;
        }

        /// <summary>
        /// Only Start is sent on a script's first active frame; this stub never sends Awake or
        /// OnEnable, which Unity calls before Start.
        /// </summary>
        static void StartAll()
        {
            foreach (var behaviour in Behaviours())
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    Call(behaviour, "Start", null);
                }
        }

        static void Send(string message)
        {
            foreach (var behaviour in Behaviours())
                if (behaviour.started) Call(behaviour, message, null);
        }

        /// <summary>Sends a message to every script of an object, finding its methods by name as Unity does.</summary>
        internal static void Send(GameObject gameObject, string message, object argument)
        {
            foreach (var component in gameObject.components.ToArray())
                if (component is MonoBehaviour behaviour) Call(behaviour, message, argument);
        }

        static void Call(MonoBehaviour behaviour, string message, object argument)
        {
            var method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            method?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null,
                method.GetParameters().Length == 0 ? null : new[] { argument }, null);
        }

        internal static T Copy<T>(T original, Vector3? position, Quaternion rotation) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            var copy = Clone(original as GameObject ?? (original as Component).gameObject, map);
            if (position.HasValue)
            {
                copy.transform.position = position.Value;
                copy.transform.rotation = rotation;
            }
            // Fields that point inside the copied object point at the copy, as in Unity.
            foreach (var pair in map)
                if (pair.Key is Component && !(pair.Key is Transform))
                    for (var type = pair.Key.GetType(); type != typeof(MonoBehaviour) && type != typeof(Component); type = type.BaseType)
                        foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public
                                                             | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            var value = field.GetValue(pair.Key);
                            field.SetValue(pair.Value, value is Object inside && map.TryGetValue(inside, out var mapped) ? mapped : value);
                        }
            if (copy.GetComponent<AudioSource>() is AudioSource sound) sounds.Add(sound);
            return (T)map[original];
        }

        static GameObject Clone(GameObject source, Dictionary<Object, Object> map)
        {
            // A copy keeps the source's name unchanged, whereas Unity's Instantiate adds "(Clone)"
            // to it.
            var copy = new GameObject(source.name) { tag = source.tag, active = source.active };
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (var component in source.components)
                if (!(component is Transform)) map[component] = copy.AddComponent(component.GetType());
            foreach (var child in source.transform.children)
                Clone(child.gameObject, map).transform.SetParent(copy.transform);
            return copy;
        }
    }

    public class Object
    {
        public string name;
        internal bool destroyed;

        /// <summary>A destroyed object compares equal to null, as in Unity.</summary>
        public static bool operator ==(Object a, Object b) => (a is null || a.destroyed) && (b is null || b.destroyed) || ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj) => Engine.destroying.Add(obj);
        public static T Instantiate<T>(T original) where T : Object => Engine.Copy(original, null, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Engine.Copy(original, position, rotation);
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;

        /// <summary>Made in the current scene, as in Unity.</summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = (Transform)AddComponent(typeof(Transform));
            foreach (var type in components) AddComponent(type);
            Engine.objects.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => active = value;
        public bool CompareTag(string tag) => this.tag == tag;

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (var component in components)
                if (component is T found) return found;
            return default;
        }

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) =>
            Engine.objects.Find(gameObject => gameObject.tag == tag && gameObject.activeInHierarchy);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);
    }

    /// <summary>A 2D transform: children keep their local offset, turned with their parent's rotation about z.</summary>
    public class Transform : Component
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Transform parent { get; private set; }
        internal readonly List<Transform> children = new List<Transform>();

        float angle => (parent is null ? 0 : parent.angle) + localRotation.eulerAngles.z;

        /// <summary>
        /// The parent's scale is ignored here: a child's position is its parent's position plus the
        /// turned local offset, whereas Unity also scales that offset by the parent's localScale.
        /// </summary>
        public Vector3 position
        {
            get => parent is null ? localPosition : parent.position + Turn(localPosition, parent.angle);
            set => localPosition = parent is null ? value : Turn(value - parent.position, -parent.angle);
        }

        public Quaternion rotation
        {
            get => parent is null ? localRotation : Quaternion.Euler(0, 0, angle);
            set => localRotation = parent is null ? value : Quaternion.Euler(0, 0, value.eulerAngles.z - parent.angle);
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value.x, value.y, value.z);
        }

        public Transform GetChild(int index) => children[index];

        /// <summary>Keeps the local offset, as Unity's SetParent(parent, false) does.</summary>
        public void SetParent(Transform parent)
        {
            this.parent = parent;
            parent.children.Add(this);
        }

        static Vector3 Turn(Vector3 v, float degrees)
        {
            double radians = degrees * Math.PI / 180, cos = Math.Cos(radians), sin = Math.Sin(radians);
            return new Vector3((float)(v.x * cos - v.y * sin), (float)(v.x * sin + v.y * cos), v.z);
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        /// <summary>Runs to the first yield; the rest follows in the frames after, while the object lives.</summary>
        public void StartCoroutine(IEnumerator routine) => Engine.Run(this, routine);
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class SerializeField : Attribute { }
    public class HideInInspector : Attribute { }
    public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
}
