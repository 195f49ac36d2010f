/*
 * Holds one sampled track path as parallel per-point arrays: position and forward direction, plus
 * segment distance, overtaking flags, curve type, a link index into another spline, a weapon
 * line-of-sight count and lighting samples at one per two points. ReadFromFile fills every array
 * from a binary stream in a fixed order. Index lookups wrap on a closed spline and clamp on an
 * open one. Segment location treats each point and its forward vector as a plane: a position is
 * inside segment i when it is on or in front of plane i and behind plane i+step. SegmentFromPoint
 * and both SegmentForwardFromPoint variants build on PointInSegment.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;

using static WipeoutPhysics;


[System.Serializable]
public class AISpline
{
	/// <summary>
	/// Race_Right and Race_Left are the only IDs CanFireAt in AISplineCursor accepts; the default
	/// value, Logical, is 0.
	/// </summary>
	[System.Serializable]
	public enum SplineID
	{
		Logical=0,
		Race_Right,
		Race_Left,
		Start_0,
		Start_1,
		Start_2,
		Start_3,
		Start_4,
		Start_5,
		Start_6,
		Start_7,
		Start_8,
		Start_9
	}
	
	[SerializeField]
	public string			m_name;
	/// <summary>
	/// ReadFromFile does not set this; AISplineData assigns it after loading.
	/// </summary>
	public SplineID			m_splineID;
	[SerializeField]
	public bool				m_isClosed;
	[SerializeField]
	public Vector3[]		m_segPos;
	[SerializeField]
	public Vector3[]		m_segFwd;
	[SerializeField]
	public float[]			m_distance;
	[SerializeField]
	public bool[]			m_overtakeLeft;
	[SerializeField]
	public bool[]			m_overtakeRight;
	/// <summary>
	/// Per segment, the matching segment index on the other race spline; AISplineData treats
	/// ushort.MaxValue as "no mapping".
	/// </summary>
	[SerializeField]
	public ushort[]			m_otherSpline;
	/// <summary>
	/// Per segment, how many segments ahead a target may be for CanFireAt to return true.
	/// </summary>
	[SerializeField]
	public byte[]			m_weaponLOS;
	[SerializeField]
	public eTrackCurve[] m_trackCurve;
	/// <summary>
	/// One entry per two points, since GetLighting halves the point index.
	/// </summary>
	[SerializeField]
	public AISplineLighting[] m_lights;

	
	/// <summary>
	/// Only the name and closed flag are set; every array stays null until ReadFromFile or Unity
	/// serialization fills it.
	/// </summary>
	public AISpline(string name, bool looped)
	{
		m_name = name;
		m_isClosed = looped;
	}

	public int Count
	{
		get{return m_segPos.Length;}
	}

		
	public bool SegmentIsValid(int seg)
	{
		return (seg>=0 && seg<m_segPos.Length);
	}

	public Vector3 GetPos(int i)
	{
		// C# % keeps the sign of the dividend, so the length is added before a second modulo. With
		// 10 points on a closed spline, -1 becomes 9 and 12 becomes 2; on an open spline, -1
		// clamps to 0 and 12 clamps to 9.
		if(i<0 || i>=m_segPos.Length)
		{
			if(m_isClosed)
			{
				i=((i%m_segPos.Length)+m_segPos.Length)%m_segPos.Length;
			}
			else
			{
				i=(i<0)?0:m_segPos.Length-1;
			}
		}

		return m_segPos[i];
	}
	
	public Vector3 GetFwd(int i)
	{
		// Same wrap and clamp rule as GetPos, with the bounds taken from the forward array.
		if(i<0 || i>=m_segFwd.Length)
		{
			if(m_isClosed)
			{
				i=((i%m_segFwd.Length)+m_segFwd.Length)%m_segFwd.Length;
			}
			else
			{
				i=(i<0)?0:m_segFwd.Length-1;
			}
		}
	
		return m_segFwd[i];
	}

	public void GetPosAndFwd(int i,out Vector3 p, out Vector3 f)
	{
		// Bounds come from m_segFwd but index both arrays, which relies on the two having equal
		// length.
		if(i<0 || i>=m_segFwd.Length)
		{
			if(m_isClosed)
			{
				i=((i%m_segFwd.Length)+m_segFwd.Length)%m_segFwd.Length;
			}
			else
			{
				i=(i<0)?0:m_segFwd.Length-1;
			}
		}

		p=m_segPos[i];
		f=m_segFwd[i];
	}
		
	public void GetPosAndRight(int i,out Vector3 p, out Vector3 r)
	{
		if(i<0 || i>=m_segFwd.Length)
		{
			if(m_isClosed)
			{
				i=((i%m_segFwd.Length)+m_segFwd.Length)%m_segFwd.Length;
			}
			else
			{
				i=(i<0)?0:m_segFwd.Length-1;
			}
		}

		p=m_segPos[i];
		// Unlike GetRight_Slow, this returns a zero right vector when there is no lighting data,
		// rather than deriving one from the forward vector.
		if(m_lights==null || m_lights.Length==0)
		{
			r=Vector3.zero;
		}
		else
		{
			r=GetLighting(i).GetRightVector();
		}
	}

	public void GetPosAndRightAndForward(int i,out Vector3 p, out Vector3 r, out Vector3 f)
	{
		if(i<0 || i>=m_segFwd.Length)
		{
			if(m_isClosed)
			{
				i=((i%m_segFwd.Length)+m_segFwd.Length)%m_segFwd.Length;
			}
			else
			{
				i=(i<0)?0:m_segFwd.Length-1;
			}
		}

		p=m_segPos[i];
		f=m_segFwd[i];
		if(m_lights==null || m_lights.Length==0)
		{
			r=Vector3.zero;
		}
		else
		{
			r=GetLighting(i).GetRightVector();
		}
	}

	
	// slow - debugging
	public Vector3 GetRight_Slow(int i)
	{
		// Without lighting, the right vector is Cross(up, forward). For forward (0,0,1) this gives
		// (1,0,0), which is horizontal and to the right in Unity's left-handed axes.
		if(m_lights.Length==0)
		{
			Vector3 f=GetFwd(i);
			return Vector3.Cross(Vector3.up,f);
		}
		else
		{
			return GetLighting(i).GetRightVector();
		}
	}

	/// <summary>
	/// The shift maps points 6 and 7 to light 3. On a closed spline the light index wraps; on an
	/// open one it is clamped only at the upper end.
	/// </summary>
	public AISplineLighting GetLighting(int i)
	{
		// one light per two points
		i>>=1;
		
		if(m_isClosed)
		{
			int li=((i%m_lights.Length)+m_lights.Length)%m_lights.Length;
			return m_lights[li];
		}
		else
		{
			if(i>=m_lights.Length)
			{
				i=m_lights.Length-1;
			}

			return m_lights[i];
		}
	}
	
	/// <summary>
	/// Records a candidate segment and the squared distance from the query position to that
	/// segment's start point.
	/// </summary>
	private class SegmentResult
	{
		public int i;
		public float distSqr;
	}

	private class CompareSegmentResult : IComparer<SegmentResult>
	{
		public int Compare(SegmentResult x, SegmentResult y)
		{
			return x.distSqr.CompareTo(y.distSqr);
		}
	}

	/// <summary>
	/// Tests every segment with step 1 and keeps each one that contains the position. The candidate
	/// whose start point is nearest wins; 0 is returned when there is no candidate.
	/// </summary>
	public int SegmentFromPoint(Vector3 pos)
	{
		List<SegmentResult> results=new List<SegmentResult>();
		for(int i=0;i<m_segPos.Length;++i)
		{
			float distSqr=0.0f;
			if(PointInSegment(pos,i,1,ref distSqr))
			{
				SegmentResult add=new SegmentResult();
				add.i=i;
				add.distSqr=distSqr;
				
				results.Add(add);
			}
		}
		
		if(results.Count>0)
		{
			results.Sort(new CompareSegmentResult());
			return results[0].i;
		}

		return 0;
	}

	/// <summary>
	/// The next index wraps modulo the length, so the last segment is paired with the first even on
	/// an open spline. cDifSqrMag is written only when the method returns true.
	/// </summary>
	public bool PointInSegment(Vector3 pos,int i, int step, ref float cDifSqrMag)
	{
		Vector3 f1=m_segFwd[i];
		Vector3 d1=pos-m_segPos[i];
		if(Vector3.Dot(d1,f1)>= 0.0f)
		{
			int j=(i+step)%m_segPos.Length;
			
			Vector3 f2=m_segFwd[j];
			
			Vector3 d2=pos-m_segPos[j];
			
			if(Vector3.Dot(d2,f2)<0.0f)
			{
				cDifSqrMag=d1.sqrMagnitude;
				return true;
			}
		}

		return false;
	}
		
	/// <summary>
	/// This test and IsInfrontOfPlane are exact complements, so a point lying on the plane counts
	/// as in front.
	/// </summary>
	public bool IsBehindPlane(Vector3 pos, int plane)
	{
		Vector3 p=m_segPos[plane];
		Vector3 f=m_segFwd[plane];
		Vector3 d=pos-p;
		return (Vector3.Dot(d,f)<0.0f);
	}
		
	public bool IsInfrontOfPlane(Vector3 pos, int plane)
	{
		Vector3 p=m_segPos[plane];
		Vector3 f=m_segFwd[plane];
		Vector3 d=pos-p;
		return (Vector3.Dot(d,f)>=0.0f);
	}
		
	public Vector3 PointFromSegment(int seg)
	{
		// The modulo wraps only non-negative segment indices.
		return m_segPos[seg%m_segPos.Length];
	}
	
	// checks segment 'afterSegment' and those 'infront' of it.
	// returns 'afterSegment' if we are 'behind' first segment.
	public int SegmentForwardFromPoint(Vector3 pos,int afterSegment,int step, out bool moveOk)
	{
		// Indices past the end are clamped to the last point before use as the fallback.
		if(afterSegment>=m_segPos.Length)
		{
			afterSegment = m_segPos.Length-1;
		}

		// fall back to the provided index
		float closestDist=(pos-m_segPos[afterSegment]).sqrMagnitude;
		int closestSeg=afterSegment;
		moveOk=true;
		
		if(m_isClosed)
		{
			int ic=0;
			// Visits at most Length positions, stepping by step with wrap. For 10 points,
			// afterSegment 8 and step 1, it checks 8, 9, 0 and onward up to 7. It returns the
			// first segment in that order that contains the position and whose start is no farther
			// away than afterSegment's point.
			for(int i=afterSegment;ic<m_segPos.Length;i=(i+step)%m_segPos.Length,++ic)
			{
				float distSqr = 0.0f;
				if(PointInSegment(pos,i,step,ref distSqr) && distSqr<=closestDist)
				{
					return i;
				}
			}
		}
		else
		{
			// check enpoints
			if(IsInfrontOfPlane(pos,m_segPos.Length-1))
			{
				// Past the final plane of an open spline is the only case that reports moveOk
				// false.
				moveOk=false;
				return m_segPos.Length-1;
			}

			if(IsBehindPlane(pos,0))
			{
				moveOk=true;
				return 0;
			}

			// until we find a closer segment or we exceed the spline
			for(int i=afterSegment;i<m_segPos.Length;i+=step)
			{
				float distSqr = 0.0f;
				// The loop does not wrap, so segments before afterSegment are never checked on an
				// open spline.
				if(PointInSegment(pos,i,step,ref distSqr) && distSqr<=closestDist)
				{
					return i;
				}
			}
		}
		
		// none closer?
		return closestSeg;
	}

	public int SegmentForwardFromPointWithLimit(Vector3 pos, int afterSegment, int maxCheck)
	{
		if(m_isClosed==false)
		{
			// Works only on a closed spline; on an open spline it returns afterSegment unchanged.
			Debug.LogError("SegmentForwardFromPointWithLimit() can only be called on the closed logical spline");
			return(afterSegment);
		}

		// Checks up to maxCheck consecutive segments with wrap and step 1, and takes the first
		// containing segment without any distance test.
		for(int i=0;i<maxCheck;++i)
		{
			int ic=(afterSegment+i)%m_segPos.Length;
			float distSqr = 0.0f;
			if(PointInSegment(pos,ic,1,ref distSqr))
			{
				return ic;
			}
		}
	
		return afterSegment;
	}
		
	/// <summary>
	/// Projects the position onto the plane of seg and the plane of seg+add, then returns how far
	/// the position lies along the line from the first projection to the second. Example: both
	/// forwards are (0,0,1), the planes sit at z=0 and z=10, and the position has z=4. The
	/// projections are 10 apart and the offset along them is 4, so the result is 0.4.
	/// </summary>
	public float SubSegmentDistance(int seg, int add, Vector3 pos, out Vector3 proj1,out Vector3 proj2)
	{
		Vector3 seg1=m_segPos[seg];
		Vector3 fwd1=m_segFwd[seg];
		
		int seg2i=(seg+add)%m_segPos.Length;
		Vector3 seg2=m_segPos[seg2i];
		Vector3 fwd2=m_segFwd[seg2i];
		
		float d1=Vector3.Dot(fwd1,pos-seg1);
		float d2=Vector3.Dot(fwd2,pos-seg2);
		
		Vector3 p1=pos-(fwd1 * d1);
		Vector3 p2=pos-(fwd2 * d2);
		
		Vector3 onSeg = p2-p1;
		Vector3 posOnSeg = pos-p1;
		
		float mag=onSeg.magnitude;
		onSeg*=(1.0f/mag);

		proj1=p1;
		proj2=p2;

		return Vector3.Dot(onSeg,posOnSeg)/mag;
	}

	public float GetSegmentDistance(int seg)
	{
		// A raw lookup without wrapping or clamping.
		return m_distance[seg];
	}

	public Vector3	StartPoint()
	{
		return m_segPos[0];
	}

	public Vector3	EndPoint()
	{
		return m_segPos[m_segPos.Length-1];
	}

	public override string ToString ()
	{
		string s=base.ToString() + " " + m_name + " " + m_segPos.Length + " segments ";
		
		return s;
	}

	public void ReadFromFile(BinaryReader bw)
	{
		// The stream order is: name, closed flag, point data, distances, overtake and curve data,
		// lights, other-spline links, weapon line of sight. Each block is preceded by its own
		// Int32 count, so the block lengths are independent of each other.
		m_name = FileHelpers.ReadASCIIString(bw);
		
		m_isClosed = bw.ReadBoolean();
		
		// segs
		int np = bw.ReadInt32();
		// Each point is six singles: position x, y, z and then forward x, y, z.
		m_segPos=new Vector3[np];
		m_segFwd=new Vector3[np];
		for(int i=0;i<m_segPos.Length;++i)
		{
			m_segPos[i].x=bw.ReadSingle();
			m_segPos[i].y=bw.ReadSingle();
			m_segPos[i].z=bw.ReadSingle();
			
			m_segFwd[i].x=bw.ReadSingle();
			m_segFwd[i].y=bw.ReadSingle();
			m_segFwd[i].z=bw.ReadSingle();
		}
		
		// distance
		int numD = bw.ReadInt32();
		m_distance=new float[numD];
		for(int i=0;i<m_distance.Length;++i)
		{
			m_distance[i] = bw.ReadSingle();
		}

		// overtake
		int numO = bw.ReadInt32();
		m_overtakeLeft=new bool[numO];
		m_overtakeRight=new bool[numO];
		// The curve type is read in the same loop as the two overtake flags, as one byte per entry
		// cast straight to eTrackCurve.
		m_trackCurve=new eTrackCurve[numO];
		for(int i=0;i<m_overtakeLeft.Length;++i)
		{
			m_overtakeLeft[i]=bw.ReadBoolean();
			m_overtakeRight[i]=bw.ReadBoolean();
			byte tc = bw.ReadByte();
			m_trackCurve[i] = (eTrackCurve)tc;
		}

		// Each light reads its own record through AISplineLighting.ReadFromFile.
		int numLights=bw.ReadInt32();
		m_lights = new AISplineLighting[numLights];
		for(int i=0;i<m_lights.Length;++i)
		{
			m_lights[i] = new AISplineLighting();
			m_lights[i].ReadFromFile(bw);
		}

		// other spline
		int numOS=bw.ReadInt32();
		// Each link is stored as two bytes.
		m_otherSpline = new ushort[numOS];
		for(int i=0;i<m_otherSpline.Length;++i)
		{
			m_otherSpline[i]=bw.ReadUInt16();
		}
		
		// weapon los
		int numLOS=bw.ReadInt32();
		// Each weapon line-of-sight value is stored as a single byte.
		m_weaponLOS=new byte[numLOS];
		for(int i=0;i<m_weaponLOS.Length;++i)
		{
			m_weaponLOS[i]=bw.ReadByte();
		}
	}
}
