// Stand-in for UnityEngine.Input, Touch, KeyCode and Gyroscope: keys and touches are set by the host; the gyroscope reads zero.
namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
		A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
		N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		RightShift = 303,
		LeftShift = 304,
		RightControl = 305,
		LeftControl = 306,
		Mouse0 = 323,
	}

	public struct Touch
	{
		int m_fingerId;
		Vector2 m_position;

		public int fingerId
		{
			get { return m_fingerId; }
			set { m_fingerId = value; }
		}

		public Vector2 position
		{
			get { return m_position; }
			set { m_position = value; }
		}
	}

	public class Gyroscope
	{
		public Vector3 rotationRateUnbiased
		{
			// Unity reports the device's measured rate in radians per second; this getter ignores
			// both device and host and always builds the zero vector.
			get { return new Vector3(0f, 0f, 0f); }
		}
	}

	public class Input
	{
		static Gyroscope s_gyro = new Gyroscope();

		public static bool GetKey(KeyCode key)
		{
			return EngineHost.KeyHeld(key);
		}

		// True during the frame in which the key went down.
		public static bool GetKeyDown(KeyCode key)
		{
			return EngineHost.KeyDown(key);
		}

		public static int touchCount
		{
			get { return EngineHost.s_touches.Length; }
		}

		public static Touch GetTouch(int index)
		{
			return EngineHost.s_touches[index];
		}

		public static Gyroscope gyro
		{
			get { return s_gyro; }
		}
	}
}
