/*
 * Draws editor gizmos for a box region: a blue wire cube spanning -1 to 1 in local space and, when
 * selected, a grid of lines spaced by the three density values. ClearMesh removes any
 * LightProbeGroup on the same object.
 */
using UnityEngine;

public class LightProbeRegion : MonoBehaviour {

	public bool enableClickToAdd = false;
	[SerializeField]
	public float hDensity = 10, wDensity = 10, dDensity = 10;

	private float tileW = 1, tileH = 1, tileD = 1;

	public float HDensity {get { return hDensity;} }

	public float WDensity {get { return wDensity;} }

	public float DDensity {get { return dDensity;} }

	// Use this for initialization
	void Start () {

	}

	// Update is called once per frame
	void Update () {

	}

	public void ClearMesh()
	{
		DestroyLightProbeGroup ();
	}

	private void DestroyLightProbeGroup()
	{
		LightProbeGroup lpg = GetComponent<LightProbeGroup> ();
		if (lpg != null) {
			DestroyImmediate (lpg);
		}
	}

	void OnDestroy()
	{


	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.blue;

		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.DrawWireCube (new Vector3 (0, 0, 0), new Vector3 (tileW * 2, tileH * 2, tileD * 2));

		// Clamping each density to at least 1 keeps the grid step 2/density positive and no more
		// than 2, so the selected-grid loops always end.
		if (hDensity < 1)
			hDensity = 1;
		if (wDensity < 1)
			wDensity = 1;
		if (dDensity < 1)
			dDensity = 1;
	}

	public void OnDrawGizmosSelected() {
		OnDrawGizmos ();
		// A density of 10 gives a step of 0.2, walking from -1 toward 1 across the local cube.
		for (float px = -1; px <= 1; px += 2/HDensity) {
			for (float py = -1; py <= 1; py += 2/WDensity) {
				for (float pz = -1; pz <= 1; pz += 2/DDensity) {
					Gizmos.DrawLine (new Vector3(tileW, px, pz), new Vector3(-tileW, px, pz));
					Gizmos.DrawLine (new Vector3(py, px, tileD), new Vector3(py, px, -tileD));
					Gizmos.DrawLine (new Vector3(py, tileH, pz), new Vector3(py, -tileH, pz));
				}
			}
		}
	}
}
