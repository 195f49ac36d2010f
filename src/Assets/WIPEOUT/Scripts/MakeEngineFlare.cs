using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds a procedural flare at Start from three nested square tubes that taper to a tip, then
/// scrolls its texture and drives the engine cone's emission each frame.
/// </summary>
public class MakeEngineFlare : MonoBehaviour {

	Mesh m_mesh;
	public Material m_material;
	MeshRenderer m_renderer;
	public GameObject m_engineConeGO;
	MeshRenderer m_engineConeMR;

	Vector2 m_offset = new Vector2(0, 0);
	Color m_colour = Color.black;
	float m_temperature = 0;

	int m_shaderMainTexID = -1;
	int m_shaderEmissionMapID = -1;
	int m_shaderEmissionScaleUIID = -1;
	int m_shaderEmissionColorID = -1;


	/// <summary>
	/// Add six indices to the index list that make a quad of two triangles.
	/// </summary>
	/// <param name='i'>The index list to append the indices to.</param>
	/// <param name='a'>The quad's first corner vertex index.</param>
	/// <param name='b'>The quad's second corner vertex index.</param>
	/// <param name='c'>The quad's third corner vertex index.</param>
	/// <param name='d'>The quad's fourth corner vertex index.</param>
	void AddQuad (List<int> i, int a, int b, int c, int d) {
		// Two triangles, a-b-c and a-c-d, so winding follows the order the corners are passed in.
		i.Add (a);
		i.Add (b);
		i.Add (c);
		i.Add (a);
		i.Add (c);
		i.Add (d);
	}

	// Use this for initialization
	void Start () {

		m_shaderMainTexID = Shader.PropertyToID("_MainTex");
		m_shaderEmissionMapID = Shader.PropertyToID ("_EmissionMap");
		m_shaderEmissionScaleUIID = Shader.PropertyToID ("_EmissionScaleUI");
		m_shaderEmissionColorID = Shader.PropertyToID ("_EmissionColor");

		m_mesh = new Mesh ();

		List<Vector3> vertList = new List<Vector3> ();
		List<Color>   colList = new List<Color> ();
		List<Vector2> uvList = new List<Vector2> ();
		List<int>     indexList = new List<int> ();

		int numSectors = 3;

		for (int j = 0; j < numSectors; j++) {
			// sectorU is 0, 0.5, 1 across the sectors; numSectors must stay above 1 for this
			// division.
			float sectorU = j / (float)(numSectors - 1);

			int numSegments = 3;
			int numSides = 4;

			for (int i = 0; i <= numSegments; i++) {
				
				float v = (float)i / (float)(numSegments);		// 0.0 - 1.0
				// Outer sectors are deeper (0.3 to 1) and wider (0.2 to 1); a quarter cosine
				// shrinks each ring to near zero at v = 1.
				float segmentDepth = v * Mathf.Lerp (0.3f, 1.0f, sectorU);
				float thisSize = Mathf.Cos (v * 3.1415f * 0.5f) * 0.5f * Mathf.Lerp (0.2f, 1.0f, sectorU);

				// Each ring adds numSides corners, in the order the AddQuad calls below rely on.
				vertList.Add (new Vector3 (-thisSize, thisSize, -segmentDepth));
				vertList.Add (new Vector3 (thisSize, thisSize, -segmentDepth));
				vertList.Add (new Vector3 (thisSize, -thisSize, -segmentDepth));
				vertList.Add (new Vector3 (-thisSize, -thisSize, -segmentDepth));

				// Outer shells are fainter: alpha goes from 0.25 down to 0.125.
				float alpha = Mathf.Lerp (0.25f, 0.125f, sectorU);
				colList.Add (new Color (1, 1, 1, alpha));
				colList.Add (new Color (1, 1, 1, alpha));
				colList.Add (new Color (1, 1, 1, alpha));
				colList.Add (new Color (1, 1, 1, alpha));


				// V follows depth so the scrolling texture runs along the tube.
				uvList.Add (new Vector2 (0.0f, segmentDepth));
				uvList.Add (new Vector2 (1.0f, segmentDepth));
				uvList.Add (new Vector2 (0.0f, segmentDepth));
				uvList.Add (new Vector2 (1.0f, segmentDepth));
			}

			for (int i = 0; i < numSegments; i++) {
				// k is the initial index at the base of the truncated cylinder
				int k = i * numSides + j * (numSegments + 1) * numSides;
				AddQuad (indexList, k, k + 1, k + 1 + numSides, k + numSides);
				AddQuad (indexList, k + 1, k + 2, k + 2 + numSides, k + 1 + numSides);
				AddQuad (indexList, k + 2, k + 3, k + 3 + numSides, k + 2 + numSides);
				// This quad wraps corner 3 back to corner 0 to close the tube.
				AddQuad (indexList, k + 3, k, k + numSides, k + 3 + numSides);
			}


		}

		m_mesh.vertices = vertList.ToArray ();
		m_mesh.uv = uvList.ToArray ();
		m_mesh.colors = colList.ToArray ();
		m_mesh.triangles = indexList.ToArray ();
		m_mesh.RecalculateNormals ();
		m_mesh.RecalculateBounds ();

		MeshFilter mf = GetComponent<MeshFilter> ();
		mf.sharedMesh = m_mesh;

		m_renderer = GetComponent<MeshRenderer> ();

		if(m_material!=null)
		{
			m_renderer.material = m_material;
		}

		if (m_engineConeGO != null) {
			m_engineConeMR = m_engineConeGO.GetComponent<MeshRenderer> ();
		}
	}
	
	// Update is called once per frame
	void Update () {
		
		// have a magic nice way of doing the velocity/feeling
		m_offset.y -= Time.smoothDeltaTime;
		// Keeps the offset within 0..1 so it never grows without bound.
		if( m_offset.y < 0.0f )
		{
			m_offset.y += 1.0f;
		}

		// Using .material gives this renderer its own material instance, so the scroll affects
		// only this flare.
		m_renderer.material.SetTextureOffset ("_MainTex", m_offset);
		m_renderer.material.SetTextureOffset ("_EmissionMap", m_offset);
			
		if (m_engineConeMR != null) {

			// Moves 5% of the way toward the z scale each frame; from 0 toward a steady 1 it
			// reaches half in about 14 frames.
			m_temperature = m_temperature * 0.95f + (transform.localScale.z) * 0.05f;
				
			m_engineConeMR.materials [0].SetFloat (m_shaderEmissionScaleUIID, Mathf.Lerp (0.0f, 2.0f, Mathf.Clamp01 (m_temperature)));

			// The clamped temperature maps to emission scale 0..2 and to a grey 0..8 in every
			// channel, alpha included.
			float camG = Mathf.Lerp (0.0f, 8.0f, Mathf.Clamp01 (m_temperature));
			m_colour.r = camG;
			m_colour.g = camG;
			m_colour.b = camG;
			m_colour.a = camG;
			m_engineConeMR.materials [0].SetColor (m_shaderEmissionColorID, m_colour);

		}
	}
}
