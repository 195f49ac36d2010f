// Small generic helpers for the host's scene and prefab builders: what the Unity editor does when objects are placed
// by hand (create, parent, pose, add components) and a few assets made in code (clips, materials, physic materials).
using UnityEngine;

namespace Example
{
	public static class Build
	{
		// A GameObject under parent (local identity pose), then the given components added in order (after parenting,
		// so an inactive parent holds back their Awake). Pass typeof(RectTransform) for a UI object.
		public static GameObject Go(string name, Transform parent = null, params System.Type[] comps)
		{
			GameObject go = new GameObject(name);
			if (parent != null)
				go.transform.SetParent(parent, false);
			if (comps != null)
			{
				foreach (System.Type t in comps)
					go.AddComponent(t);
			}
			return go;
		}

		// A GameObject carrying one component of type T; returns the component.
		public static T Go<T>(string name, Transform parent = null) where T : Component
		{
			return Add<T>(Go(name, parent));
		}

		// The component of type T on go, added when it has none.
		public static T Add<T>(GameObject go) where T : Component
		{
			T c = go.GetComponent<T>();
			if (c == null)
				c = go.AddComponent<T>();
			return c;
		}

		// Local pose (relative to the parent).
		public static GameObject Local(GameObject go, Vector3 pos, Quaternion rot)
		{
			go.transform.localPosition = pos;
			go.transform.localRotation = rot;
			return go;
		}

		public static GameObject Local(GameObject go, Vector3 pos)
		{
			go.transform.localPosition = pos;
			return go;
		}

		// World pose.
		public static GameObject At(GameObject go, Vector3 pos, Quaternion rot)
		{
			go.transform.position = pos;
			go.transform.rotation = rot;
			return go;
		}

		public static GameObject At(GameObject go, Vector3 pos)
		{
			go.transform.position = pos;
			return go;
		}

		// A UI object: RectTransform placed in screen pixels on a screen-space overlay canvas (pivot at its centre).
		public static RectTransform UiRect(string name, Transform parent, float centreX, float centreY, float width, float height)
		{
			GameObject go = Go(name, parent, typeof(RectTransform));
			RectTransform rt = go.GetComponent<RectTransform>();
			rt.pivot = new Vector2(0.5f, 0.5f);
			rt.sizeDelta = new Vector2(width, height);
			rt.position = new Vector3(centreX, centreY, 0f);
			return rt;
		}

		// A mono clip holding a short tone (44100 Hz).
		public static AudioClip Clip(string name, float seconds, float hz = 220f, float amplitude = 0.25f)
		{
			int frequency = 44100;
			int samples = Mathf.Max(1, (int)(seconds * frequency));
			AudioClip clip = AudioClip.Create(name, samples, 1, frequency, false);
			float[] data = new float[samples];
			for (int i = 0; i < samples; i++)
				data[i] = amplitude * Mathf.Sin(2f * Mathf.PI * hz * i / frequency);
			clip.SetData(data, 0);
			return clip;
		}

		public static Material Mat(string name)
		{
			Material m = new Material(Shader.Find("Standard"));
			m.name = name;
			return m;
		}

		public static PhysicMaterial PhysMat(string name)
		{
			PhysicMaterial m = new PhysicMaterial();
			m.name = name;
			return m;
		}

		// A child with a MeshRenderer (and MeshFilter) using a material of the given name.
		public static MeshRenderer MeshChild(string name, Transform parent, string materialName = null)
		{
			GameObject go = Go(name, parent, typeof(MeshFilter), typeof(MeshRenderer));
			MeshRenderer r = go.GetComponent<MeshRenderer>();
			r.sharedMaterial = Mat(materialName ?? name);
			return r;
		}

		// A box-shaped mesh (8 corners, 12 triangles).
		public static Mesh BoxMesh(string name, Vector3 centre, Vector3 size)
		{
			Vector3 h = size * 0.5f;
			Vector3[] v = new Vector3[8];
			for (int i = 0; i < 8; i++)
				v[i] = centre + new Vector3((i & 1) != 0 ? h.x : -h.x, (i & 2) != 0 ? h.y : -h.y, (i & 4) != 0 ? h.z : -h.z);
			Mesh m = new Mesh();
			m.name = name;
			m.vertices = v;
			m.triangles = new int[] {
				0, 2, 1, 1, 2, 3,  4, 5, 6, 5, 7, 6,  0, 1, 4, 1, 5, 4,
				2, 6, 3, 3, 6, 7,  0, 4, 2, 2, 4, 6,  1, 3, 5, 3, 7, 5 };
			m.RecalculateBounds();
			return m;
		}

		public static BoxCollider Box(GameObject go, Vector3 centre, Vector3 size, PhysicMaterial material = null, bool trigger = false)
		{
			BoxCollider b = go.AddComponent<BoxCollider>();
			b.center = centre;
			b.size = size;
			b.isTrigger = trigger;
			if (material != null)
				b.material = material;
			return b;
		}
	}
}
