// Stand-in for the Curvy spline plug-in (CurvySpline, global namespace): a spline through the world positions
// of its child transforms, in child order; Interpolate(t) for t clamped to 0..1, each segment an equal share of t,
// linear or Catmull-Rom (the end points repeated to make the end tangents).
using UnityEngine;

public enum CurvyInterpolation
{
	Linear = 0,
	CatmullRom = 1
}

public class CurvySpline : MonoBehaviour
{
	public CurvyInterpolation Interpolation = CurvyInterpolation.CatmullRom;

	public Vector3 Interpolate(float tf, CurvyInterpolation interpolation)
	{
		Transform t = transform;
		int n = t.childCount;
		if (n == 0)
			return t.position;
		if (n == 1)
			return t.GetChild(0).position;

		if (!(tf > 0f))
			tf = 0f;
		else if (tf > 1f)
			tf = 1f;

		int segments = n - 1;
		float f = tf * segments;
		int i = (int)f;
		if (i > segments - 1)
			i = segments - 1;
		float u = f - i;

		Vector3 p1 = t.GetChild(i).position;
		Vector3 p2 = t.GetChild(i + 1).position;
		if (interpolation == CurvyInterpolation.Linear)
			return p1 + (p2 - p1) * u;

		Vector3 p0 = i > 0 ? t.GetChild(i - 1).position : p1;
		Vector3 p3 = i + 2 < n ? t.GetChild(i + 2).position : p2;
		float u2 = u * u;
		float u3 = u2 * u;
		return (p1 * 2f
			+ (p2 - p0) * u
			+ (p0 * 2f - p1 * 5f + p2 * 4f - p3) * u2
			+ (p1 * 3f - p0 - p2 * 3f + p3) * u3) * 0.5f;
	}
}
