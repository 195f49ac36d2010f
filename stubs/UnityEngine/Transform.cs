// Stand-in for UnityEngine.Transform (hierarchy, local and world pose, rotation helpers), RectTransform and Space.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space
	{
		World = 0,
		Self = 1,
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal List<Transform> m_children = new List<Transform>();
		internal Vector3 m_localPosition = new Vector3(0f, 0f, 0f);
		internal Quaternion m_localRotation = new Quaternion(0f, 0f, 0f, 1f);
		internal Vector3 m_localScale = new Vector3(1f, 1f, 1f);

		internal Transform()
		{
		}

		// --- hierarchy ---

		public Transform parent
		{
			get { return m_parent; }
			set { SetParent(value, true); }
		}

		public int childCount
		{
			get { return m_children.Count; }
		}

		public Transform GetChild(int index)
		{
			return m_children[index];
		}

		public void SetParent(Transform parent)
		{
			SetParent(parent, true);
		}

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (parent == m_parent)
				return;
			for (Transform p = parent; (object)p != null; p = p.m_parent)
			{
				if (p == this)
				{
					Debug.LogError("SetParent: a transform cannot be parented under itself or its children");
					return;
				}
			}
			Vector3 pos = Vector3.zero;
			Quaternion rot = Quaternion.identity;
			Vector3 lossy = Vector3.one;
			if (worldPositionStays)
			{
				pos = position;
				rot = rotation;
				lossy = lossyScale;
			}
			GameObject go = m_gameObject;
			bool before = go.activeInHierarchy;
			if ((object)m_parent != null)
				m_parent.m_children.Remove(this);
			m_parent = null;
			if ((object)parent != null)
				AttachToParentRaw(parent);
			EngineHost.s_hierarchyVersion++;
			if (worldPositionStays)
			{
				rotation = rot;
				position = pos;
				if ((object)m_parent != null)
				{
					Vector3 ps = m_parent.lossyScale;
					m_localScale = new Vector3(Div(lossy.x, ps.x), Div(lossy.y, ps.y), Div(lossy.z, ps.z));
				}
				else
				{
					m_localScale = lossy;
				}
			}
			bool after = go.activeInHierarchy;
			if (before != after)
			{
				if (after)
					EngineHost.ActivateTree(go);
				else
					EngineHost.DeactivateTree(go);
			}
		}

		static float Div(float a, float b)
		{
			return b == 0f ? a : a / b;
		}

		internal void AttachToParentRaw(Transform parent)
		{
			m_parent = parent;
			parent.m_children.Add(this);
			EngineHost.s_hierarchyVersion++;
		}

		internal void DetachRaw()
		{
			if ((object)m_parent != null)
				m_parent.m_children.Remove(this);
			m_parent = null;
			EngineHost.s_hierarchyVersion++;
		}

		internal virtual void CopyLocalFrom(Transform other)
		{
			m_localPosition = other.m_localPosition;
			m_localRotation = other.m_localRotation;
			m_localScale = other.m_localScale;
		}

		public Transform Find(string name)
		{
			if (name == null)
				return null;
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				if (part.Length == 0)
					continue;
				Transform found = null;
				for (int i = 0; i < t.m_children.Count; i++)
				{
					if (t.m_children[i].m_gameObject.name == part)
					{
						found = t.m_children[i];
						break;
					}
				}
				if ((object)found == null)
					return null;
				t = found;
			}
			return t;
		}

		public Transform FindChild(string name)
		{
			return Find(name);
		}

		public IEnumerator GetEnumerator()
		{
			// This enumerates a copy of the child list, so reparenting or adding children inside a
			// foreach neither skips nor repeats any of them; Unity's enumerator reads the live
			// children by index.
			return new List<Transform>(m_children).GetEnumerator();
		}

		// --- local pose ---

		public Vector3 localPosition
		{
			get { return m_localPosition; }
			set { m_localPosition = value; }
		}

		public Quaternion localRotation
		{
			get { return m_localRotation; }
			set { m_localRotation = Normalize(value); }
		}

		public Vector3 localScale
		{
			get { return m_localScale; }
			set { m_localScale = value; }
		}

		// --- world pose ---

		public Vector3 position
		{
			get { return (object)m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
			set { m_localPosition = (object)m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get
			{
				Quaternion q = m_localRotation;
				for (Transform p = m_parent; (object)p != null; p = p.m_parent)
					q = p.m_localRotation * q;
				return q;
			}
			set
			{
				if ((object)m_parent == null)
					m_localRotation = Normalize(value);
				else
					m_localRotation = Normalize(Inverse(m_parent.rotation) * value);
			}
		}

		public Vector3 eulerAngles
		{
			get { return ToEuler(rotation); }
			set { rotation = Quaternion.Euler(value.x, value.y, value.z); }
		}

		public Vector3 lossyScale
		{
			get
			{
				// This multiplies the local scales component by component up the parents and
				// ignores their rotations, so under a rotated parent with non-uniform scale it
				// differs from Unity, which derives lossyScale from the world matrix.
				Vector3 s = m_localScale;
				for (Transform p = m_parent; (object)p != null; p = p.m_parent)
					s = new Vector3(s.x * p.m_localScale.x, s.y * p.m_localScale.y, s.z * p.m_localScale.z);
				return s;
			}
		}

		public Vector3 forward
		{
			get { return rotation * new Vector3(0f, 0f, 1f); }
			set { rotation = LookRotation(value, new Vector3(0f, 1f, 0f)); }
		}

		public Vector3 up
		{
			get { return rotation * new Vector3(0f, 1f, 0f); }
			set { rotation = FromToRotation(new Vector3(0f, 1f, 0f), value); }
		}

		public Vector3 right
		{
			get { return rotation * new Vector3(1f, 0f, 0f); }
			set { rotation = FromToRotation(new Vector3(1f, 0f, 0f), value); }
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				float[] m = LocalMatrix();
				for (Transform p = m_parent; (object)p != null; p = p.m_parent)
					m = Mul(p.LocalMatrix(), m);
				return ToMatrix(m);
			}
		}

		// --- space conversion ---

		public Vector3 TransformPoint(Vector3 p)
		{
			for (Transform t = this; (object)t != null; t = t.m_parent)
				p = t.m_localPosition + t.m_localRotation * Scale(t.m_localScale, p);
			return p;
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if ((object)m_parent != null)
				p = m_parent.InverseTransformPoint(p);
			return InvScale(m_localScale, Inverse(m_localRotation) * (p - m_localPosition));
		}

		// --- rotation helpers ---

		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			Rotate(xAngle, yAngle, zAngle, Space.Self);
		}

		public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(xAngle, yAngle, zAngle);
			if (relativeTo == Space.Self)
				localRotation = m_localRotation * q;
			else
				rotation = q * rotation;
		}

		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			Quaternion q = AngleAxis(angle, axis);
			if (relativeTo == Space.Self)
				localRotation = m_localRotation * q;
			else
				rotation = q * rotation;
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public void LookAt(Vector3 worldPosition)
		{
			LookAt(worldPosition, new Vector3(0f, 1f, 0f));
		}

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 d = worldPosition - position;
			if (d.sqrMagnitude < 1e-12f)
				return;
			rotation = LookRotation(d, worldUp);
		}

		// --- plain quaternion / matrix arithmetic used above ---

		static Vector3 Scale(Vector3 s, Vector3 v)
		{
			return new Vector3(s.x * v.x, s.y * v.y, s.z * v.z);
		}

		static Vector3 InvScale(Vector3 s, Vector3 v)
		{
			return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
		}

		internal static Quaternion Inverse(Quaternion q)
		{
			float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
			if (n < 1e-20f)
				return new Quaternion(0f, 0f, 0f, 1f);
			return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
		}

		static Quaternion Normalize(Quaternion q)
		{
			float n = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
			if (n < 1e-10f)
				return new Quaternion(0f, 0f, 0f, 1f);
			if (Math.Abs(n - 1f) < 1e-6f)
				return q;
			return new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
		}

		internal static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			float len = axis.magnitude;
			if (len < 1e-10f)
				return new Quaternion(0f, 0f, 0f, 1f);
			double half = angle * Math.PI / 360.0;
			float s = (float)Math.Sin(half) / len;
			return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
		}

		internal static Quaternion FromToRotation(Vector3 from, Vector3 to)
		{
			Vector3 a = from.normalized;
			Vector3 b = to.normalized;
			float d = Vector3.Dot(a, b);
			if (d < -0.999999f)
			{
				Vector3 axis = Vector3.Cross(new Vector3(1f, 0f, 0f), a);
				if (axis.sqrMagnitude < 1e-6f)
					axis = Vector3.Cross(new Vector3(0f, 1f, 0f), a);
				return AngleAxis(180f, axis);
			}
			Vector3 c = Vector3.Cross(a, b);
			return Normalize(new Quaternion(c.x, c.y, c.z, 1f + d));
		}

		internal static Quaternion LookRotation(Vector3 forward, Vector3 up)
		{
			Vector3 z = forward.normalized;
			if (z.sqrMagnitude < 1e-12f)
				return new Quaternion(0f, 0f, 0f, 1f);
			Vector3 x = Vector3.Cross(up, z);
			if (x.sqrMagnitude < 1e-12f)
				return FromToRotation(new Vector3(0f, 0f, 1f), z);
			x = x.normalized;
			Vector3 y = Vector3.Cross(z, x);
			// rotation matrix columns x, y, z
			float m00 = x.x, m01 = y.x, m02 = z.x;
			float m10 = x.y, m11 = y.y, m12 = z.y;
			float m20 = x.z, m21 = y.z, m22 = z.z;
			float trace = m00 + m11 + m22;
			float qx, qy, qz, qw;
			if (trace > 0f)
			{
				float s = (float)Math.Sqrt(trace + 1f) * 2f;
				qw = 0.25f * s;
				qx = (m21 - m12) / s;
				qy = (m02 - m20) / s;
				qz = (m10 - m01) / s;
			}
			else if (m00 > m11 && m00 > m22)
			{
				float s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
				qw = (m21 - m12) / s;
				qx = 0.25f * s;
				qy = (m01 + m10) / s;
				qz = (m02 + m20) / s;
			}
			else if (m11 > m22)
			{
				float s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
				qw = (m02 - m20) / s;
				qx = (m01 + m10) / s;
				qy = 0.25f * s;
				qz = (m12 + m21) / s;
			}
			else
			{
				float s = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
				qw = (m10 - m01) / s;
				qx = (m02 + m20) / s;
				qy = (m12 + m21) / s;
				qz = 0.25f * s;
			}
			return Normalize(new Quaternion(qx, qy, qz, qw));
		}

		// Euler angles (degrees, 0..360) in Unity's order: z, then x, then y.
		internal static Vector3 ToEuler(Quaternion q)
		{
			float x = q.x, y = q.y, z = q.z, w = q.w;
			float m12 = 2f * (y * z - w * x);
			double ex, ey, ez;
			if (m12 < -0.99999f || m12 > 0.99999f)
			{
				ex = m12 < 0f ? Math.PI / 2 : -Math.PI / 2;
				float m00 = 1f - 2f * (y * y + z * z);
				float m20 = 2f * (x * z - w * y);
				ey = Math.Atan2(-m20, m00);
				ez = 0.0;
			}
			else
			{
				ex = Math.Asin(-m12);
				float m02 = 2f * (x * z + w * y);
				float m22 = 1f - 2f * (x * x + y * y);
				float m10 = 2f * (x * y + w * z);
				float m11 = 1f - 2f * (x * x + z * z);
				ey = Math.Atan2(m02, m22);
				ez = Math.Atan2(m10, m11);
			}
			return new Vector3(Deg(ex), Deg(ey), Deg(ez));
		}

		static float Deg(double r)
		{
			double d = r * 180.0 / Math.PI;
			d %= 360.0;
			if (d < 0.0)
				d += 360.0;
			if (d >= 360.0)
				d -= 360.0;
			return (float)d;
		}

		// 4x4 row-major arrays
		float[] LocalMatrix()
		{
			Quaternion q = m_localRotation;
			float x = q.x, y = q.y, z = q.z, w = q.w;
			Vector3 s = m_localScale;
			Vector3 t = m_localPosition;
			return new float[]
			{
				(1f - 2f * (y * y + z * z)) * s.x, 2f * (x * y - w * z) * s.y, 2f * (x * z + w * y) * s.z, t.x,
				2f * (x * y + w * z) * s.x, (1f - 2f * (x * x + z * z)) * s.y, 2f * (y * z - w * x) * s.z, t.y,
				2f * (x * z - w * y) * s.x, 2f * (y * z + w * x) * s.y, (1f - 2f * (x * x + y * y)) * s.z, t.z,
				0f, 0f, 0f, 1f,
			};
		}

		static float[] Mul(float[] a, float[] b)
		{
			float[] m = new float[16];
			for (int r = 0; r < 4; r++)
			{
				for (int c = 0; c < 4; c++)
				{
					float sum = 0f;
					for (int k = 0; k < 4; k++)
						sum += a[r * 4 + k] * b[k * 4 + c];
					m[r * 4 + c] = sum;
				}
			}
			return m;
		}

		static Matrix4x4 ToMatrix(float[] m)
		{
			Matrix4x4 result = new Matrix4x4();
			for (int r = 0; r < 4; r++)
			{
				for (int c = 0; c < 4; c++)
					result[r, c] = m[r * 4 + c];
			}
			return result;
		}
	}

	public sealed class RectTransform : Transform
	{
		Vector2 m_anchorMin = new Vector2(0.5f, 0.5f);
		Vector2 m_anchorMax = new Vector2(0.5f, 0.5f);
		Vector2 m_sizeDelta = new Vector2(100f, 100f);
		Vector2 m_pivot = new Vector2(0.5f, 0.5f);

		internal RectTransform()
		{
		}

		internal override void CopyLocalFrom(Transform other)
		{
			base.CopyLocalFrom(other);
			RectTransform r = other as RectTransform;
			if ((object)r != null)
			{
				m_anchorMin = r.m_anchorMin;
				m_anchorMax = r.m_anchorMax;
				m_sizeDelta = r.m_sizeDelta;
				m_pivot = r.m_pivot;
			}
		}

		public Vector2 sizeDelta
		{
			get { return m_sizeDelta; }
			set { m_sizeDelta = value; }
		}

		public Vector2 pivot
		{
			get { return m_pivot; }
			set { m_pivot = value; }
		}

		// Size from the parent's rect and the anchors, plus sizeDelta.
		Vector2 Size()
		{
			RectTransform p = m_parent as RectTransform;
			float w = m_sizeDelta.x;
			float h = m_sizeDelta.y;
			if ((object)p != null && (m_anchorMin.x != m_anchorMax.x || m_anchorMin.y != m_anchorMax.y))
			{
				Rect pr = p.rect;
				w += pr.width * (m_anchorMax.x - m_anchorMin.x);
				h += pr.height * (m_anchorMax.y - m_anchorMin.y);
			}
			return new Vector2(w, h);
		}

		public Rect rect
		{
			get
			{
				Vector2 size = Size();
				return new Rect(-m_pivot.x * size.x, -m_pivot.y * size.y, size.x, size.y);
			}
		}

		// The point in the parent's local space the anchored position is measured from.
		Vector2 AnchorReference()
		{
			RectTransform p = m_parent as RectTransform;
			if ((object)p == null)
				return new Vector2(0f, 0f);
			Rect pr = p.rect;
			float ax = m_anchorMin.x + (m_anchorMax.x - m_anchorMin.x) * m_pivot.x;
			float ay = m_anchorMin.y + (m_anchorMax.y - m_anchorMin.y) * m_pivot.y;
			return new Vector2(pr.x + pr.width * ax, pr.y + pr.height * ay);
		}

		public Vector2 anchoredPosition
		{
			// This is derived from the stored localPosition, so a change to the parent's rect or
			// to this pivot (with stretched anchors) keeps localPosition and shifts
			// anchoredPosition; Unity instead keeps anchoredPosition and moves the rect.
			get
			{
				Vector2 a = AnchorReference();
				return new Vector2(m_localPosition.x - a.x, m_localPosition.y - a.y);
			}
			set
			{
				Vector2 a = AnchorReference();
				m_localPosition = new Vector3(value.x + a.x, value.y + a.y, m_localPosition.z);
			}
		}

		public Vector3 anchoredPosition3D
		{
			get
			{
				Vector2 a = anchoredPosition;
				return new Vector3(a.x, a.y, m_localPosition.z);
			}
			set
			{
				Vector2 a = AnchorReference();
				m_localPosition = new Vector3(value.x + a.x, value.y + a.y, value.z);
			}
		}
	}
}
