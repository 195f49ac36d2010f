// Stand-in for Unity's animation curves (UnityEngine.AnimationCurve, Keyframe): keys with tangents, evaluated as a
// cubic Hermite between neighbouring keys and held at the end values outside them.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Keyframe
	{
		float m_Time;
		float m_Value;
		float m_InTangent;
		float m_OutTangent;
		int m_TangentMode;

		public Keyframe(float time, float value)
		{
			m_Time = time;
			m_Value = value;
			m_InTangent = 0f;
			m_OutTangent = 0f;
			m_TangentMode = 0;
		}

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			m_Time = time;
			m_Value = value;
			m_InTangent = inTangent;
			m_OutTangent = outTangent;
			m_TangentMode = 0;
		}

		public float time { get { return m_Time; } set { m_Time = value; } }
		public float value { get { return m_Value; } set { m_Value = value; } }
		public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
		public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
		public int tangentMode { get { return m_TangentMode; } set { m_TangentMode = value; } }

		public override string ToString() { return "Keyframe(" + m_Time + ", " + m_Value + ", " + m_InTangent + ", " + m_OutTangent + ")"; }
	}

	[Serializable]
	public class AnimationCurve
	{
		[SerializeField] Keyframe[] m_keys;

		public AnimationCurve(params Keyframe[] keys)
		{
			SetKeys(keys);
		}

		public AnimationCurve()
		{
			m_keys = new Keyframe[0];
		}

		// A copy of the keys, in time order; setting replaces them all.
		public Keyframe[] keys
		{
			get { return (Keyframe[])m_keys.Clone(); }
			set { SetKeys(value); }
		}

		public int length { get { return m_keys.Length; } }

		void SetKeys(Keyframe[] keys)
		{
			m_keys = keys != null ? (Keyframe[])keys.Clone() : new Keyframe[0];
			// Stable sort by time.
			for (int i = 1; i < m_keys.Length; i++)
			{
				Keyframe k = m_keys[i];
				int j = i - 1;
				while (j >= 0 && m_keys[j].time > k.time)
				{
					m_keys[j + 1] = m_keys[j];
					j--;
				}
				m_keys[j + 1] = k;
			}
		}

		public float Evaluate(float time)
		{
			int n = m_keys.Length;
			if (n == 0)
				return 0f;
			if (n == 1 || time <= m_keys[0].time)
				return m_keys[0].value;
			if (time >= m_keys[n - 1].time)
				return m_keys[n - 1].value;

			int i = 0;
			while (i < n - 2 && time >= m_keys[i + 1].time)
				i++;
			Keyframe a = m_keys[i];
			Keyframe b = m_keys[i + 1];
			float dt = b.time - a.time;
			if (dt <= 0f)
				return b.value;
			float m0 = a.outTangent;
			float m1 = b.inTangent;
			// An infinite tangent means a step: hold the left value until the next key.
			if (float.IsInfinity(m0) || float.IsInfinity(m1))
				return a.value;

			float t = (time - a.time) / dt;
			float t2 = t * t;
			float t3 = t2 * t;
			float h00 = 2f * t3 - 3f * t2 + 1f;
			float h10 = t3 - 2f * t2 + t;
			float h01 = -2f * t3 + 3f * t2;
			float h11 = t3 - t2;
			return h00 * a.value + h10 * dt * m0 + h01 * b.value + h11 * dt * m1;
		}
	}
}
