// Plain stand-in for the Unity engine, which no registry serves: only the members that src/ and
// example/ call, with real vector and rotation math and no physics or rendering.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
    public static Vector3 operator /(Vector3 a, float f) => new Vector3(a.x / f, a.y / f, a.z / f);
    public static float Distance(Vector3 a, Vector3 b) { Vector3 v = a - b; return MathF.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z); }
    public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
}

public struct Quaternion
{
    public float x, y, z, w;
    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    public static Quaternion identity => new Quaternion(0, 0, 0, 1);
    public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);
    public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
        a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        Quaternion r = q * new Quaternion(v.x, v.y, v.z, 0) * Inverse(q);
        return new Vector3(r.x, r.y, r.z);
    }
    // Turns by z degrees about the forward axis, then x about the right axis, then y about the up axis.
    public static Quaternion Euler(float x, float y, float z) => Turn(0, 1, 0, y) * Turn(1, 0, 0, x) * Turn(0, 0, 1, z);
    static Quaternion Turn(float ax, float ay, float az, float degrees)
    {
        float s = MathF.Sin(degrees * MathF.PI / 360);
        return new Quaternion(ax * s, ay * s, az * s, MathF.Cos(degrees * MathF.PI / 360));
    }
}

public static class Mathf
{
    public const float PI = MathF.PI;
    public static float Atan2(float y, float x) => MathF.Atan2(y, x);
    public static float Cos(float f) => MathF.Cos(f);
    public static float Sin(float f) => MathF.Sin(f);
}

public static class Time
{
    /// <summary>
    /// A writable field moved only by code that adds to it, while Unity's Time.time is read-only
    /// and advanced by the engine.
    /// </summary>
    public static float time;
    public static float fixedDeltaTime = 0.02f;
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
}

public class Object
{
    /// <summary>
    /// Unity copies the whole object with its components and field values; the clone here holds
    /// only a new T with default fields.
    /// </summary>
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Component, new()
    {
        GameObject clone = new GameObject(original.gameObject.name + "(Clone)");
        (clone.transform.position, clone.transform.rotation) = (position, rotation);
        return clone.AddComponent<T>();
    }
}

public class GameObject : Object
{
    internal static readonly List<GameObject> scene = new();
    internal readonly List<Component> components = new();
    public string name;
    /// <summary>
    /// An unset tag is null here, not Unity's Untagged, and a tag no object has gives null even
    /// where Unity would throw for an undefined tag.
    /// </summary>
    public string tag;
    public Transform transform;

    public GameObject(string name)
    {
        this.name = name;
        transform = AddComponent<Transform>();
        scene.Add(this);
    }

    public static GameObject Find(string name) => scene.FirstOrDefault(g => g.name == name);
    public static GameObject FindGameObjectWithTag(string tag) => scene.FirstOrDefault(g => g.tag == tag);

    public T AddComponent<T>() where T : Component, new()
    {
        T component = new T { gameObject = this };
        components.Add(component);
        return component;
    }

    // Calls the named method, public or private, on each component that has it, as the engine does.
    public void SendMessage(string methodName)
    {
        foreach (Component c in components)
            c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, null);
    }
}

public class Component : Object
{
    public GameObject gameObject;
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.components.OfType<T>().FirstOrDefault();
}

public class Transform : Component
{
    readonly List<Transform> children = new();
    public Vector3 position;
    public Quaternion rotation = Quaternion.identity;
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];
    /// <summary>
    /// Only records the child: its position does not follow the parent's, unlike a Unity transform.
    /// </summary>
    public void SetParent(Transform parent) => parent.children.Add(this);
    public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;
}

public class MonoBehaviour : Component { }

public class Rigidbody : Component
{
    public Vector3 velocity;
}

public class WheelCollider : Component
{
    public float steerAngle;
    public float motorTorque;
    public void GetWorldPose(out Vector3 pos, out Quaternion quat)
    {
        pos = transform.position;
        quat = transform.rotation * Quaternion.Euler(0, steerAngle, 0);
    }
}
