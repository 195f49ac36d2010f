/*
 * Skews the camera's projection by writing horizontal and vertical obliqueness into its third
 * column, reapplied every frame so changes show live.
 */
using UnityEngine;

public class ObliqueFrustum : MonoBehaviour {

	public float horizObl;
	public float vertObl;
	public Camera m_camera;

	void SetObliqueness(){
		var mat = m_camera.projectionMatrix;
		mat[0,2] = horizObl;
		mat[1,2] = vertObl;
		m_camera.projectionMatrix = mat;
	}

	void Start(){
		m_camera = gameObject.GetComponent<Camera>();
		SetObliqueness();
	}

	void Update(){
		SetObliqueness();
	}
}
