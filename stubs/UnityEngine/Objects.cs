// Stand-in for the engine's object model: Object, GameObject, Component, Behaviour,
// MonoBehaviour and Transform. Nothing is rendered; what the scripts rely on works for real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Keeps scene objects in memory and routes lifecycle effects through Host. A GameObject
    /// registers itself, holds its Transform as component 0, and wakes components added after it is
    /// alive. Behaviour.enabled fires OnEnable or OnDisable only once awoken and active in the
    /// hierarchy. A destroyed flag makes an object compare equal to null and drop out of component
    /// and scene lookups.
    /// </summary>
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string objectName = string.Empty;

        public virtual string name { get => objectName; set => objectName = value; }

        static bool IsNull(Object o) => o is null || o.destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object other ? this == other : o is null && destroyed;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static Object FindObjectOfType(Type type) => Host.Scene.Where(go => go.activeInHierarchy)
            .SelectMany(go => go.components).FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            GameObject clone = Host.Clone(source, position, rotation);
            return original is Component ? clone.GetComponent(original.GetType()) : clone;
        }

        public static void Destroy(Object obj) { if (!IsNull(obj)) Host.DestroyLater(obj); }
        public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) Host.DestroyNow(obj); }
        /// <summary>
        /// Only a GameObject is kept, and passing a Component does nothing here, whereas Unity
        /// keeps that component's GameObject and its hierarchy.
        /// </summary>
        public static void DontDestroyOnLoad(Object obj) { if (obj is GameObject go) go.transform.root.gameObject.keepOnLoad = true; }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool activeSelf = true, isPrefab, keepOnLoad, alive;
        public string tag = "Untagged";
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { go = this });
            Host.Register(this);
        }

        public GameObject gameObject => this;
        public Transform transform => (Transform)components[0];
        public Renderer renderer => (Renderer)GetComponent(typeof(Renderer));
        public Rigidbody rigidbody => (Rigidbody)GetComponent(typeof(Rigidbody));
        public AudioSource audio => (AudioSource)GetComponent(typeof(AudioSource));
        public Collider collider => (Collider)GetComponent(typeof(Collider));
        public Camera camera => (Camera)GetComponent(typeof(Camera));
        public GUITexture guiTexture => (GUITexture)GetComponent(typeof(GUITexture));

        public bool activeInHierarchy => activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public bool active { get => activeSelf; set => SetActive(value); }

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            bool before = activeInHierarchy;
            activeSelf = value;
            Host.ActivationChanged(this, before);
        }

        public void SetActiveRecursively(bool value)
        {
            foreach (Transform child in transform.children.ToArray()) child.gameObject.SetActiveRecursively(value);
            SetActive(value);
        }

        /// <summary>
        /// Components named by RequireComponent are not added here, unlike Unity's AddComponent,
        /// which adds them too.
        /// </summary>
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.go = this;
            components.Add(c);
            if (alive) Host.Wake(c);
            return c;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));
        public Component[] GetComponents(Type type) => components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();

        public void SendMessage(string methodName) => Host.Send(this, methodName, false, null);
        public void SendMessage(string methodName, object value) => Host.Send(this, methodName, true, value);

        /// <summary>
        /// The name must match exactly, so a slash-separated path finds nothing here, whereas Unity
        /// follows such a path through the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => Host.Scene.FirstOrDefault(go => go.activeInHierarchy && go.name == name);
        /// <summary>
        /// A tag that was never defined simply finds nothing here, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindWithTag(string tag) => Host.Scene.FirstOrDefault(go => go.activeInHierarchy && go.tag == tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => Host.Scene.Where(go => go.activeInHierarchy && go.tag == tag).ToArray();
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public string tag { get => go.tag; set => go.tag = value; }
        public Renderer renderer => go.renderer;
        public Rigidbody rigidbody => go.rigidbody;
        public AudioSource audio => go.audio;
        public Collider collider => go.collider;
        public Camera camera => go.camera;
        public GUITexture guiTexture => go.guiTexture;
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T GetComponent<T>() where T : Component => go.GetComponent<T>();
        public Component[] GetComponents(Type type) => go.GetComponents(type);
        public void SendMessage(string methodName) => go.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => go.SendMessage(methodName, value);
    }

    public class Behaviour : Component
    {
        [NonSerialized] bool isEnabled = true;
        [NonSerialized] internal bool awoken, started;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (awoken && go.activeInHierarchy) Host.Call(this, value ? "OnEnable" : "OnDisable");
            }
        }

        internal bool Runs => isEnabled && !destroyed && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Host.StartCoroutine(this, routine);
        public Coroutine StartCoroutine_Auto(IEnumerator routine) => Host.StartCoroutine(this, routine);

        public Coroutine StartCoroutine(string methodName)
        {
            object result = Host.Invoke(this, methodName, false, null, out bool found);
            if (!found) Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
            return result as Coroutine;
        }

        public void StopAllCoroutines() => Host.StopCoroutines(this);
        public void Invoke(string methodName, float time) => Host.InvokeLater(this, methodName, time);
    }

    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        [NonSerialized] internal Transform parentTransform;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();

        public Transform parent
        {
            get => parentTransform;
            set
            {
                Vector3 pos = position, scale = lossyScale;
                Quaternion rot = rotation;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = pos;
                rotation = rot;
                Vector3 ps = value == null ? Vector3.one : value.lossyScale;
                localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
            }
        }

        public Transform root => parentTransform == null ? this : parentTransform.root;
        public int childCount => children.Count;
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
        public Transform FindChild(string name) => children.FirstOrDefault(c => c.name == name);

        public Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parentTransform == null ? local : parentTransform.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentTransform != null) p = parentTransform.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(localRotation) * (p - localPosition);
            return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
        }

        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

        public void LookAt(Transform target) => LookAt(target.position);
        public void LookAt(Vector3 point)
        {
            Vector3 dir = point - position;
            if (dir.sqrMagnitude > 1E-10f) rotation = Quaternion.LookRotation(dir);
        }

        public void Rotate(Vector3 euler) => Rotate(euler, Space.Self);
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z), Space.Self);
        public void Rotate(Vector3 euler, Space space)
        {
            Quaternion q = Quaternion.Euler(euler);
            if (space == Space.Self) localRotation = localRotation * q;
            else rotation = q * rotation;
        }

        // The angle is in radians here, as RotateDemoCar's comment says.
        public void RotateAround(Vector3 axis, float angle) => rotation = Quaternion.AngleAxis(angle * Mathf.Rad2Deg, axis) * rotation;
    }
}
