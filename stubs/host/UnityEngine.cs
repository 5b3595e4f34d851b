// Stand-in for the Unity engine: not the engine, only the members the plug-in calls and those the
// host's part needs to create, run and look at it. There is no rendering; a scene is a list of objects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    public string name { get; set; }
    // Destroying a GameObject calls OnDestroy on its behaviours and takes it out of the scene.
    public static void Destroy(Object obj)
    {
        // Only GameObjects are destroyed here, and at once; Unity also destroys components and
        // defers destruction to the end of the frame.
        if (!(obj is GameObject go)) return;
        go.SendMessage("OnDestroy");
        go.transform.parent = null;
        // In this stub, children stay in the scene list, whereas Unity destroys them with their
        // parent.
        GameObject.scene.Remove(go);
    }
    // Copies the object with its components and children; references inside the copy point to the copy.
    public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays)
    {
        var map = new Dictionary<Object, Object>();
        var copy = Copy(original, parent, map);
        foreach (var component in map.Values.OfType<Component>())
            foreach (var field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                if (field.GetValue(component) is Object target && map.TryGetValue(target, out var mapped)) field.SetValue(component, mapped);
        return copy;
    }
    private static GameObject Copy(GameObject original, Transform parent, Dictionary<Object, Object> map)
    {
        var copy = (GameObject)(map[original] = (Object)original.MemberwiseClone());
        GameObject.scene.Add(copy);
        copy.components = original.components.Select(c => (Component)(map[c] = (Object)c.MemberwiseClone())).ToList();
        copy.transform.children = new();
        copy.transform.parent = parent;
        foreach (var child in original.transform.children) Copy(child.gameObject, copy.transform, map);
        return copy;
    }
}

public class GameObject : Object
{
    internal static readonly List<GameObject> scene = new();
    internal List<Component> components = new();
    private bool active = true;
    public int layer;
    public GameObject(string name) { this.name = name; scene.Add(this); AddComponent<Transform>(); }
    public Transform transform => (Transform)components[0];
    public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
    public void SetActive(bool value) => active = value;
    public static GameObject Find(string name) => scene.LastOrDefault(g => g.name == name && g.activeInHierarchy);
    public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
    public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));
    public T GetComponentInChildren<T>(bool includeInactive) where T : Component =>
        GetComponent<T>() ?? transform.children.Select(c => c.gameObject.GetComponentInChildren<T>(includeInactive)).FirstOrDefault(c => c != null);
    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    // A Transform added to a new object, such as a RectTransform, takes the place of its plain one.
    public Component AddComponent(Type type)
    {
        var component = (Component)Activator.CreateInstance(type, true);
        component.gameObject = this;
        if (component is Transform && components.Count > 0) components[0] = component; else components.Add(component);
        if (component is MonoBehaviour) Call(component, "Awake");
        return component;
    }
    // Calls the named method, public or not, on each behaviour, as the engine does for Update and LateUpdate.
    public void SendMessage(string methodName)
    {
        // A component without the method is skipped silently here; by default Unity logs an error
        // when no receiver has it.
        foreach (var component in components.ToList()) Call(component, methodName);
    }
    private static void Call(Component component, string methodName) =>
        component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
}

public class Component : Object
{
    public GameObject gameObject;
    public Transform transform => gameObject.transform;
    public T GetComponentInChildren<T>(bool includeInactive) where T : Component => gameObject.GetComponentInChildren<T>(includeInactive);
}

public class MonoBehaviour : Component { }

// Positions have no rotation: a child's world position is its parent's plus its local one.
public class Transform : Component
{
    internal List<Transform> children = new();
    private Transform parentTransform;
    public Transform parent
    {
        get => parentTransform;
        set { parentTransform?.children.Remove(this); parentTransform = value; value?.children.Add(this); }
    }
    public Vector3 localPosition, localScale = Vector3.one;
    public Vector3 position => parent == null ? localPosition : parent.position + localPosition;
    public Vector3 TransformPoint(Vector3 point) => position + point;
    public Vector3 InverseTransformPoint(Vector3 point) => point - position;
}

public class RectTransform : Transform
{
    public Vector2 anchorMin, anchorMax, pivot, anchoredPosition, sizeDelta;
}

public class Renderer : Component { public bool enabled = true; }

public class LineRenderer : Renderer
{
    private Vector3[] positions = new Vector3[0];
    public Material material;
    public bool useWorldSpace, loop;
    public float startWidth, endWidth;
    public Color startColor, endColor;
    public int positionCount { get => positions.Length; set => Array.Resize(ref positions, value); }
    public void SetPosition(int index, Vector3 position) => positions[index] = position;
    public Vector3 GetPosition(int index) => positions[index];
}

/// <summary>
/// Always gives a new shader, where Unity returns null for a name it cannot find.
/// </summary>
public class Shader : Object { public static Shader Find(string name) => new Shader { name = name }; }
public class Material : Object { public Material(Shader shader) { name = shader.name; } }

/// <summary>
/// Settable here, which the host's part uses to advance the clock; in Unity it is read-only.
/// </summary>
public static class Time { public static float time { get; set; } }

public static class Mathf
{
    public const float PI = (float)Math.PI;
    public static int RoundToInt(float f) => (int)Math.Round(f);
    public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));
    public static float Cos(float f) => MathF.Cos(f);
    public static float Sin(float f) => MathF.Sin(f);
}

public record struct Vector2(float x, float y);

public record struct Vector3(float x, float y, float z)
{
    public static Vector3 zero => new(0f, 0f, 0f);
    public static Vector3 up => new(0f, 1f, 0f);
    public static Vector3 one => new(1f, 1f, 1f);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
}

public record struct Color(float r, float g, float b, float a)
{
    public static Color cyan => new(0f, 1f, 1f, 1f);
    public static Color green => new(0f, 1f, 0f, 1f);
    public static Color red => new(1f, 0f, 0f, 1f);
}

// The UI text component that the HUD's texts use.
public class Text : Component
{
    public string text { get; set; }
    public Color color { get; set; }
}
