// Stand-in for Unity's Camera (UnityEngine.Camera, CameraClearFlags): nothing is drawn, but the projection is real:
// a perspective from fieldOfView, the screen's (or target texture's) aspect and the clip planes, looking along the
// transform's +Z, for WorldToScreenPoint and ScreenPointToRay.
using System;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4,
	}

	public sealed class Camera : Behaviour
	{
		static Camera s_current;

		float m_fieldOfView = 60f;
		float m_near = 0.3f;
		float m_far = 1000f;
		float m_aspect = -1f;
		bool m_customProjection;
		Matrix4x4 m_projection;

		public float fieldOfView { get { return m_fieldOfView; } set { m_fieldOfView = value; } }
		public float nearClipPlane { get { return m_near; } set { m_near = value; } }
		public float farClipPlane { get { return m_far; } set { m_far = value; } }
		public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0f);
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public RenderTexture targetTexture { get; set; }

		// The camera being rendered: set only while Render() runs, null otherwise (as in the engine outside rendering).
		public static Camera current { get { return s_current; } }

		public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

		public float aspect
		{
			get
			{
				if (m_aspect > 0f)
					return m_aspect;
				int h = pixelHeight;
				return h > 0 ? (float)pixelWidth / h : 1f;
			}
			set { m_aspect = value; }
		}

		// Computed from fieldOfView, aspect and the clip planes until a matrix is set.
		public Matrix4x4 projectionMatrix
		{
			get { return m_customProjection ? m_projection : Matrix4x4.Perspective(m_fieldOfView, aspect, m_near, m_far); }
			set { m_projection = value; m_customProjection = true; }
		}

		// World to view space: the view space looks down -Z (as the engine's), so the camera's +Z forward maps to -Z.
		public Matrix4x4 worldToCameraMatrix
		{
			get
			{
				Matrix4x4 flip = Matrix4x4.Scale(new Vector3(1f, 1f, -1f));
				return flip * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
			}
		}

		public void Render()
		{
			Camera previous = s_current;
			s_current = this;
			s_current = previous;
		}

		// Viewport point: x, y 0..1 from the bottom left; z the distance in front of the camera along its forward.
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 view = worldToCameraMatrix.MultiplyPoint3x4(position);
			float w;
			Vector3 clip = projectionMatrix.MultiplyHomogeneous(view, 1f, out w);
			if (Math.Abs(w) < 1e-20f)
				w = 1e-20f;
			return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -view.z);
		}

		// Screen point in pixels from the bottom left; z the distance in front of the camera along its forward.
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		}

		// The ray from the near plane through the screen point (pixels from the bottom left).
		public Ray ScreenPointToRay(Vector3 position)
		{
			float nx = position.x / pixelWidth * 2f - 1f;
			float ny = position.y / pixelHeight * 2f - 1f;
			Matrix4x4 inv = (projectionMatrix * worldToCameraMatrix).inverse;
			float wn, wf;
			Vector3 pn = inv.MultiplyHomogeneous(new Vector3(nx, ny, -1f), 1f, out wn);
			Vector3 pf = inv.MultiplyHomogeneous(new Vector3(nx, ny, 1f), 1f, out wf);
			if (Math.Abs(wn) < 1e-20f || Math.Abs(wf) < 1e-20f)
				return new Ray(transform.position, transform.rotation * Vector3.forward);
			pn /= wn;
			pf /= wf;
			return new Ray(pn, pf - pn);
		}

		internal static void ResetState() { s_current = null; }
	}
}
