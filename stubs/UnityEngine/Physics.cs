// Stand-in for Unity's physics (UnityEngine.Physics, Rigidbody, colliders, PhysicMaterial, RaycastHit, Collision,
// ContactPoint and their enums): a plain rigid-body step with oriented-box and sphere contacts, written for this game's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode
	{
		Force = 0,
		Impulse = 1,
		VelocityChange = 2,
		Acceleration = 5
	}

	public enum CollisionDetectionMode
	{
		Discrete = 0,
		Continuous = 1,
		ContinuousDynamic = 2,
		ContinuousSpeculative = 3
	}

	public enum RigidbodyInterpolation
	{
		None = 0,
		Interpolate = 1,
		Extrapolate = 2
	}

	// A named surface; the game reads only its name (ship, wall or track).
	public sealed class PhysicMaterial : Object
	{
		public PhysicMaterial() { }
		public PhysicMaterial(string name) { this.name = name; }
	}

	public struct RaycastHit
	{
		Vector3 m_point;
		Vector3 m_normal;
		float m_distance;
		Collider m_collider;

		public Vector3 point { get { return m_point; } set { m_point = value; } }
		public Vector3 normal { get { return m_normal; } set { m_normal = value; } }
		public float distance { get { return m_distance; } set { m_distance = value; } }
		public Collider collider { get { return m_collider; } internal set { m_collider = value; } }
	}

	public struct ContactPoint
	{
		internal Vector3 m_point;
		internal Vector3 m_normal;
		internal Collider m_otherCollider;

		public Vector3 point { get { return m_point; } }
		public Vector3 normal { get { return m_normal; } }
		public Collider otherCollider { get { return m_otherCollider; } }
	}

	// One side's view of a contact: the other collider, its body's GameObject, the relative velocity and the contact points.
	public class Collision
	{
		internal Collider m_collider;
		internal Rigidbody m_rigidbody;
		internal Vector3 m_relativeVelocity;
		internal ContactPoint[] m_contacts;

		public Vector3 relativeVelocity { get { return m_relativeVelocity; } }
		public Collider collider { get { return m_collider; } }
		public GameObject gameObject
		{
			get
			{
				if (m_rigidbody != null) return m_rigidbody.gameObject;
				return m_collider != null ? m_collider.gameObject : null;
			}
		}
		public ContactPoint[] contacts { get { return m_contacts; } }
	}

	public class Rigidbody : Component
	{
		Vector3 m_velocity;
		Vector3 m_angularVelocity;
		float m_mass = 1f;
		bool m_useGravity = true;
		float m_drag = 0f;
		float m_angularDrag = 0.05f;
		/// <summary>
		/// The centre of mass stays zero, at the transform origin, until it is set. Unity computes
		/// the default from the body's colliders.
		/// </summary>
		Vector3 m_centerOfMass;
		Vector3 m_inertiaTensor = Vector3.one;
		bool m_inertiaTensorSet;
		Quaternion m_inertiaTensorRotation = Quaternion.identity;
		/// <summary>
		/// Stored only: Integrate never reads it, while Unity interpolates or extrapolates the
		/// rendered pose between fixed steps.
		/// </summary>
		RigidbodyInterpolation m_interpolation;
		float m_maxAngularVelocity = 7f;
		/// <summary>
		/// Stored only: contacts are always found by discrete overlap after the move, with no
		/// sweep, while Unity's continuous modes sweep the body between steps.
		/// </summary>
		CollisionDetectionMode m_collisionDetectionMode;

		// accumulated until the next fixed step
		Vector3 m_force, m_acceleration, m_impulse, m_velocityChange;
		Vector3 m_torque, m_angularAcceleration, m_angularImpulse, m_angularVelocityChange;

		public Vector3 velocity { get { return m_velocity; } set { m_velocity = value; } }
		public Vector3 angularVelocity { get { return m_angularVelocity; } set { m_angularVelocity = value; } }
		public float mass { get { return m_mass; } set { m_mass = Math.Max(value, 1e-7f); } }
		public bool useGravity { get { return m_useGravity; } set { m_useGravity = value; } }
		public float angularDrag { get { return m_angularDrag; } set { m_angularDrag = Math.Max(0f, value); } }
		public float drag { get { return m_drag; } set { m_drag = Math.Max(0f, value); } }
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Vector3 centerOfMass { get { return m_centerOfMass; } set { m_centerOfMass = value; } }
		public Vector3 inertiaTensor
		{
			get { return m_inertiaTensorSet ? m_inertiaTensor : DefaultInertia(); }
			set { m_inertiaTensor = value; m_inertiaTensorSet = true; }
		}
		public Quaternion inertiaTensorRotation { get { return m_inertiaTensorRotation; } set { m_inertiaTensorRotation = value; } }
		public RigidbodyInterpolation interpolation { get { return m_interpolation; } set { m_interpolation = value; } }
		public float maxAngularVelocity { get { return m_maxAngularVelocity; } set { m_maxAngularVelocity = Math.Max(0f, value); } }
		public CollisionDetectionMode collisionDetectionMode { get { return m_collisionDetectionMode; } set { m_collisionDetectionMode = value; } }

		public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }

		public void AddForce(Vector3 force, ForceMode mode)
		{
			switch (mode)
			{
				case ForceMode.Force: m_force += force; break;
				case ForceMode.Acceleration: m_acceleration += force; break;
				case ForceMode.Impulse: m_impulse += force; break;
				default: m_velocityChange += force; break;
			}
		}

		public void AddTorque(Vector3 torque) { AddTorque(torque, ForceMode.Force); }

		public void AddTorque(Vector3 torque, ForceMode mode)
		{
			switch (mode)
			{
				case ForceMode.Force: m_torque += torque; break;
				case ForceMode.Acceleration: m_angularAcceleration += torque; break;
				case ForceMode.Impulse: m_angularImpulse += torque; break;
				default: m_angularVelocityChange += torque; break;
			}
		}

		public void AddRelativeTorque(Vector3 torque) { AddTorque(transform.rotation * torque, ForceMode.Force); }

		public void AddForceAtPosition(Vector3 force, Vector3 position) { AddForceAtPosition(force, position, ForceMode.Force); }

		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
		{
			AddForce(force, mode);
			AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
		}

		internal Vector3 worldCenterOfMass { get { return transform.position + transform.rotation * m_centerOfMass; } }

		// Inertia of the body's own box or sphere collider (or of a unit cube) for its mass, while none is set.
		Vector3 DefaultInertia()
		{
			// Only one collider, the one on the body's own object, sets the default inertia, and a
			// mesh collider counts as its bounds box. Unity sums the inertia of all the body's
			// colliders, children included.
			Collider c = GetComponent<Collider>();
			Vector3 s = new Vector3(1f, 1f, 1f);
			if (c != null)
			{
				Shape sh = c.ComputeShape();
				if (sh.sphere)
				{
					float i = 0.4f * m_mass * sh.e.x * sh.e.x;
					return new Vector3(Math.Max(i, 1e-4f), Math.Max(i, 1e-4f), Math.Max(i, 1e-4f));
				}
				s = sh.e * 2f;
			}
			float k = m_mass / 12f;
			return new Vector3(Math.Max(k * (s.y * s.y + s.z * s.z), 1e-4f), Math.Max(k * (s.x * s.x + s.z * s.z), 1e-4f), Math.Max(k * (s.x * s.x + s.y * s.y), 1e-4f));
		}

		// world inverse inertia applied to a world vector: R diag(1/I) R^-1 v, R = rotation * inertiaTensorRotation
		Vector3 ApplyInverseInertia(Quaternion rotation, Vector3 v)
		{
			Quaternion r = rotation * m_inertiaTensorRotation;
			Vector3 local = Physics.Conjugate(r) * v;
			Vector3 it = inertiaTensor;
			local = new Vector3(it.x > 0f ? local.x / it.x : 0f, it.y > 0f ? local.y / it.y : 0f, it.z > 0f ? local.z / it.z : 0f);
			return r * local;
		}

		// One fixed step: forces to velocities, gravity, drag, clamp, then move the transform; accumulators cleared.
		internal void Integrate(float dt, Vector3 gravity)
		{
			Transform t = transform;
			Vector3 pos = t.position;
			Quaternion rot = t.rotation;

			float invMass = 1f / m_mass;
			Vector3 v = m_velocity + (m_force * invMass + m_acceleration) * dt + m_impulse * invMass + m_velocityChange;
			if (m_useGravity)
				v += gravity * dt;
			if (m_drag > 0f)
				v = v * Math.Max(0f, 1f - m_drag * dt);

			Vector3 w = m_angularVelocity + ApplyInverseInertia(rot, m_torque * dt + m_angularImpulse) + m_angularAcceleration * dt + m_angularVelocityChange;
			if (m_angularDrag > 0f)
				w = w * Math.Max(0f, 1f - m_angularDrag * dt);
			float wm = w.magnitude;
			if (wm > m_maxAngularVelocity && wm > 0f)
			{
				w = w * (m_maxAngularVelocity / wm);
				wm = m_maxAngularVelocity;
			}

			m_velocity = v;
			m_angularVelocity = w;
			m_force = m_acceleration = m_impulse = m_velocityChange = Vector3.zero;
			m_torque = m_angularAcceleration = m_angularImpulse = m_angularVelocityChange = Vector3.zero;

			Vector3 com = pos + rot * m_centerOfMass + v * dt;
			Quaternion newRot = rot;
			float angle = wm * dt;
			if (angle > 1e-9f)
			{
				Vector3 axis = w * (1f / wm);
				float s = (float)Math.Sin(angle * 0.5f);
				Quaternion dq = new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(angle * 0.5f));
				newRot = Physics.Normalised(dq * rot);
				t.rotation = newRot;
			}
			Vector3 newPos = com - newRot * m_centerOfMass;
			if (newPos != pos)
				t.position = newPos;
		}

		// velocity of the body at a world point
		internal Vector3 PointVelocity(Vector3 p)
		{
			return m_velocity + Vector3.Cross(m_angularVelocity, p - worldCenterOfMass);
		}
	}

	// World shape of a collider: an oriented box (centre, unit axes, half extents) or a sphere (radius in e.x), and its AABB.
	internal struct Shape
	{
		public bool sphere;
		public Vector3 c;
		public Vector3 a0, a1, a2;
		public Vector3 e;
		public Vector3 min, max;

		public Vector3 Axis(int i) { return i == 0 ? a0 : (i == 1 ? a1 : a2); }
		public float Ext(int i) { return i == 0 ? e.x : (i == 1 ? e.y : e.z); }
	}

	public class Collider : Component
	{
		bool m_enabled = true;
		bool m_isTrigger;
		float m_contactOffset = 0.01f;
		PhysicMaterial m_material;

		public bool enabled { get { return m_enabled; } set { m_enabled = value; } }
		public bool isTrigger { get { return m_isTrigger; } set { m_isTrigger = value; } }
		public float contactOffset { get { return m_contactOffset; } set { m_contactOffset = Math.Max(0f, value); } }
		public PhysicMaterial material
		{
			get
			{
				if (m_material == null)
					m_material = new PhysicMaterial("Default");
				return m_material;
			}
			set { m_material = value; }
		}

		// the nearest Rigidbody on this object or above it
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody rb = t.GetComponent<Rigidbody>();
					if (rb != null) return rb;
				}
				return null;
			}
		}

		public Bounds bounds
		{
			get
			{
				Shape s = ComputeShape();
				return new Bounds((s.min + s.max) * 0.5f, s.max - s.min);
			}
		}

		public Vector3 ClosestPointOnBounds(Vector3 position)
		{
			Shape s = ComputeShape();
			return new Vector3(Math.Clamp(position.x, s.min.x, s.max.x), Math.Clamp(position.y, s.min.y, s.max.y), Math.Clamp(position.z, s.min.z, s.max.z));
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			Shape s = ComputeShape();
			float dist;
			Vector3 normal;
			Vector3 dir = ray.direction.normalized;
			if (!Physics.RayShape(ray.origin, dir, maxDistance, ref s, out dist, out normal))
				return false;
			hitInfo.point = ray.origin + dir * dist;
			hitInfo.normal = normal;
			hitInfo.distance = dist;
			hitInfo.collider = this;
			return true;
		}

		// Local shape: a box (centre, size) or a sphere (centre, radius).
		internal virtual void LocalShape(out Vector3 center, out Vector3 size, out bool sphere, out float radius)
		{
			center = Vector3.zero;
			size = Vector3.one;
			sphere = false;
			radius = 0f;
		}

		// The world shape is kept while the collider's own shape and the local poses up its transform chain stay the same.
		struct PoseKey
		{
			public Transform t;
			public Vector3 p;
			public Quaternion r;
			public Vector3 s;
		}

		[NonSerialized] PoseKey[] m_chain = new PoseKey[4];
		[NonSerialized] int m_chainCount = -1;
		[NonSerialized] Shape m_shape;
		[NonSerialized] Vector3 m_keyCenter, m_keySize;
		[NonSerialized] bool m_keySphere;
		[NonSerialized] float m_keyRadius;

		static bool Same(Vector3 a, Vector3 b) { return a.x == b.x && a.y == b.y && a.z == b.z; }
		static bool Same(Quaternion a, Quaternion b) { return a.x == b.x && a.y == b.y && a.z == b.z && a.w == b.w; }

		bool ChainUnchanged()
		{
			int i = 0;
			for (Transform t = transform; t != null; t = t.parent, i++)
			{
				if (i >= m_chainCount) return false;
				PoseKey k = m_chain[i];
				if (!ReferenceEquals(k.t, t) || !Same(k.p, t.localPosition) || !Same(k.r, t.localRotation) || !Same(k.s, t.localScale))
					return false;
			}
			return i == m_chainCount;
		}

		void StoreChain()
		{
			int i = 0;
			for (Transform t = transform; t != null; t = t.parent, i++)
			{
				if (i >= m_chain.Length) Array.Resize(ref m_chain, m_chain.Length * 2);
				m_chain[i].t = t;
				m_chain[i].p = t.localPosition;
				m_chain[i].r = t.localRotation;
				m_chain[i].s = t.localScale;
			}
			m_chainCount = i;
		}

		internal Shape ComputeShape()
		{
			Vector3 center, size;
			bool sphere;
			float radius;
			LocalShape(out center, out size, out sphere, out radius);
			if (m_chainCount >= 0 && sphere == m_keySphere && radius == m_keyRadius && Same(center, m_keyCenter) && Same(size, m_keySize) && ChainUnchanged())
				return m_shape;

			Transform t = transform;
			Quaternion rot = t.rotation;
			Vector3 scale = t.lossyScale;

			Shape s = new Shape();
			s.c = t.position + rot * Vector3.Scale(center, scale);
			if (sphere)
			{
				float m = Math.Max(Math.Abs(scale.x), Math.Max(Math.Abs(scale.y), Math.Abs(scale.z)));
				float r = Math.Abs(radius) * m;
				s.sphere = true;
				s.e = new Vector3(r, r, r);
				s.a0 = Vector3.right; s.a1 = Vector3.up; s.a2 = Vector3.forward;
				s.min = s.c - s.e;
				s.max = s.c + s.e;
			}
			else
			{
				s.a0 = rot * Vector3.right;
				s.a1 = rot * Vector3.up;
				s.a2 = rot * Vector3.forward;
				s.e = new Vector3(Math.Abs(size.x * scale.x), Math.Abs(size.y * scale.y), Math.Abs(size.z * scale.z)) * 0.5f;
				Vector3 h = new Vector3(
					Math.Abs(s.a0.x) * s.e.x + Math.Abs(s.a1.x) * s.e.y + Math.Abs(s.a2.x) * s.e.z,
					Math.Abs(s.a0.y) * s.e.x + Math.Abs(s.a1.y) * s.e.y + Math.Abs(s.a2.y) * s.e.z,
					Math.Abs(s.a0.z) * s.e.x + Math.Abs(s.a1.z) * s.e.y + Math.Abs(s.a2.z) * s.e.z);
				s.min = s.c - h;
				s.max = s.c + h;
			}
			m_shape = s;
			m_keyCenter = center;
			m_keySize = size;
			m_keySphere = sphere;
			m_keyRadius = radius;
			StoreChain();
			return s;
		}
	}

	public class BoxCollider : Collider
	{
		Vector3 m_center;
		Vector3 m_size = Vector3.one;

		public Vector3 center { get { return m_center; } set { m_center = value; } }
		public Vector3 size { get { return m_size; } set { m_size = value; } }

		internal override void LocalShape(out Vector3 center, out Vector3 size, out bool sphere, out float radius)
		{
			center = m_center;
			size = m_size;
			sphere = false;
			radius = 0f;
		}
	}

	public class SphereCollider : Collider
	{
		Vector3 m_center;
		float m_radius = 0.5f;

		public Vector3 center { get { return m_center; } set { m_center = value; } }
		public float radius { get { return m_radius; } set { m_radius = value; } }

		internal override void LocalShape(out Vector3 center, out Vector3 size, out bool sphere, out float radius)
		{
			center = m_center;
			size = Vector3.zero;
			sphere = true;
			radius = m_radius;
		}
	}

	// Collides as the box of its mesh's bounds (the mesh of the object's MeshFilter when none is set; a unit box without a mesh).
	public class MeshCollider : Collider
	{
		Mesh m_sharedMesh;
		[NonSerialized] Mesh m_boundsMesh;
		[NonSerialized] int m_boundsVertexCount = -1;
		[NonSerialized] Vector3 m_boundsCenter;
		[NonSerialized] Vector3 m_boundsSize = Vector3.one;

		public Mesh sharedMesh { get { return m_sharedMesh; } set { m_sharedMesh = value; m_boundsVertexCount = -1; } }

		internal override void LocalShape(out Vector3 center, out Vector3 size, out bool sphere, out float radius)
		{
			sphere = false;
			radius = 0f;
			Mesh mesh = m_sharedMesh;
			if (mesh == null)
			{
				MeshFilter mf = GetComponent<MeshFilter>();
				if (mf != null) mesh = mf.sharedMesh;
			}
			if (mesh == null)
			{
				center = Vector3.zero;
				size = Vector3.one;
				return;
			}
			if (!ReferenceEquals(mesh, m_boundsMesh) || m_boundsVertexCount < 0)
			{
				Vector3[] v = mesh.vertices;
				m_boundsMesh = mesh;
				m_boundsVertexCount = v == null ? 0 : v.Length;
				if (v == null || v.Length == 0)
				{
					m_boundsCenter = Vector3.zero;
					m_boundsSize = Vector3.zero;
				}
				else
				{
					Vector3 lo = v[0], hi = v[0];
					for (int i = 1; i < v.Length; i++)
					{
						lo = Vector3.Min(lo, v[i]);
						hi = Vector3.Max(hi, v[i]);
					}
					m_boundsCenter = (lo + hi) * 0.5f;
					m_boundsSize = hi - lo;
				}
			}
			center = m_boundsCenter;
			size = m_boundsSize;
		}
	}

	// The active components of a type, listed again only when the scene changes (objects activated, parented or
	// destroyed, components added or removed): physics and audio read these lists many times a frame.
	internal sealed class ActiveList<T> where T : Component
	{
		readonly List<T> m_items = new List<T>();
		int m_version;
		int m_count = -1;
		Component m_last;

		internal List<T> Get()
		{
			List<Component> all = EngineHost.s_components;
			int n = all.Count;
			Component last = n > 0 ? all[n - 1] : null;
			if (m_count != n || m_version != EngineHost.s_hierarchyVersion || !ReferenceEquals(m_last, last))
			{
				m_items.Clear();
				foreach (T c in Object.ActiveComponents<T>())
					m_items.Add(c);
				m_count = n;
				m_last = last;
				m_version = EngineHost.s_hierarchyVersion;
			}
			return m_items;
		}
	}

	public class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

		static Vector3 s_gravity = new Vector3(0f, -9.81f, 0f);

		static readonly HashSet<long> s_ignored = new HashSet<long>();

		public static void IgnoreCollision(Collider collider1, Collider collider2) { IgnoreCollision(collider1, collider2, true); }

		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
		{
			if (collider1 == null || collider2 == null)
				return;
			long key = PairKey(collider1, collider2);
			if (ignore) s_ignored.Add(key);
			else s_ignored.Remove(key);
		}

		public static bool GetIgnoreCollision(Collider collider1, Collider collider2)
		{
			if (collider1 == null || collider2 == null)
				return false;
			return s_ignored.Contains(PairKey(collider1, collider2));
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
		{
			return Raycast(origin, direction, out hitInfo, maxDistance, DefaultRaycastLayers);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
		}

		// Nearest hit among active enabled colliders whose layer is in the mask. Triggers are not hit (Unity hits them by
		// default), so the hover and glow rays never stop on a pad or camera trigger volume.
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			float len = direction.magnitude;
			if (len < 1e-12f || !(maxDistance > 0f))
				return false;
			Vector3 dir = direction * (1f / len);
			float best = maxDistance;
			bool found = false;
			Vector3 bestNormal = Vector3.zero;
			Collider bestCollider = null;
			List<Collider> colliders = s_colliders.Get();
			for (int i = 0; i < colliders.Count; i++)
			{
				Collider c = colliders[i];
				if (c == null || !c.enabled || c.isTrigger)
					continue;
				if ((layerMask & (1 << c.gameObject.layer)) == 0)
					continue;
				Shape s = c.ComputeShape();
				if (!RayAabb(origin, dir, best, s.min, s.max))
					continue;
				float d;
				Vector3 n;
				if (RayShape(origin, dir, best, ref s, out d, out n) && (!found || d < best))
				{
					found = true;
					best = d;
					bestNormal = n;
					bestCollider = c;
				}
			}
			if (!found)
				return false;
			hitInfo.point = origin + dir * best;
			hitInfo.normal = bestNormal;
			hitInfo.distance = best;
			hitInfo.collider = bestCollider;
			return true;
		}

		// ---- shared maths ----

		internal static Quaternion Conjugate(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }

		internal static Quaternion Normalised(Quaternion q)
		{
			float m = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
			if (m < 1e-12f) return Quaternion.identity;
			return new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
		}

		static long PairKey(Collider a, Collider b)
		{
			long x = (uint)a.GetInstanceID(), y = (uint)b.GetInstanceID();
			return x < y ? (x << 32) | y : (y << 32) | x;
		}

		static bool RayAabb(Vector3 o, Vector3 d, float maxDist, Vector3 min, Vector3 max)
		{
			float t0 = 0f, t1 = maxDist;
			for (int i = 0; i < 3; i++)
			{
				float oi = i == 0 ? o.x : (i == 1 ? o.y : o.z);
				float di = i == 0 ? d.x : (i == 1 ? d.y : d.z);
				float lo = i == 0 ? min.x : (i == 1 ? min.y : min.z);
				float hi = i == 0 ? max.x : (i == 1 ? max.y : max.z);
				if (Math.Abs(di) < 1e-12f)
				{
					if (oi < lo || oi > hi) return false;
					continue;
				}
				float inv = 1f / di;
				float a = (lo - oi) * inv, b = (hi - oi) * inv;
				if (a > b) { float tmp = a; a = b; b = tmp; }
				if (a > t0) t0 = a;
				if (b < t1) t1 = b;
				if (t0 > t1) return false;
			}
			return true;
		}

		// Ray (unit direction) against a shape from outside it: distance of entry and the surface normal there.
		internal static bool RayShape(Vector3 o, Vector3 d, float maxDist, ref Shape s, out float dist, out Vector3 normal)
		{
			dist = 0f;
			normal = Vector3.zero;
			if (s.sphere)
			{
				float r = s.e.x;
				Vector3 m = o - s.c;
				float b = Vector3.Dot(m, d);
				float c = Vector3.Dot(m, m) - r * r;
				if (c <= 0f) return false;          // starts inside
				if (b > 0f) return false;
				float disc = b * b - c;
				if (disc < 0f) return false;
				float t = -b - (float)Math.Sqrt(disc);
				if (t < 0f || t > maxDist) return false;
				dist = t;
				normal = (o + d * t - s.c).normalized;
				return true;
			}
			float tEnter = float.NegativeInfinity, tExit = float.PositiveInfinity;
			int enterAxis = -1;
			float enterSign = 1f;
			for (int i = 0; i < 3; i++)
			{
				Vector3 ax = s.Axis(i);
				float ext = s.Ext(i);
				float oi = Vector3.Dot(o - s.c, ax);
				float di = Vector3.Dot(d, ax);
				if (Math.Abs(di) < 1e-12f)
				{
					if (oi < -ext || oi > ext) return false;
					continue;
				}
				float inv = 1f / di;
				float a = (-ext - oi) * inv, b = (ext - oi) * inv;
				float sign = -1f;                     // entering through the -ax face when moving along +ax
				if (a > b) { float tmp = a; a = b; b = tmp; sign = 1f; }
				if (a > tEnter) { tEnter = a; enterAxis = i; enterSign = sign; }
				if (b < tExit) tExit = b;
				if (tEnter > tExit) return false;
			}
			if (enterAxis < 0 || tEnter < 0f || tEnter > maxDist) return false;   // parallel inside, starts inside, or too far
			dist = tEnter;
			normal = s.Axis(enterAxis) * enterSign;
			return true;
		}

		static Vector3 ClosestPointOnBox(ref Shape s, Vector3 p)
		{
			Vector3 d = p - s.c;
			Vector3 q = s.c;
			for (int i = 0; i < 3; i++)
			{
				Vector3 ax = s.Axis(i);
				float ext = s.Ext(i);
				float v = Math.Clamp(Vector3.Dot(d, ax), -ext, ext);
				q += ax * v;
			}
			return q;
		}

		static bool InsideBox(ref Shape s, Vector3 p, float margin)
		{
			Vector3 d = p - s.c;
			return Math.Abs(Vector3.Dot(d, s.a0)) <= s.e.x + margin
				&& Math.Abs(Vector3.Dot(d, s.a1)) <= s.e.y + margin
				&& Math.Abs(Vector3.Dot(d, s.a2)) <= s.e.z + margin;
		}

		static void BoxCorners(ref Shape s, Vector3[] v)
		{
			Vector3 x = s.a0 * s.e.x, y = s.a1 * s.e.y, z = s.a2 * s.e.z;
			int k = 0;
			for (int i = -1; i <= 1; i += 2)
				for (int j = -1; j <= 1; j += 2)
					for (int l = -1; l <= 1; l += 2)
						v[k++] = s.c + x * i + y * j + z * l;
		}

		static float Project(ref Shape s, Vector3 axis)
		{
			return s.e.x * Math.Abs(Vector3.Dot(s.a0, axis)) + s.e.y * Math.Abs(Vector3.Dot(s.a1, axis)) + s.e.z * Math.Abs(Vector3.Dot(s.a2, axis));
		}

		static readonly Vector3[] s_cornersA = new Vector3[8];
		static readonly Vector3[] s_cornersB = new Vector3[8];

		// Narrow phase. normal points from b towards a; overlap > 0 means penetration, > -margin counts as touching.
		internal static bool Contact(ref Shape a, ref Shape b, float margin, out Vector3 normal, out float overlap, List<Vector3> points)
		{
			normal = Vector3.up;
			overlap = 0f;
			points.Clear();
			if (a.sphere && b.sphere)
			{
				Vector3 d = a.c - b.c;
				float dist = d.magnitude;
				overlap = a.e.x + b.e.x - dist;
				if (overlap < -margin) return false;
				normal = dist > 1e-6f ? d * (1f / dist) : Vector3.up;
				points.Add(b.c + normal * (b.e.x - Math.Max(overlap, 0f) * 0.5f));
				return true;
			}
			if (a.sphere || b.sphere)
			{
				bool flip = b.sphere;                 // sphere is made "a" below
				Shape sp = flip ? b : a;
				Shape bx = flip ? a : b;
				Vector3 q = ClosestPointOnBox(ref bx, sp.c);
				Vector3 d = sp.c - q;
				float dist = d.magnitude;
				if (dist > 1e-6f)
				{
					overlap = sp.e.x - dist;
					normal = d * (1f / dist);
				}
				else
				{
					Vector3 rel = sp.c - bx.c;
					float bestGap = float.PositiveInfinity;
					for (int i = 0; i < 3; i++)
					{
						float p = Vector3.Dot(rel, bx.Axis(i));
						float gap = bx.Ext(i) - Math.Abs(p);
						if (gap < bestGap)
						{
							bestGap = gap;
							normal = bx.Axis(i) * (p >= 0f ? 1f : -1f);
						}
					}
					overlap = sp.e.x + bestGap;
					q = sp.c + normal * bestGap;
				}
				if (overlap < -margin) return false;
				points.Add(q);
				if (flip) normal = -normal;
				return true;
			}

			// box against box: separating axes (3 + 3 face axes, 9 edge cross products)
			Vector3 t = a.c - b.c;
			float best = float.PositiveInfinity;
			Vector3 bestAxis = Vector3.up;
			for (int k = 0; k < 15; k++)
			{
				Vector3 L;
				bool edge = false;
				if (k < 3) L = a.Axis(k);
				else if (k < 6) L = b.Axis(k - 3);
				else
				{
					L = Vector3.Cross(a.Axis((k - 6) / 3), b.Axis((k - 6) % 3));
					float len = L.magnitude;
					if (len < 1e-4f) continue;
					L = L * (1f / len);
					edge = true;
				}
				float dist = Vector3.Dot(t, L);
				float ov = Project(ref a, L) + Project(ref b, L) - Math.Abs(dist);
				if (ov < -margin) return false;
				float score = edge ? ov * 1.05f + 1e-4f : ov;    // prefer face normals
				if (score < best)
				{
					best = score;
					overlap = ov;
					bestAxis = dist >= 0f ? L : -L;
				}
			}
			normal = bestAxis;

			// contact points: corners of either box inside the other, deepest first
			BoxCorners(ref a, s_cornersA);
			BoxCorners(ref b, s_cornersB);
			float tol = margin + 1e-4f;
			List<KeyValuePair<float, Vector3>> found = s_found;
			found.Clear();
			for (int i = 0; i < 8; i++)
			{
				if (InsideBox(ref b, s_cornersA[i], tol))
					found.Add(new KeyValuePair<float, Vector3>(Vector3.Dot(s_cornersA[i], normal), s_cornersA[i]));
				if (InsideBox(ref a, s_cornersB[i], tol))
					found.Add(new KeyValuePair<float, Vector3>(-Vector3.Dot(s_cornersB[i], normal), s_cornersB[i]));
			}
			if (found.Count == 0)
			{
				Vector3 p1 = ClosestPointOnBox(ref b, a.c);
				Vector3 p2 = ClosestPointOnBox(ref a, p1);
				points.Add((p1 + p2) * 0.5f);
				return true;
			}
			found.Sort((x, y) => x.Key.CompareTo(y.Key));
			for (int i = 0; i < found.Count && points.Count < 4; i++)
				points.Add(found[i].Value);
			return true;
		}

		static readonly List<KeyValuePair<float, Vector3>> s_found = new List<KeyValuePair<float, Vector3>>();

		// ---- the fixed step ----

		sealed class Entry
		{
			public Collider collider;
			public Rigidbody body;
			public int bodyIndex;
			public Shape shape;
		}

		sealed class TouchState
		{
			public Collider a, b;
			public bool trigger;
			public bool alive;
		}

		sealed class PendingContact
		{
			public Entry a, b;
			public Vector3 normal;
			public float overlap;
			public Vector3[] points;
			public Vector3 relVel;      // velocity of b relative to a at the contact, before push-out
		}

		static readonly Dictionary<long, TouchState> s_touching = new Dictionary<long, TouchState>();
		static readonly List<Entry> s_entries = new List<Entry>();
		static readonly List<Rigidbody> s_bodies = new List<Rigidbody>();
		static readonly List<Vector3> s_bodyMove = new List<Vector3>();
		static readonly List<Vector3> s_points = new List<Vector3>();

		// Engine reset: forget ignored pairs, contact state and gravity changes.
		internal static void ResetState()
		{
			s_ignored.Clear();
			s_touching.Clear();
			s_entries.Clear();
			s_bodies.Clear();
			s_gravity = new Vector3(0f, -9.81f, 0f);
		}

		// Called by the frame loop at each fixed step: integrate the bodies, find contacts, push out, send messages.
		internal static void Simulate(float dt)
		{
			s_bodies.Clear();
			foreach (Rigidbody rb in s_rigidbodies.Get())
			{
				if (rb != null)
					s_bodies.Add(rb);
			}
			for (int i = 0; i < s_bodies.Count; i++)
				s_bodies[i].Integrate(dt, s_gravity);

			// gather colliders with their body and world shape
			s_entries.Clear();
			s_dynamic.Clear();
			Dictionary<GameObject, int> bodyIndex = s_bodyIndex;
			bodyIndex.Clear();
			for (int i = 0; i < s_bodies.Count; i++)
				bodyIndex[s_bodies[i].gameObject] = i;
			List<Collider> colliders = s_colliders.Get();
			for (int ci = 0; ci < colliders.Count; ci++)
			{
				Collider c = colliders[ci];
				if (c == null || !c.enabled) continue;
				Entry e = new Entry();
				e.collider = c;
				e.bodyIndex = -1;
				if (bodyIndex.Count > 0)
				{
					for (Transform t = c.transform; t != null; t = t.parent)
					{
						int bi;
						if (bodyIndex.TryGetValue(t.gameObject, out bi)) { e.bodyIndex = bi; e.body = s_bodies[bi]; break; }
					}
				}
				e.shape = c.ComputeShape();
				if (e.body != null) s_dynamic.Add(s_entries.Count);
				s_entries.Add(e);
			}

			// pairs: each collider of a body against every other collider (bounds first), each pair once
			List<PendingContact> contacts = new List<PendingContact>();
			foreach (TouchState tt in s_touching.Values) tt.alive = false;
			for (int di = 0; di < s_dynamic.Count; di++)
			{
				int ia = s_dynamic[di];
				Entry a = s_entries[ia];
				float offA = a.collider.contactOffset;
				for (int ib = 0; ib < s_entries.Count; ib++)
				{
					Entry b = s_entries[ib];
					if (ib == ia || ReferenceEquals(a.body, b.body)) continue;
					if (b.body != null && ib < ia) continue;   // body-body pairs are taken from the lower index
					float m = offA + b.collider.contactOffset;
					if (a.shape.min.x > b.shape.max.x + m || b.shape.min.x > a.shape.max.x + m) continue;
					if (a.shape.min.y > b.shape.max.y + m || b.shape.min.y > a.shape.max.y + m) continue;
					if (a.shape.min.z > b.shape.max.z + m || b.shape.min.z > a.shape.max.z + m) continue;
					long key = PairKey(a.collider, b.collider);
					if (s_ignored.Contains(key)) continue;
					// Layers are not tested when pairing, so every pair can collide whatever its
					// layers. Unity skips pairs whose layers are disabled in the layer collision
					// matrix.
					bool trigger = a.collider.isTrigger || b.collider.isTrigger;
					Vector3 n;
					float ov;
					if (!Contact(ref a.shape, ref b.shape, trigger ? 0f : m, out n, out ov, s_points)) continue;
					if (trigger && ov < 0f) continue;

					TouchState touch;
					if (!s_touching.TryGetValue(key, out touch))
					{
						touch = new TouchState();
						touch.a = a.collider;
						touch.b = b.collider;
						touch.trigger = trigger;
						s_touching[key] = touch;
						s_newTouches.Add(key);
					}
					if (touch.alive) continue;
					touch.alive = true;
					if (!trigger)
					{
						PendingContact pc = new PendingContact();
						// keep the touch's own order so both sides are reported consistently
						bool swap = !ReferenceEquals(touch.a, a.collider);
						pc.a = swap ? b : a;
						pc.b = swap ? a : b;
						pc.normal = swap ? -n : n;
						pc.overlap = ov;
						pc.points = s_points.ToArray();
						Vector3 p0 = pc.points[0];
						Vector3 va = pc.a.body != null ? pc.a.body.PointVelocity(p0) : Vector3.zero;
						Vector3 vb = pc.b.body != null ? pc.b.body.PointVelocity(p0) : Vector3.zero;
						pc.relVel = vb - va;
						contacts.Add(pc);
					}
				}
			}

			// push-out along the normal, and no velocity into the surface
			s_bodyMove.Clear();
			for (int i = 0; i < s_bodies.Count; i++) s_bodyMove.Add(Vector3.zero);
			foreach (PendingContact pc in contacts)
				Resolve(pc);
			for (int i = 0; i < s_bodies.Count; i++)
			{
				if (s_bodyMove[i] != Vector3.zero && s_bodies[i] != null)
					s_bodies[i].transform.position = s_bodies[i].transform.position + s_bodyMove[i];
			}

			// messages: enter / stay for current touches, exit for those that ended
			Dictionary<long, PendingContact> byKey = s_byKey;
			byKey.Clear();
			foreach (PendingContact pc in contacts)
				byKey[PairKey(pc.a.collider, pc.b.collider)] = pc;

			List<long> keys = new List<long>(s_touching.Keys);
			foreach (long key in keys)
			{
				TouchState touch = s_touching[key];
				if (!touch.alive)
				{
					s_touching.Remove(key);
					if (touch.a == null || touch.b == null) continue;
					if (!touch.a.gameObject.activeInHierarchy || !touch.b.gameObject.activeInHierarchy) continue;
					if (!touch.a.enabled || !touch.b.enabled) continue;
					if (touch.trigger) SendTrigger("OnTriggerExit", touch.a, touch.b);
					else SendCollision("OnCollisionExit", touch.a, touch.b, null);
					continue;
				}
				if (touch.a == null || touch.b == null) continue;
				// Touches are never put to sleep, so a resting contact gets OnCollisionStay at
				// every step. Unity stops sending stay messages once the bodies involved are
				// asleep.
				bool isNew = s_newTouches.Contains(key);
				if (touch.trigger)
					SendTrigger(isNew ? "OnTriggerEnter" : "OnTriggerStay", touch.a, touch.b);
				else
				{
					PendingContact pc;
					byKey.TryGetValue(key, out pc);
					SendCollision(isNew ? "OnCollisionEnter" : "OnCollisionStay", touch.a, touch.b, pc);
				}
			}
			s_newTouches.Clear();
		}

		static readonly ActiveList<Collider> s_colliders = new ActiveList<Collider>();
		static readonly ActiveList<Rigidbody> s_rigidbodies = new ActiveList<Rigidbody>();
		static readonly Dictionary<GameObject, int> s_bodyIndex = new Dictionary<GameObject, int>();
		static readonly List<int> s_dynamic = new List<int>();
		static readonly HashSet<long> s_newTouches = new HashSet<long>();
		static readonly Dictionary<long, PendingContact> s_byKey = new Dictionary<long, PendingContact>();

		static void Resolve(PendingContact pc)
		{
			int ia = pc.a.bodyIndex, ib = pc.b.bodyIndex;
			Vector3 n = pc.normal;
			Vector3 moved = (ia >= 0 ? s_bodyMove[ia] : Vector3.zero) - (ib >= 0 ? s_bodyMove[ib] : Vector3.zero);
			float pen = pc.overlap - Vector3.Dot(moved, n);   // what earlier push-outs already removed
			float wa = ia >= 0 ? 1f / s_bodies[ia].mass : 0f;
			float wb = ib >= 0 ? 1f / s_bodies[ib].mass : 0f;
			float w = wa + wb;
			if (w <= 0f) return;
			if (pen > 0f)
			{
				if (ia >= 0) s_bodyMove[ia] = s_bodyMove[ia] + n * (pen * wa / w);
				if (ib >= 0) s_bodyMove[ib] = s_bodyMove[ib] - n * (pen * wb / w);
			}
			Vector3 va = ia >= 0 ? s_bodies[ia].velocity : Vector3.zero;
			Vector3 vb = ib >= 0 ? s_bodies[ib].velocity : Vector3.zero;
			float vn = Vector3.Dot(va - vb, n);
			// Only the velocity into the surface is removed: there is no bounce and no friction,
			// no PhysicMaterial value is read, and angular velocity is left unchanged. Unity
			// combines the two materials' friction and bounciness, and its contacts also change
			// spin.
			if (vn < 0f)
			{
				float j = -vn / w;
				if (ia >= 0) s_bodies[ia].velocity = va + n * (j * wa);
				if (ib >= 0) s_bodies[ib].velocity = vb - n * (j * wb);
			}
		}

		static void Send(GameObject go, GameObject alsoGo, string message, object arg)
		{
			if (go != null && go.activeInHierarchy) go.SendMessageInternal(message, arg);
			if (alsoGo != null && !ReferenceEquals(alsoGo, go) && alsoGo.activeInHierarchy) alsoGo.SendMessageInternal(message, arg);
		}

		static void SendTrigger(string message, Collider a, Collider b)
		{
			Rigidbody ra = a.attachedRigidbody, rbB = b.attachedRigidbody;
			Send(a.gameObject, ra != null ? ra.gameObject : null, message, b);
			if (a == null || b == null) return;
			Send(b.gameObject, rbB != null ? rbB.gameObject : null, message, a);
		}

		static void SendCollision(string message, Collider a, Collider b, PendingContact pc)
		{
			Rigidbody ra = a.attachedRigidbody, rbB = b.attachedRigidbody;
			Collision ca = new Collision();
			ca.m_collider = b;
			ca.m_rigidbody = rbB;
			Collision cb = new Collision();
			cb.m_collider = a;
			cb.m_rigidbody = ra;
			int count = pc != null ? pc.points.Length : 0;
			ca.m_contacts = new ContactPoint[count];
			cb.m_contacts = new ContactPoint[count];
			for (int i = 0; i < count; i++)
			{
				ca.m_contacts[i] = new ContactPoint { m_point = pc.points[i], m_normal = pc.normal, m_otherCollider = b };
				cb.m_contacts[i] = new ContactPoint { m_point = pc.points[i], m_normal = -pc.normal, m_otherCollider = a };
			}
			if (pc != null)
			{
				ca.m_relativeVelocity = pc.relVel;
				cb.m_relativeVelocity = -pc.relVel;
			}
			Send(a.gameObject, ra != null ? ra.gameObject : null, message, ca);
			if (a == null || b == null) return;
			Send(b.gameObject, rbB != null ? rbB.gameObject : null, message, cb);
		}
	}
}
