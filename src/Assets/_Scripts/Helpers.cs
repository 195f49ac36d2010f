/*
 * Extension lookups over a GameObject's direct children by tag, plus a Bounds built from two
 * corner points.
 */
using UnityEngine;
using System.Collections.Generic;

public static class Helpers
{

	public static T FindComponentInChildWithTag<T>(this GameObject parent, string tag) where T : Component
	{
		Transform t = parent.transform;
		// Only direct children are scanned, and the first tag match wins; it returns null if that
		// child has no T.
		foreach (Transform tr in t)
		{
			if (tr.tag == tag)
			{
				return tr.GetComponent<T>();
			}
		}
		return null;
	}

	public static T[] FindComponentsInChildWithTag<T>(this GameObject parent, string tag) where T : Component
	{
		List<T> retList = new List<T>();

		Transform t = parent.transform;
		foreach (Transform tr in t)
		{
			if (tr.tag == tag)
			{
				retList.Add(tr.GetComponent<T>());
			}
		}
		return retList.ToArray();
	}

	public static Bounds BoundsFromRange(Vector3 min, Vector3 max)
	{
		// A min of (0,0,0) and a max of (2,4,6) give a center of (1,2,3) and a size of (2,4,6).
		Vector3 center = (max + min) * 0.5f;
		// create the bounds
		return new Bounds(center, max - min);
	}

}
