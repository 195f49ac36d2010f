using UnityEngine;
using System.IO;


// lighting across the track, one per two spline points
[System.Serializable]
public class AISplineLighting
{
	[SerializeField]
	public Vector3			m_right;
	[SerializeField]
	public float			m_halfWidth;
	[SerializeField]
	public Color			m_leftColour;
	[SerializeField]
	public Color			m_rightColour;

	public Vector3 GetRightVector()
	{
		return m_right;
	}

	// colour across the track at pos, segPos is the centre of the track
	// alpha is the specular scale
	public Color LerpColourQuick(Vector3 pos, Vector3 segPos)
	{
		float offset=Vector3.Dot(pos-segPos,m_right);
		float t=Mathf.Clamp01((offset+m_halfWidth)/(2.0f*m_halfWidth));

		return Color.Lerp(m_leftColour,m_rightColour,t);
	}

	public void ReadFromFile(BinaryReader bw)
	{
		m_right.x=bw.ReadSingle();
		m_right.y=bw.ReadSingle();
		m_right.z=bw.ReadSingle();

		m_halfWidth=bw.ReadSingle();

		m_leftColour.r=bw.ReadSingle();
		m_leftColour.g=bw.ReadSingle();
		m_leftColour.b=bw.ReadSingle();
		m_leftColour.a=bw.ReadSingle();

		m_rightColour.r=bw.ReadSingle();
		m_rightColour.g=bw.ReadSingle();
		m_rightColour.b=bw.ReadSingle();
		m_rightColour.a=bw.ReadSingle();
	}
}
