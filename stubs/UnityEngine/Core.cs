/*
 * Stand-in for Unity's object model (not Unity itself, nothing is rendered): objects that compare
 * equal to null once destroyed, game objects with components and an active state, Instantiate
 * that clones a whole hierarchy and points references inside it at the copies, and transforms
 * with Unity's parent, sibling and position rules (no rotation). RectTransform lays out its rect
 * from its parent's rect by anchors, pivot and sizeDelta, as Unity's UI does.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

/// <summary>Base of every engine object. A destroyed object compares equal to null.</summary>
public class Object
{
    private string ownName;
    internal bool destroyed;

    public virtual string name { get => ownName; set => ownName = value; }

    public static bool operator ==(Object a, Object b)
    {
        bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
        return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
    }
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => o != null;
    public override bool Equals(object other) => ReferenceEquals(this, other);
    public override int GetHashCode() => base.GetHashCode();

    /// <summary>Destroys a game object with its children, or removes one component.</summary>
    public static void Destroy(Object obj)
    {
        if (obj is GameObject go)
        {
            go.transform.SetParent(null, false);
            go.MarkDestroyed();
        }
        else if (obj is Component component && !component.destroyed)
        {
            component.gameObject.components.Remove(component);
            component.destroyed = true;
        }
    }

    public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

    /// <summary>Clones the original's whole game object; references inside the copy point at
    /// the copy, as in Unity. A component original returns the copy's matching component.</summary>
    public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
    {
        GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
        var map = new Dictionary<Object, Object>();
        GameObject copy = source.CloneTree(map);
        foreach (Object clone in map.Values) Remap(clone, map);
        Transform t = copy.transform;
        t.parentTransform = null;
        Vector3 world = source.transform.position;
        t.SetParent(parent, false);
        if (worldPositionStays) t.position = world;
        copy.name = source.name + "(Clone)";
        foreach (Object clone in map.Values)
            if (clone is MonoBehaviour behaviour && behaviour.gameObject.activeInHierarchy) behaviour.RunAwake();
        return (T)map[original];
    }

    /// <summary>Points the copy's references to objects of the cloned tree at their copies;
    /// events are not copied, since their listeners are added at run time.</summary>
    private static void Remap(Object clone, Dictionary<Object, Object> map)
    {
        for (Type type = clone.GetType(); type != typeof(Object); type = type.BaseType)
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                object value = field.GetValue(clone);
                if (value is Object o && map.TryGetValue(o, out Object mapped)) field.SetValue(clone, mapped);
                else if (value is Events.UnityEventBase) field.SetValue(clone, Activator.CreateInstance(value.GetType()));
                else if (value is Array array && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
                {
                    var copy = (Array)array.Clone();
                    for (int i = 0; i < copy.Length; i++)
                        if (copy.GetValue(i) is Object item && map.TryGetValue(item, out Object m)) copy.SetValue(m, i);
                    field.SetValue(clone, copy);
                }
                else if (value is IList list && value.GetType().IsGenericType
                    && typeof(Object).IsAssignableFrom(value.GetType().GetGenericArguments()[0]))
                {
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) copy.Add(item is Object io && map.TryGetValue(io, out Object m) ? m : item);
                    field.SetValue(clone, copy);
                }
            }
    }

    internal Object ShallowCopy() => (Object)MemberwiseClone();
}

/// <summary>A scene object: a name, an active state and its components, the first of which is
/// its Transform (a RectTransform when that type is given to the constructor).</summary>
public sealed class GameObject : Object
{
    internal List<Component> components = new();
    private bool active = true;

    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
        foreach (Type type in components)
            if (type != typeof(RectTransform) && type != typeof(Transform)) AddComponent(type);
    }

    public Transform transform => (Transform)components[0];
    public GameObject gameObject => this;
    public bool activeSelf => active;
    public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public void SetActive(bool value)
    {
        if (active == value) return;
        active = value;
        // Awake waits until the object is first active, as in Unity.
        if (activeInHierarchy)
            foreach (MonoBehaviour behaviour in GetComponentsInChildren<MonoBehaviour>(false)) behaviour.RunAwake();
    }

    private void Attach(Component component)
    {
        component.gameObject = this;
        components.Add(component);
    }

    /// <summary>Adds a component; a MonoBehaviour's Awake runs at once when the object is active.</summary>
    public Component AddComponent(Type type)
    {
        var component = (Component)Activator.CreateInstance(type, true);
        Attach(component);
        if (component is MonoBehaviour behaviour && activeInHierarchy) behaviour.RunAwake();
        return component;
    }
    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
    public T GetComponentInParent<T>(bool includeInactive = false) => transform.GetComponentInParent<T>(includeInactive);

    internal void MarkDestroyed()
    {
        destroyed = true;
        foreach (Component component in components) component.destroyed = true;
        foreach (Transform child in transform.children) child.gameObject.MarkDestroyed();
    }

    /// <summary>Copies this object, its components and its children, recording each copy.</summary>
    internal GameObject CloneTree(Dictionary<Object, Object> map)
    {
        var copy = (GameObject)ShallowCopy();
        map[this] = copy;
        copy.components = new List<Component>();
        foreach (Component component in components)
        {
            var c = (Component)component.ShallowCopy();
            if (c is MonoBehaviour behaviour) behaviour.awoken = false;
            map[component] = c;
            copy.Attach(c);
        }
        copy.transform.children = new List<Transform>();
        foreach (Transform child in transform.children)
        {
            Transform childCopy = child.gameObject.CloneTree(map).transform;
            childCopy.parentTransform = copy.transform;
            copy.transform.children.Add(childCopy);
        }
        return copy;
    }
}

/// <summary>A part of a game object.</summary>
public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }

    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

    /// <summary>This object's and its descendants' components, depth first; inactive objects
    /// are passed over unless asked for.</summary>
    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        var found = new List<T>();
        void Walk(Transform t)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            found.AddRange(t.gameObject.components.OfType<T>());
            foreach (Transform child in t.children.ToArray()) Walk(child);
        }
        Walk(transform);
        return found.ToArray();
    }

    public T GetComponentInParent<T>(bool includeInactive = false) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();

    /// <summary>This object's and its ancestors' components, nearest first.</summary>
    public T[] GetComponentsInParent<T>(bool includeInactive = false)
    {
        var found = new List<T>();
        for (Transform t = transform; t != null; t = t.parent)
            if (includeInactive || t.gameObject.activeInHierarchy) found.AddRange(t.gameObject.components.OfType<T>());
        return found.ToArray();
    }
}

/// <summary>A component that can be switched on and off.</summary>
public class Behaviour : Component
{
    public bool enabled { get; set; } = true;
}

/// <summary>A script component; its Awake runs once, when it is first active.</summary>
public class MonoBehaviour : Behaviour
{
    internal bool awoken;

    internal void RunAwake()
    {
        if (awoken) return;
        awoken = true;
        for (Type type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
        {
            MethodInfo awake = type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
            if (awake == null) continue;
            awake.Invoke(this, null);
            return;
        }
    }
}

/// <summary>Position, scale and place in the hierarchy. Sibling order is draw order: a later
/// sibling is drawn in front.</summary>
public class Transform : Component, IEnumerable
{
    internal Transform parentTransform;
    internal List<Transform> children = new();
    private Vector3 local;

    public Vector3 localScale { get; set; } = Vector3.one;
    public virtual Vector3 localPosition { get => local; set => local = value; }

    public Transform parent { get => parentTransform; set => SetParent(value, true); }

    /// <summary>Moves this under a new parent; with worldPositionStays the world position and
    /// scale are kept, otherwise the local ones.</summary>
    public void SetParent(Transform newParent, bool worldPositionStays = true)
    {
        Vector3 world = position, scale = lossyScale;
        parentTransform?.children.Remove(this);
        parentTransform = newParent;
        newParent?.children.Add(this);
        if (!worldPositionStays) return;
        Vector3 parentScale = newParent?.lossyScale ?? Vector3.one;
        localScale = new Vector3(scale.x / parentScale.x, scale.y / parentScale.y, scale.z / parentScale.z);
        position = world;
    }

    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];
    public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    public int GetSiblingIndex() => parentTransform?.children.IndexOf(this) ?? 0;
    public void SetAsFirstSibling() => SetSiblingIndex(0);
    public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
    public void SetSiblingIndex(int index)
    {
        if (parentTransform == null) return;
        List<Transform> siblings = parentTransform.children;
        siblings.Remove(this);
        siblings.Insert(Math.Clamp(index, 0, siblings.Count), this);
    }

    /// <summary>A descendant by name, with '/' between the levels of a path.</summary>
    public Transform Find(string path)
    {
        Transform at = this;
        foreach (string part in path.Split('/'))
        {
            at = at.children.FirstOrDefault(c => c.name == part);
            if (at == null) return null;
        }
        return at;
    }

    public bool IsChildOf(Transform ancestor)
    {
        for (Transform t = this; t != null; t = t.parentTransform)
            if (t == ancestor) return true;
        return false;
    }

    public Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

    public Vector3 position
    {
        get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
        set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
    }

    public Vector3 TransformPoint(Vector3 point) => parentTransform == null
        ? localPosition + Vector3.Scale(localScale, point)
        : parentTransform.TransformPoint(localPosition + Vector3.Scale(localScale, point));

    public Vector3 InverseTransformPoint(Vector3 world)
    {
        Vector3 p = (parentTransform == null ? world : parentTransform.InverseTransformPoint(world)) - localPosition;
        return new Vector3(p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
    }

    public Vector3 TransformVector(Vector3 vector) => Vector3.Scale(lossyScale, vector);
}

/// <summary>A UI transform. Its anchoredPosition and sizeDelta are kept as set; its rect and
/// local position follow from its parent's rect, as Unity's layout does.</summary>
public sealed class RectTransform : Transform
{
    private float z;

    public Vector2 anchorMin { get; set; } = new(0.5f, 0.5f);
    public Vector2 anchorMax { get; set; } = new(0.5f, 0.5f);
    public Vector2 pivot { get; set; } = new(0.5f, 0.5f);
    public Vector2 sizeDelta { get; set; } = new(100, 100);
    public Vector2 anchoredPosition { get; set; }

    public Vector3 anchoredPosition3D
    {
        get => new(anchoredPosition.x, anchoredPosition.y, z);
        set { anchoredPosition = value; z = value.z; }
    }

    /// <summary>The lower-left corner relative to the anchors.</summary>
    public Vector2 offsetMin
    {
        get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
        set
        {
            Vector2 offset = value - offsetMin;
            sizeDelta -= offset;
            anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
        }
    }

    private Rect ParentRect => parentTransform is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);

    /// <summary>The rect in its own space, the pivot at the origin.</summary>
    public Rect rect
    {
        get
        {
            Rect area = ParentRect;
            float w = area.width * (anchorMax.x - anchorMin.x) + sizeDelta.x;
            float h = area.height * (anchorMax.y - anchorMin.y) + sizeDelta.y;
            return new Rect(-pivot.x * w, -pivot.y * h, w, h);
        }
    }

    /// <summary>The point between the anchors, placed by the pivot, in the parent's space.</summary>
    private Vector2 AnchorPoint
    {
        get
        {
            if (parentTransform is not RectTransform) return Vector2.zero;
            Rect area = ParentRect;
            return new Vector2(area.x + area.width * (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x),
                area.y + area.height * (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y));
        }
    }

    public override Vector3 localPosition
    {
        get { Vector2 p = AnchorPoint + anchoredPosition; return new Vector3(p.x, p.y, z); }
        set { anchoredPosition = (Vector2)value - AnchorPoint; z = value.z; }
    }

    /// <summary>Bottom-left, top-left, top-right and bottom-right, in world space.</summary>
    public void GetWorldCorners(Vector3[] corners)
    {
        Rect r = rect;
        corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
        corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
        corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
        corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
    }
}

/// <summary>An image asset; nothing is drawn.</summary>
public class Sprite : Object { }

/// <summary>A font asset; text width is measured without it.</summary>
public class Font : Object { }

/// <summary>A material asset.</summary>
public class Material : Object { }

/// <summary>A camera; overlay canvases need none.</summary>
public class Camera : Behaviour { }
