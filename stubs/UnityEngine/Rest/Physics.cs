// Stand-in for the Unity engine: colliders, Rigidbody (kept values only), CharacterController,
// RaycastHit, Collision, LayerMask and Physics. A small geometric stand-in, no simulation: each
// collider is a sphere, capsule or box placed by its transform; the queries answer from those shapes
// and the layer masks; at the end of each frame trigger and collision messages are sent for pairs
// that start, keep or stop overlapping (Unity's rule: a trigger pair needs a Rigidbody or a
// CharacterController on one side, a collision pair a non-kinematic Rigidbody).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Flags]
	public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

	public class Collider : Component
	{
		/// <summary>
		/// Contacts are checked once per frame at the end of the frame, rather than in Unity's
		/// fixed physics step. So a pair that meets and parts between two checks sends no message.
		/// </summary>
		static Collider() { Host.EndOfFrame += Physics.SendContacts; }

		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		/// <summary>The Rigidbody on this object or the nearest parent.</summary>
		public Rigidbody attachedRigidbody { get { return gameObject != null ? gameObject.GetComponentInParent<Rigidbody>() : null; } }

		internal bool IsLive { get { return enabled && gameObject != null && gameObject.activeInHierarchy; } }

		/// <summary>The world shape; a plain Collider is a point at its transform.</summary>
		internal virtual Physics.Shape GetShape() { return Physics.Shape.Sphere(transform.position, 0f); }

		public Bounds bounds { get { return GetShape().Bounds; } }
		public Vector3 ClosestPointOnBounds(Vector3 position) { return bounds.ClosestPoint(position); }

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			return Physics.CastAgainst(this, ray.origin, ray.direction, 0f, maxDistance, false, out hitInfo);
		}

		// Scale of a length along a local axis, and the largest scale of the two others.
		internal static float AbsMax(float a, float b) { return Mathf.Max(Mathf.Abs(a), Mathf.Abs(b)); }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;
		public Vector3 size { get; set; } = Vector3.one;

		internal override Physics.Shape GetShape()
		{
			Transform t = transform;
			Vector3 half = Vector3.Scale(size * 0.5f, t.lossyScale);
			return Physics.Shape.Box(t.TransformPoint(center), t.rotation, new Vector3(Mathf.Abs(half.x), Mathf.Abs(half.y), Mathf.Abs(half.z)));
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;
		public float radius { get; set; } = 0.5f;

		internal override Physics.Shape GetShape()
		{
			Vector3 s = transform.lossyScale;
			return Physics.Shape.Sphere(transform.TransformPoint(center), radius * Mathf.Max(AbsMax(s.x, s.y), Mathf.Abs(s.z)));
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		/// <summary>The axis of the capsule: 0 x, 1 y, 2 z.</summary>
		public int direction { get; set; } = 1;

		internal override Physics.Shape GetShape() { return Physics.Shape.Capsule(transform, center, radius, height, direction); }
	}

	public class CharacterController : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		/// <summary>
		/// The contact pass never reads this, so the controller still gets trigger messages when it
		/// is false; in Unity, false stops other bodies from colliding with it.
		/// </summary>
		public bool detectCollisions { get; set; } = true;
		public Vector3 velocity { get; private set; }

		internal override Physics.Shape GetShape() { return Physics.Shape.Capsule(transform, center, radius, height, 1); }

		/// <summary>Moves the transform by the motion; nothing blocks it.</summary>
		public CollisionFlags Move(Vector3 motion)
		{
			// The move is applied in full and CollisionFlags.None is always returned, unlike
			// Unity, whose Move collides, slides along surfaces and reports which sides were
			// touched.
			transform.position = transform.position + motion;
			velocity = Time.deltaTime > 0f ? motion / Time.deltaTime : Vector3.zero;
			return CollisionFlags.None;
		}
	}

	/// <summary>
	/// Only holds values here: nothing applies gravity, velocity or mass, while Unity's physics
	/// engine moves a non-kinematic Rigidbody with them.
	/// </summary>
	public class Rigidbody : Component
	{
		public bool useGravity { get; set; } = true;
		public bool isKinematic { get; set; }
		/// <summary>
		/// Not read by the contact pass here; in Unity, false keeps this body out of collisions and
		/// triggers.
		/// </summary>
		public bool detectCollisions { get; set; } = true;
		public float mass { get; set; } = 1f;
		public Vector3 velocity { get; set; }
	}

	public struct RaycastHit
	{
		internal Collider m_collider;
		internal Vector3 m_point;
		internal Vector3 m_normal;
		internal float m_distance;

		public Collider collider { get { return m_collider; } }
		public Vector3 point { get { return m_point; } set { m_point = value; } }
		public Vector3 normal { get { return m_normal; } set { m_normal = value; } }
		public float distance { get { return m_distance; } set { m_distance = value; } }
		public Transform transform { get { return m_collider != null ? m_collider.transform : null; } }
		public Rigidbody rigidbody { get { return m_collider != null ? m_collider.attachedRigidbody : null; } }
	}

	/// <summary>What a collision message tells one side about the other.</summary>
	public class Collision
	{
		/// <summary>
		/// Carries only the other collider and its Rigidbody; Unity's Collision also gives contact
		/// points and the relative velocity.
		/// </summary>
		internal Collision(Collider a_other)
		{
			collider = a_other;
			rigidbody = a_other.attachedRigidbody;
		}

		public Collider collider { get; private set; }
		public Rigidbody rigidbody { get; private set; }
		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public struct LayerMask
	{
		// Unity's built-in layers; the game's own layers have no names here.
		static readonly string[] sm_builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
		static readonly Dictionary<int, string> sm_names = new Dictionary<int, string>();

		int m_Mask;

		public int value { get { return m_Mask; } set { m_Mask = value; } }

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

		/// <summary>Names a layer (what the editor's tag manager would hold).</summary>
		internal static void SetLayerName(int a_layer, string a_name) { sm_names[a_layer] = a_name; }

		public static string LayerToName(int layer)
		{
			string n;
			if (sm_names.TryGetValue(layer, out n)) return n;
			return layer >= 0 && layer < sm_builtIn.Length ? sm_builtIn[layer] : "";
		}
	}

	public static class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
		public const int AllLayers = -1;

		/// <summary>
		/// Settable, but nothing here reads it, since no body is simulated.
		/// </summary>
		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

		// ---- shapes ----

		internal enum Kind { Capsule, Box }

		/// <summary>A world shape: a capsule (a sphere when both ends meet) or an oriented box.</summary>
		internal struct Shape
		{
			public Kind kind;
			public Vector3 a, b;
			public float radius;
			public Vector3 center;
			public Quaternion rotation;
			public Vector3 half;

			public static Shape Sphere(Vector3 a_center, float a_radius)
			{
				return new Shape { kind = Kind.Capsule, a = a_center, b = a_center, radius = a_radius, center = a_center };
			}

			public static Shape Box(Vector3 a_center, Quaternion a_rotation, Vector3 a_half)
			{
				return new Shape { kind = Kind.Box, center = a_center, rotation = a_rotation, half = a_half };
			}

			public static Shape Capsule(Transform t, Vector3 a_center, float a_radius, float a_height, int a_axis)
			{
				Vector3 s = t.lossyScale;
				Vector3 axis = a_axis == 0 ? Vector3.right : a_axis == 2 ? Vector3.forward : Vector3.up;
				float along = Mathf.Abs(s[a_axis]);
				float across = Mathf.Max(Mathf.Abs(s[(a_axis + 1) % 3]), Mathf.Abs(s[(a_axis + 2) % 3]));
				float r = a_radius * across;
				float halfSeg = Mathf.Max(0f, a_height * along * 0.5f - r);
				Vector3 c = t.TransformPoint(a_center);
				Vector3 dir = t.rotation * axis;
				return new Shape { kind = Kind.Capsule, a = c - dir * halfSeg, b = c + dir * halfSeg, radius = r, center = c };
			}

			public Bounds Bounds
			{
				get
				{
					if (kind == Kind.Capsule)
					{
						Bounds bb = new Bounds(a, Vector3.zero);
						bb.Encapsulate(b);
						bb.Expand(radius * 2f);
						return bb;
					}
					Vector3 ext = Vector3.zero;
					for (int i = 0; i < 3; i++)
					{
						Vector3 axis = Vector3.zero;
						axis[i] = half[i];
						Vector3 w = rotation * axis;
						ext += new Vector3(Mathf.Abs(w.x), Mathf.Abs(w.y), Mathf.Abs(w.z));
					}
					return new Bounds(center, ext * 2f);
				}
			}

			public Vector3 ClosestInBox(Vector3 p)
			{
				Vector3 l = Quaternion.Inverse(rotation) * (p - center);
				l = new Vector3(Mathf.Clamp(l.x, -half.x, half.x), Mathf.Clamp(l.y, -half.y, half.y), Mathf.Clamp(l.z, -half.z, half.z));
				return center + rotation * l;
			}
		}

		static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
		{
			Vector3 ab = b - a;
			float d = Vector3.Dot(ab, ab);
			if (d < 1E-12f) return a;
			return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / d);
		}

		// Closest points of two segments (Ericson, Real-Time Collision Detection 5.1.9).
		static float SegmentDistance(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2)
		{
			Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
			float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r);
			float s, t;
			if (a <= 1E-12f && e <= 1E-12f) return (p1 - p2).magnitude;
			if (a <= 1E-12f) { s = 0f; t = Mathf.Clamp01(f / e); }
			else
			{
				float c = Vector3.Dot(d1, r);
				if (e <= 1E-12f) { t = 0f; s = Mathf.Clamp01(-c / a); }
				else
				{
					float bb = Vector3.Dot(d1, d2), denom = a * e - bb * bb;
					s = denom != 0f ? Mathf.Clamp01((bb * f - c * e) / denom) : 0f;
					t = (bb * s + f) / e;
					if (t < 0f) { t = 0f; s = Mathf.Clamp01(-c / a); }
					else if (t > 1f) { t = 1f; s = Mathf.Clamp01((bb - c) / a); }
				}
			}
			return ((p1 + d1 * s) - (p2 + d2 * t)).magnitude;
		}

		internal static bool Overlaps(Shape x, Shape y)
		{
			// Two boxes count as overlapping when their world axis-aligned bounds meet. Rotated
			// boxes can therefore register contact where Unity's exact test finds none; for
			// example, two boxes each turned 45 degrees may have touching bounds but a gap between
			// their corners.
			if (x.kind == Kind.Box && y.kind == Kind.Box) return x.Bounds.Intersects(y.Bounds);
			if (x.kind == Kind.Box) { Shape s = x; x = y; y = s; }
			if (y.kind == Kind.Capsule) return SegmentDistance(x.a, x.b, y.a, y.b) <= x.radius + y.radius;
			// Capsule against box: alternate closest points between the segment and the box.
			Vector3 p = ClosestOnSegment(x.a, x.b, y.center), q = p;
			// A fixed eight rounds of closest-point alternation give an approximate distance, not
			// an exact one. A thin capsule that grazes a box corner can land on either side of the
			// radius, where Unity's exact test does not.
			for (int i = 0; i < 8; i++)
			{
				q = y.ClosestInBox(p);
				p = ClosestOnSegment(x.a, x.b, q);
			}
			return (p - q).sqrMagnitude <= x.radius * x.radius;
		}

		// ---- casts: a sphere of radius r swept along a ray is a ray against the shape grown by r ----

		static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
		{
			Vector3 m = o - c;
			float b = Vector3.Dot(m, d), cc = Vector3.Dot(m, m) - r * r;
			t = 0f;
			if (cc <= 0f) return true;
			if (b > 0f) return false;
			float disc = b * b - cc;
			if (disc < 0f) return false;
			t = -b - Mathf.Sqrt(disc);
			return true;
		}

		static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float t)
		{
			t = float.PositiveInfinity;
			if ((ClosestOnSegment(a, b, o) - o).sqrMagnitude <= r * r) { t = 0f; return true; }
			float ts;
			if (RaySphere(o, d, a, r, out ts)) t = ts;
			if (RaySphere(o, d, b, r, out ts) && ts < t) t = ts;
			Vector3 ba = b - a, oa = o - a;
			float baba = Vector3.Dot(ba, ba);
			if (baba > 1E-12f)
			{
				float bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa), rdoa = Vector3.Dot(d, oa), oaoa = Vector3.Dot(oa, oa);
				float A = baba - bard * bard, B = baba * rdoa - baoa * bard, C = baba * oaoa - baoa * baoa - r * r * baba;
				float h = B * B - A * C;
				if (A > 1E-12f && h >= 0f)
				{
					float tc = (-B - Mathf.Sqrt(h)) / A, y = baoa + tc * bard;
					if (tc >= 0f && y > 0f && y < baba && tc < t) t = tc;
				}
			}
			return !float.IsPositiveInfinity(t);
		}

		static bool RayBox(Vector3 o, Vector3 d, Shape box, float grow, out float t, out Vector3 normal)
		{
			Quaternion inv = Quaternion.Inverse(box.rotation);
			Vector3 lo = inv * (o - box.center), ld = inv * d;
			Vector3 h = box.half + new Vector3(grow, grow, grow);
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			int axis = -1;
			float sign = 0f;
			t = 0f;
			normal = -d;
			for (int i = 0; i < 3; i++)
			{
				if (Mathf.Abs(ld[i]) < 1E-9f)
				{
					if (lo[i] < -h[i] || lo[i] > h[i]) return false;
					continue;
				}
				float t1 = (-h[i] - lo[i]) / ld[i], t2 = (h[i] - lo[i]) / ld[i];
				float s = -1f;
				if (t1 > t2) { float x = t1; t1 = t2; t2 = x; s = 1f; }
				if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
				tmax = Mathf.Min(tmax, t2);
				if (tmin > tmax) return false;
			}
			if (tmax < 0f) return false;
			if (tmin <= 0f) return true;
			t = tmin;
			Vector3 n = Vector3.zero;
			n[axis] = sign;
			normal = box.rotation * n;
			return true;
		}

		internal static bool CastAgainst(Collider c, Vector3 o, Vector3 d, float radius, float maxDistance, bool a_keepInside, out RaycastHit hit)
		{
			hit = new RaycastHit();
			d = d.normalized;
			if (d.sqrMagnitude < 0.5f) return false;
			Shape s = c.GetShape();
			float t;
			Vector3 normal;
			if (s.kind == Kind.Box)
			{
				if (!RayBox(o, d, s, radius, out t, out normal)) return false;
			}
			else
			{
				if (!RayCapsule(o, d, s.a, s.b, s.radius + radius, out t)) return false;
				Vector3 p = o + d * t;
				normal = t > 0f ? (p - ClosestOnSegment(s.a, s.b, p)).normalized : -d;
			}
			if (t > maxDistance) return false;
			if (t <= 0f)
			{
				// Unity: a ray that starts inside hits nothing; a sweep that starts overlapping reports distance 0.
				if (!a_keepInside) return false;
				hit = new RaycastHit { m_collider = c, m_point = Vector3.zero, m_normal = -d, m_distance = 0f };
				return true;
			}
			hit = new RaycastHit { m_collider = c, m_point = o + d * t - normal * radius, m_normal = normal, m_distance = t };
			return true;
		}

		static bool InMask(Collider c, int a_mask) { return ((1 << c.gameObject.layer) & a_mask) != 0; }

		static List<Collider> Live(int a_mask)
		{
			List<Collider> list = new List<Collider>();
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
			{
				if (c.IsLive && InMask(c, a_mask)) list.Add(c);
			}
			return list;
		}

		static RaycastHit[] CastAll(Vector3 o, Vector3 d, float radius, float maxDistance, int layerMask, bool a_keepInside)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Collider c in Live(layerMask))
			{
				RaycastHit h;
				if (CastAgainst(c, o, d, radius, maxDistance, a_keepInside, out h)) hits.Add(h);
			}
			hits.Sort((x, y) => x.distance.CompareTo(y.distance));
			return hits.ToArray();
		}

		// ---- queries ----

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit hit;
			return Raycast(origin, direction, out hit, maxDistance, layerMask);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit[] hits = CastAll(origin, direction, 0f, maxDistance, layerMask, false);
			hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
			return hits.Length > 0;
		}

		public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(ray.origin, ray.direction, maxDistance, layerMask);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return CastAll(ray.origin, ray.direction, 0f, maxDistance, layerMask, false);
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return CastAll(origin, direction, 0f, maxDistance, layerMask, false);
		}

		public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return CastAll(ray.origin, ray.direction, radius, maxDistance, layerMask, true);
		}

		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return CastAll(origin, direction, radius, maxDistance, layerMask, true);
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
		{
			Shape sphere = Shape.Sphere(position, radius);
			List<Collider> result = new List<Collider>();
			foreach (Collider c in Live(layerMask))
			{
				if (Overlaps(sphere, c.GetShape())) result.Add(c);
			}
			return result.ToArray();
		}

		// ---- trigger and collision messages ----

		struct Pair : IEquatable<Pair>
		{
			public Collider x, y;
			public bool trigger;
			public bool Equals(Pair o) { return ReferenceEquals(x, o.x) && ReferenceEquals(y, o.y); }
			public override bool Equals(object o) { return o is Pair p && Equals(p); }
			public override int GetHashCode() { return x.GetInstanceID() * 31 + y.GetInstanceID(); }
		}

		static HashSet<Pair> sm_contacts = new HashSet<Pair>();

		static bool Moves(Collider c, bool a_forTrigger)
		{
			Rigidbody rb = c.attachedRigidbody;
			if (rb != null) return a_forTrigger || !rb.isKinematic;
			return a_forTrigger && c is CharacterController;
		}

		/// <summary>Run at the end of every frame (Host.EndOfFrame).</summary>
		internal static void SendContacts()
		{
			// Every live pair is tested against every other each frame, with no broad phase.
			// Overlap is read from current transform positions only, so a fast collider that
			// passes through another between two frames raises no contact.
			List<Collider> live = Live(AllLayers);
			HashSet<Pair> now = new HashSet<Pair>();
			for (int i = 0; i < live.Count; i++)
			{
				for (int j = i + 1; j < live.Count; j++)
				{
					Collider a = live[i], b = live[j];
					if (a.gameObject == b.gameObject) continue;
					Rigidbody ra = a.attachedRigidbody, rbb = b.attachedRigidbody;
					if (ra != null && ra == rbb) continue;
					bool trigger = a.isTrigger || b.isTrigger;
					if (!Moves(a, trigger) && !Moves(b, trigger)) continue;
					if (!trigger && (a is CharacterController || b is CharacterController)) continue;
					if (!Overlaps(a.GetShape(), b.GetShape())) continue;
					bool ordered = a.GetInstanceID() < b.GetInstanceID();
					now.Add(new Pair { x = ordered ? a : b, y = ordered ? b : a, trigger = trigger });
				}
			}
			HashSet<Pair> before = sm_contacts;
			sm_contacts = now;
			foreach (Pair p in now)
			{
				bool stay = before.Contains(p);
				Send(p, p.trigger ? (stay ? "OnTriggerStay" : "OnTriggerEnter") : (stay ? "OnCollisionStay" : "OnCollisionEnter"));
			}
			foreach (Pair p in before)
			{
				// Only a real separation of two live colliders is an exit; a destroyed or disabled one sends nothing.
				if (!now.Contains(p) && p.x != null && p.y != null && p.x.IsLive && p.y.IsLive)
				{
					Send(p, p.trigger ? "OnTriggerExit" : "OnCollisionExit");
				}
			}
		}

		static void Send(Pair p, string a_message)
		{
			SendTo(p.x, p.y, a_message, p.trigger);
			SendTo(p.y, p.x, a_message, p.trigger);
		}

		static void SendTo(Collider a_to, Collider a_other, string a_message, bool a_trigger)
		{
			if (a_to == null || a_other == null || !a_to.gameObject.activeInHierarchy) return;
			object arg = a_trigger ? (object)a_other : new Collision(a_other);
			a_to.gameObject.SendMessage(a_message, arg, SendMessageOptions.DontRequireReceiver);
			Rigidbody rb = a_to.attachedRigidbody;
			if (rb != null && rb.gameObject != a_to.gameObject)
			{
				rb.gameObject.SendMessage(a_message, arg, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
