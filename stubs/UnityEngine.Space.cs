// Stand-in of the Unity engine: vectors, rotations, transforms, colliders, physics and cameras.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 right => new Vector3(1, 0, 0);
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) => (this.x, this.y, this.z, this.w) = (x, y, z, w);

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        static Quaternion Axis(float degrees, float ax, float ay, float az)
        {
            float half = degrees * MathF.PI / 360, s = MathF.Sin(half);
            return new Quaternion(ax * s, ay * s, az * s, MathF.Cos(half));
        }

        public static Quaternion Euler(float x, float y, float z) => Axis(y, 0, 1, 0) * Axis(x, 1, 0, 0) * Axis(z, 0, 0, 1);
        public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);
        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        public static Quaternion LookRotation(Vector3 f) => Euler(-MathF.Asin(f.y / f.magnitude) * 180 / MathF.PI, MathF.Atan2(f.x, f.z) * 180 / MathF.PI, 0);

        public Vector3 eulerAngles
        {
            get
            {
                static float Deg(float r) => ((r * 180 / MathF.PI) % 360 + 360) % 360;
                float ax = MathF.Asin(Math.Clamp(-2 * (y * z - w * x), -1, 1));
                float ay = MathF.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y));
                float az = MathF.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z));
                return new Vector3(Deg(ax), Deg(ay), Deg(az));
            }
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var r = q * new Quaternion(v.x, v.y, v.z, 0) * Inverse(q);
            return new Vector3(r.x, r.y, r.z);
        }
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        Transform parentTransform;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public Transform root => parent == null ? this : parent.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public Vector3 right => rotation * Vector3.right;
        public void Translate(Vector3 translation) => position += rotation * translation;
    }

    public struct Ray
    {
        public Vector3 origin, direction;
    }

    public struct RaycastHit
    {
        public Transform transform;
    }

    public class Collider : Component
    {
        public Vector3 size = Vector3.one;
        public bool isTrigger;

        internal bool Overlaps(Collider o)
        {
            var d = o.transform.position - transform.position;
            return MathF.Abs(d.x) <= (size.x + o.size.x) / 2 && MathF.Abs(d.y) <= (size.y + o.size.y) / 2 && MathF.Abs(d.z) <= (size.z + o.size.z) / 2;
        }

        internal float Enter(Ray ray)
        {
            float near = 0, far = float.MaxValue;
            var c = transform.position;
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] lo = { c.x - size.x / 2, c.y - size.y / 2, c.z - size.z / 2 }, hi = { c.x + size.x / 2, c.y + size.y / 2, c.z + size.z / 2 };
            for (int i = 0; i < 3; i++)
            {
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                near = MathF.Max(near, MathF.Min(t1, t2));
                far = MathF.Min(far, MathF.Max(t1, t2));
            }
            return near <= far ? near : float.MaxValue;
        }
    }

    public class CharacterController : Collider
    {
        public bool isGrounded => transform.position.y <= 0;

        public void Move(Vector3 motion)
        {
            var p = transform.position + motion;
            transform.position = new Vector3(p.x, MathF.Max(p.y, 0), p.z);
        }
    }

    public class Rigidbody : Component
    {
    }

    public static class Physics
    {
        static HashSet<(Collider, Collider)> inside = new HashSet<(Collider, Collider)>();

        static Collider[] Colliders() => Object.FindObjectsOfType<Collider>();

        internal static void Step()
        {
            var all = Colliders();
            var now = all.Where(t => t.isTrigger).SelectMany(t => all.Where(o => o.gameObject != t.gameObject && t.Overlaps(o)).Select(o => (t, o))).ToHashSet();
            foreach (var (t, o) in now.Except(inside).ToArray())
                Engine.SendToObject(t.gameObject, "OnTriggerEnter", o);
            foreach (var (t, o) in inside.Except(now).Where(p => p.Item1 != null && p.Item2 != null).ToArray())
                Engine.SendToObject(t.gameObject, "OnTriggerExit", o);
            inside = now;
        }

        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
        {
            hit = default;
            var best = Colliders().Select(c => (c, d: c.Enter(ray))).Where(p => p.d > 0 && p.d <= maxDistance).OrderBy(p => p.d).FirstOrDefault();
            if (best.c is null)
                return false;
            hit = new RaycastHit { transform = best.c.transform };
            return true;
        }
    }

    public class Camera : Behaviour
    {
        public static Camera main => GameObject.FindGameObjectsWithTag("MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => !(c is null));
        public Ray ViewportPointToRay(Vector3 position) => new Ray { origin = transform.position, direction = transform.forward };
    }
}
