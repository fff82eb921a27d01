// A plain stand-in for the Unity engine, the host of src/: only the members that the scripts and the host's
// part (example/) call, with boxes for physics and Frames for the player loop. Not Unity's code.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using static System.MathF;

namespace UnityEngine {
  public struct Vector3 {
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public float this[int i] => i == 0 ? x : i == 1 ? y : z;
    public static Vector3 up => new(0, 1, 0);
    public static Vector3 forward => new(0, 0, 1);
    public float magnitude => Sqrt(x * x + y * y + z * z);
    /// <summary>
    /// A zero vector gives NaN components here, whereas Unity returns the zero vector for tiny
    /// magnitudes.
    /// </summary>
    public Vector3 normalized => this * (1 / magnitude);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float f) => new(a.x * f, a.y * f, a.z * f);
    public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-5f;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
    public override bool Equals(object o) => o is Vector3 v && this == v;
    /// <summary>
    /// Every vector hashes to 0 here; in Unity the hash depends on the components.
    /// </summary>
    public override int GetHashCode() => 0;
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
  }

  public struct Quaternion {
    public float x, y, z, w;
    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    public static Quaternion identity => new(0, 0, 0, 1);
    public static Quaternion operator *(Quaternion a, Quaternion b) => new(
      a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y, a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
      a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w, a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
    public static Vector3 operator *(Quaternion q, Vector3 v) {
      Quaternion r = q * new Quaternion(v.x, v.y, v.z, 0) * Inverse(q);
      return new Vector3(r.x, r.y, r.z);
    }
    public static Quaternion Inverse(Quaternion q) => new(-q.x, -q.y, -q.z, q.w);
    public static Quaternion AngleAxis(float angle, Vector3 axis) {
      float half = angle * PI / 360;
      Vector3 v = axis.normalized * Sin(half);
      return new Quaternion(v.x, v.y, v.z, Cos(half));
    }
    // Turns about z, then x, then y, as Unity does
    public static Quaternion Euler(float x, float y, float z) =>
      AngleAxis(y, Vector3.up) * AngleAxis(x, new Vector3(1, 0, 0)) * AngleAxis(z, Vector3.forward);
  }

  public struct Ray {
    public Vector3 origin, direction;
    public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    public Vector3 GetPoint(float distance) => origin + direction * distance;
  }

  public struct RaycastHit { public Collider collider; }

  public static class Mathf {
    public static float Floor(float f) => System.MathF.Floor(f);
    public static float Min(float a, float b) => System.MathF.Min(a, b);
    public static float Max(float a, float b) => System.MathF.Max(a, b);
  }

  public static class Random {
    static System.Random random = new();
    /// <summary>
    /// Never returns max here, while Unity's float Range can return max.
    /// </summary>
    public static float Range(float min, float max) => min + (float) random.NextDouble() * (max - min);
  }

  public static class Debug { public static void Log(object message) => System.Console.WriteLine(message); }
  public static class Time { public static float time, deltaTime; }
  public static class Screen { public static bool lockCursor, showCursor = true; }
  public enum CursorMode { Auto }
  public enum KeyCode { B, E, Delete, UpArrow, DownArrow, LeftArrow, RightArrow, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Mouse0 }

  public static class Input {
    public static HashSet<KeyCode> down = new();
    public static bool GetKeyDown(KeyCode key) => down.Contains(key);
  }

  public static class Application {
    public static Dictionary<int, System.Action> levels = new();
    public static int? pending;
    public static void LoadLevel(int level) => pending = level;
  }

  public class Object {
    public string name;
    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
      // Only a GameObject can be copied here, and references between copied components stay shared
      // rather than being remapped into the copy as Unity does.
      GameObject copy = ((GameObject) original).Copy(null);
      copy.name += "(Clone)";
      copy.transform.position = position;
      copy.transform.rotation = rotation;
      return copy;
    }
    /// <summary>
    /// Only a whole GameObject can be destroyed here, at the end of the current Step; Unity also
    /// accepts a single component.
    /// </summary>
    public static void Destroy(Object o) => Frames.destroyed.Add((GameObject) o);
  }

  public class Component : Object {
    public GameObject gameObject;
    public Transform transform => gameObject.transform;
    public string tag { get => gameObject.tag; set => gameObject.tag = value; }
    public Component Clone(GameObject owner) {
      Component c = (Component) MemberwiseClone();
      c.gameObject = owner;
      return c;
    }
  }

  public class Behaviour : Component { }

  public class MonoBehaviour : Behaviour {
    public void Invoke(string method, float time) => Frames.invokes.Add((this, method, Time.time + time));
  }

  public class GameObject : Object {
    public static List<GameObject> all = new();
    public string tag = "Untagged";
    public bool activeSelf = true;
    public List<Component> components = new();
    public Transform transform;
    public GameObject(string name) { this.name = name; transform = AddComponent<Transform>(); all.Add(this); }
    public T AddComponent<T>() where T : Component, new() {
      // No Awake or OnEnable runs here, and a script's first call is Start on the next Step; Unity
      // calls Awake at once on an active object.
      T c = new T { gameObject = this };
      components.Add(c);
      return c;
    }
    public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
    /// <summary>
    /// Only sets the flag; Unity also sends OnEnable and OnDisable.
    /// </summary>
    public void SetActive(bool value) => activeSelf = value;
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    // Itself and its descendants, active ones only unless asked
    public IEnumerable<GameObject> Tree(bool inactive = false) => activeSelf || inactive
      ? transform.children.SelectMany(c => c.gameObject.Tree(inactive)).Prepend(this) : Enumerable.Empty<GameObject>();
    public T[] GetComponentsInChildren<T>() => Tree().SelectMany(g => g.components.OfType<T>()).ToArray();
    public static List<T> InPlay<T>() => all.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToList();
    public static GameObject Find(string name) => all.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
    public GameObject Copy(Transform parent) {
      GameObject g = new GameObject(name) { tag = tag, activeSelf = activeSelf };
      g.transform.parent = parent;
      parent?.children.Add(g.transform);
      g.transform.localPosition = transform.localPosition;
      g.transform.localRotation = transform.localRotation;
      foreach (Component c in components) if (c != transform) g.components.Add(c.Clone(g));
      foreach (Transform child in transform.children) child.gameObject.Copy(g.transform);
      return g;
    }
  }

  public class Transform : Component {
    public Transform parent;
    public List<Transform> children = new();
    public Vector3 localPosition;
    public Quaternion localRotation = Quaternion.identity;
    public Vector3 position {
      get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
      set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
    }
    public Quaternion rotation {
      get => parent == null ? localRotation : parent.rotation * localRotation;
      set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
    }
    public Vector3 forward => rotation * Vector3.forward;
    public Transform root => parent == null ? this : parent.root;
    public int childCount => children.Count;
    public Transform GetChild(int i) => children[i];
    /// <summary>
    /// Matches direct children by name only; Unity also accepts paths with slashes.
    /// </summary>
    public Transform Find(string name) => children.FirstOrDefault(c => c.gameObject.name == name);
    public void SetParent(Transform p) {
      Vector3 pos = position;
      Quaternion rot = rotation;
      parent?.children.Remove(this);
      parent = p;
      p?.children.Add(this);
      position = pos;
      rotation = rot;
    }
    public void Rotate(Vector3 euler) => localRotation = localRotation * Quaternion.Euler(euler.x, euler.y, euler.z);
    public void RotateAround(Vector3 point, Vector3 axis, float angle) {
      Quaternion q = Quaternion.AngleAxis(angle, axis);
      position = point + q * (position - point);
      rotation = q * rotation;
    }
  }

  public class Collider : Component { public bool isTrigger; }

  public class BoxCollider : Collider {
    public Vector3 size = new(1, 1, 1);
    // World axis-aligned bounds of the turned box
    public void Bounds(out Vector3 min, out Vector3 max) {
      Quaternion r = transform.rotation;
      Vector3 e = Extent(r * new Vector3(size.x / 2, 0, 0)) + Extent(r * new Vector3(0, size.y / 2, 0)) + Extent(r * new Vector3(0, 0, size.z / 2));
      min = transform.position - e;
      max = transform.position + e;
    }
    static Vector3 Extent(Vector3 v) => new(Abs(v.x), Abs(v.y), Abs(v.z));
    public bool Overlaps(BoxCollider other) {
      Bounds(out Vector3 a, out Vector3 b);
      other.Bounds(out Vector3 c, out Vector3 d);
      for (int i = 0; i < 3; i++) if (a[i] >= d[i] || c[i] >= b[i]) return false;
      return true;
    }
  }

  public static class Physics {
    public static bool Raycast(Ray ray, out RaycastHit hit, float distance) => Raycast(ray.origin, ray.direction, out hit, distance);

    // The nearest non-trigger box that the ray enters within the distance; a box holding the start is not hit
    public static bool Raycast(Vector3 origin, Vector3 d, out RaycastHit hit, float distance) {
      hit = new();
      float best = distance;
      // Triggers are skipped, and each box is tested by its world axis-aligned bounds; Unity hits
      // triggers by default and tests the turned box itself.
      foreach (BoxCollider box in GameObject.InPlay<BoxCollider>().Where(c => !c.isTrigger)) {
        box.Bounds(out Vector3 min, out Vector3 max);
        float enter = float.NegativeInfinity, exit = best;
        for (int i = 0; i < 3; i++) {
          if (d[i] == 0) {
            if (origin[i] <= min[i] || origin[i] >= max[i]) enter = float.PositiveInfinity;
            continue;
          }
          float a = (min[i] - origin[i]) / d[i], b = (max[i] - origin[i]) / d[i];
          enter = Max(enter, Min(a, b));
          exit = Min(exit, Max(a, b));
        }
        if (enter > 0 && enter <= exit) {
          best = enter;
          hit.collider = box;
        }
      }
      return hit.collider != null;
    }
  }

  public class MeshRenderer : Component { public Material material; }
  public class Material : Object { }

  public class Camera : Component {
    // A fixed field of view of 60 degrees on a square view
    public Ray ViewportPointToRay(Vector3 p) =>
      new Ray(transform.position, transform.rotation * new Vector3((p.x - 0.5f) * 1.1547f, (p.y - 0.5f) * 1.1547f, 1));
  }

  // The host's player loop: one step is one frame and one physics step
  public static class Frames {
    public const float step = 0.02f;
    public static List<(MonoBehaviour behaviour, string method, float time)> invokes = new();
    public static List<GameObject> destroyed = new();
    static HashSet<MonoBehaviour> started = new();
    static HashSet<(BoxCollider, BoxCollider)> touching = new();

    public static void Load(int level) {
      GameObject.all.Clear();
      invokes.Clear();
      Application.pending = null;
      Application.levels[level]();
    }

    public static void Step(params KeyCode[] keys) {
      Input.down = new HashSet<KeyCode>(keys);
      Time.deltaTime = step;
      Time.time += step;
      foreach (MonoBehaviour b in GameObject.InPlay<MonoBehaviour>()) if (started.Add(b)) Send(b, "Start");
      foreach (MonoBehaviour b in GameObject.InPlay<MonoBehaviour>()) Send(b, "FixedUpdate");
      Triggers();
      foreach (MonoBehaviour b in GameObject.InPlay<MonoBehaviour>()) Send(b, "Update");
      foreach (var i in invokes.Where(i => i.time <= Time.time).OrderBy(i => i.time).ToList()) {
        invokes.Remove(i);
        if (GameObject.all.Contains(i.behaviour.gameObject)) Send(i.behaviour, i.method);
      }
      foreach (GameObject g in destroyed) {
        g.transform.parent?.children.Remove(g.transform);
        foreach (GameObject d in g.Tree(true).ToList()) GameObject.all.Remove(d);
      }
      destroyed.Clear();
      if (Application.pending is int level) Load(level);
    }

    static void Send(MonoBehaviour b, string method, params object[] args) =>
      b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(b, args);

    // OnTriggerEnter the first step that a pair with a trigger overlaps, OnTriggerStay after, to both objects
    static void Triggers() {
      List<BoxCollider> boxes = GameObject.InPlay<BoxCollider>();
      HashSet<(BoxCollider, BoxCollider)> now = new();
      for (int i = 0; i < boxes.Count; i++) {
        for (int j = i + 1; j < boxes.Count; j++) {
          BoxCollider a = boxes[i], b = boxes[j];
          // Any pair that has a trigger gets messages here, with no Rigidbody needed as Unity
          // requires, and no OnTriggerExit is sent when contact ends.
          if (!(a.isTrigger || b.isTrigger) || !a.Overlaps(b)) continue;
          now.Add((a, b));
          string message = touching.Contains((a, b)) ? "OnTriggerStay" : "OnTriggerEnter";
          foreach (MonoBehaviour m in a.gameObject.components.OfType<MonoBehaviour>()) Send(m, message, b);
          foreach (MonoBehaviour m in b.gameObject.components.OfType<MonoBehaviour>()) Send(m, message, a);
        }
      }
      touching = now;
    }
  }
}

namespace UnityEngine.UI {
  public class Text : Component {
    string value;
    // Prints each change, as the screen would show it
    public string text {
      get => value;
      set {
        if (this.value != value) System.Console.WriteLine("[" + gameObject.name + "] " + value);
        this.value = value;
      }
    }
  }
}
