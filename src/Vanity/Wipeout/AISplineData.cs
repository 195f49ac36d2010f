/*
 * LevelSplineData is a serializable bundle of the spline set. AISplineData is the scene component
 * that owns a logical spline, the race splines (index 0 right, 1 left) and the start splines,
 * which ReadFromFile loads from one binary stream. InitialiseAISplineData runs once: it finds the
 * start grid, builds a lap-trigger object at the logical spline's first point with a
 * RaceController, and tints TrackLightable renderers from the nearest race spline's lighting. The
 * remaining methods query logical-spline progress, detect finish-line crossings, build cursors on
 * race or start splines, and move cursors between the left and right race splines using the
 * other-spline mapping.
 */
using UnityEngine;
using System.IO;


[System.Serializable]
public class LevelSplineData
{
	[SerializeField]
	public AISpline m_logicalSpline;
	[SerializeField]
	public AISpline[] m_raceSplines;
	
	[SerializeField]
	public AISpline[] m_startSplines;
	
	[SerializeField]
	public int m_startSplinesJoinLeft;
}

public class AISplineData : MonoBehaviour
{
	public bool			m_drawDebug;
	public bool			m_drawDebugLogicalSpline;
	public bool			m_drawEditorRaceSplineLeft;
	public bool			m_drawEditorRaceSplineRight;
	public bool			m_drawEditorStartSplines;
	public bool			m_drawEditorLeftRightMapping;
	public bool			m_drawEditorWeaponLOS;
	
	/// <summary>
	/// Guards InitialiseAISplineData against repeat runs; GetNumPositionSegments reports 0 until it
	/// is set.
	/// </summary>
	private bool m_initialised;
	
	public AISpline m_logicalSpline;
	public AISpline[] m_raceSplines;
	
	public AISpline[] m_startSplines;
	public int m_startSplinesJoinLeft;
	
	public string m_startGridName="StartGridAI_Prefab";

	private GameObject m_startGrid;
	
	/// <summary>
	/// Becomes true only when the logical spline has at least one point at initialisation.
	/// </summary>
	private bool m_splineDataIsValid;
	
	public GameObject GetStartGrid()
	{
		return m_startGrid;
	}

	public int GetNumPositionSegments()
	{
		if(m_initialised)
		{
			return m_logicalSpline.Count;
		}
		return 0;
	}

	public bool IsValid()
	{
		return m_splineDataIsValid;
	}

	public void InitialiseAISplineData()
	{
		if(m_initialised)
		{
			return;
		}
		
		// Set before any work is done, so later calls return immediately.
		m_initialised=true;
		
		m_startGrid = GameObject.Find(m_startGridName);

		GameObject lapTrigger = new GameObject("LapTrigger");

		// find spline line segment at finish
		int seg=0;
		float length=10.0f;
		// The trigger sits at point 0, faces point 1, and is pushed forward by half its length.
		// The resulting box is 30 wide and 15 high, and it spans from point 0 to 10 units ahead of
		// it.
		if(m_logicalSpline.Count>0)
		{
			lapTrigger.transform.position=m_logicalSpline.GetPos(seg);
			lapTrigger.transform.LookAt(m_logicalSpline.GetPos((seg+1)%m_logicalSpline.Count));
			lapTrigger.transform.position+=lapTrigger.transform.forward * (length*0.5f);
			lapTrigger.transform.localScale=new Vector3(30,15,length);
			
			m_splineDataIsValid=true;
		}
			
		RaceController rc = lapTrigger.AddComponent<RaceController>();
		// The RaceController receives the logical segment count and this component.
		rc.InitialiseRaceController(m_logicalSpline.m_segPos.Length,this);

		// get all track lightable objects and attempt to get closest track lighting
		TrackLightable[] tracked = UnityEngine.Object.FindObjectsOfType<TrackLightable>();

		foreach(TrackLightable tl in tracked)
		{
			MeshRenderer[] renderers=tl.GetRenderers();
			foreach(MeshRenderer r in renderers)
			{
				// Each renderer takes its colour from the nearest point across all race splines.
				// Assigning through material gives that renderer its own material instance in
				// Unity.
				AISplineCursor cursor = GetClosestRaceSpline(r.transform.position);
				Color col = cursor.GetLighting(r.transform.position);

				// tint it
				r.material.color=col;
			}
		}
	}
	
	/// <summary>
	/// Creates a quad facing forw, with no collider and no shadows, and keeps no reference to it.
	/// </summary>
	private void MakeMarkerQuad(Vector3 pos,Vector3 forw, Vector3 up)
	{
		GameObject quad = GameObject.CreatePrimitive(PrimitiveType.Quad);
		
		quad.transform.position=pos;
		quad.transform.LookAt(pos+forw,up);
		
		// no collisions
		Collider coll = quad.GetComponent<Collider>();
		GameObject.Destroy(coll);
		
		MeshRenderer rend = quad.GetComponent<MeshRenderer>();
		rend.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off;
		rend.receiveShadows=false;
	}

	//---------------------------------------------------------------------------------------------------
	// logical spline
	public int LogicalSpline_SegmentFromPoint(Vector3 pos)
	{
		// Searches the whole logical spline for the containing segment nearest its start point,
		// falling back to 0.
		return m_logicalSpline.SegmentFromPoint(pos);
	}
	
	public Vector3 LogicalSpline_PointFromSegment(int seg)
	{
		return m_logicalSpline.PointFromSegment(seg);
	}
	
	// checks segment 'afterSegment' and those 'infront' of it.
	// returns 'afterSegment' if we are 'behind' first segment.
	public int LogicalSpline_SegmentForwardFromPoint(Vector3 pos,int afterSegment)
	{
		// limited for performance. This is a very invasive limit optimise.
		return m_logicalSpline.SegmentForwardFromPointWithLimit(pos,afterSegment,30);
	}

	public int LogicalSpline_SegmentFromPoint(Vector3 pos,int afterSegment)
	{
		bool moveOK;
		// Scans forward from afterSegment with step 1 and discards the moveOk result.
		return m_logicalSpline.SegmentForwardFromPoint(pos,afterSegment,1,out moveOK);
	}

	public float LogicalSpline_SubSegmentDistance(int seg, Vector3 pos)
	{
		Vector3 a,b;
		// With add 1, the result is the fraction of the way from seg to the next point.
		return m_logicalSpline.SubSegmentDistance(seg,1,pos,out a, out b);
	}

	public float LogicalSpline_GetSegmentDistance(int seg)
	{
		return m_logicalSpline.GetSegmentDistance(seg);
	}

	public Vector3 LogicalSpline_GetForwardDirection(int seg)
	{
		return m_logicalSpline.m_segFwd[seg];
	}

	public int LogicalSpline_GetNumSegments()
	{
		return m_logicalSpline.m_segFwd.Length;
	}
		
	public bool CheckFinishLine(Vector3 pos, Vector3 prevPos, out float dtFragment)
	{
		Vector3 p,f;
		m_logicalSpline.GetPosAndFwd(0,out p, out f);

		// Point 0's plane serves as the finish line.
		Vector3 d=pos-p;
		dtFragment=0.0f;

		float dotCur=Vector3.Dot(d,f);
		if(dotCur>=0.0f)
		{
			d=prevPos-p;
			float dotPrev=Vector3.Dot(d,f);
			// A crossing counts only when the previous position was behind the plane and within 15
			// units (225 squared) of point 0.
			if(dotPrev<0.0f && d.sqrMagnitude<225.0f)
			{
				// This is the fraction of the step at which the plane was crossed. Example:
				// dotPrev -1 and dotCur 3 give 1/(3+1) = 0.25.
				dtFragment=-dotPrev/(dotCur-dotPrev);
				return true;
			}
		}

		return false;
	}
	//---------------------------------------------------------------------------------------------------
		
	public AISplineCursor GetClosestRaceSpline(Vector3 pos)
	{
		// Brute force over every point of every race spline; on a tie the first point found is
		// kept.
		float bestDist=float.PositiveInfinity;
		AISpline closestSpline=null;
		int closestSeg=0;
		
		foreach(AISpline spl in m_raceSplines)
		{
			int k=0;
			foreach(Vector3 v in spl.m_segPos)
			{
				float d=(pos-v).sqrMagnitude;
				if(d<bestDist)
				{
					bestDist=d;
					closestSpline=spl;
					closestSeg=k;
				}
				++k;
			}
		}
		return new AISplineCursor(closestSpline,closestSeg);
	}

	public AISplineCursor GetStartSpline(Vector3 pos, int gridPos)
	{
		// gridPos is 1-based, so grid position 1 uses start spline 0.
		return new AISplineCursor(m_startSplines[gridPos-1],m_startSplines[gridPos-1].SegmentFromPoint(pos));
	}

	void Update () 
	{	
		// Redraws the polylines every frame with Debug.DrawLine: start splines in grey, race
		// splines in a red tint.
		if(m_drawDebug)
		{
			// draw start splines in grey
			for(int spl=0;spl<m_startSplines.Length;++spl)
			{
				AISpline s = m_startSplines[spl];
				
				for(int i=1;i<s.m_segPos.Length;++i)
				{
					Debug.DrawLine(s.m_segPos[i-1],s.m_segPos[i],new Color(0.3f,0.3f,0.3f));
				}
			}
			
			// draw race splines
			for(int spl=0;spl<m_raceSplines.Length;++spl)
			{
				AISpline s=m_raceSplines[spl];
				
				for(int i=1;i<s.m_segPos.Length;++i)
				{
					Debug.DrawLine(s.m_segPos[i-1],s.m_segPos[i],new Color(0.5f,0.3f,0.3f));
				}
			}
		}
	}

	public void ReadFromFile(BinaryReader reader)
	{
		// Reads into the existing logical spline object, which must already be assigned. After the
		// logical spline, the stream holds an Int32 count and that many race splines, another
		// count and the start splines, then one final Int32.
		m_logicalSpline.ReadFromFile(reader);
		m_logicalSpline.m_splineID=AISpline.SplineID.Logical;

		// race splines
		int numRaceS=reader.ReadInt32();
		// Race and start splines are constructed as closed, but each ReadFromFile overwrites the
		// flag from the stream.
		m_raceSplines = new AISpline[numRaceS];
		for(int i=0;i<numRaceS;++i)
		{
			m_raceSplines[i]=new AISpline(string.Empty,true);
			m_raceSplines[i].ReadFromFile(reader);
		}

		// set ids
		m_raceSplines[0].m_splineID=AISpline.SplineID.Race_Right;
		// This needs at least two race splines. The start splines keep the default ID, Logical.
		m_raceSplines[1].m_splineID=AISpline.SplineID.Race_Left;
		
		// start splines
		int numStartG=reader.ReadInt32();
		m_startSplines = new AISpline[numStartG];
		for(int i=0;i<numStartG;++i)
		{
			m_startSplines[i]=new AISpline(string.Empty,true);
			m_startSplines[i].ReadFromFile(reader);
		}

		m_startSplinesJoinLeft=reader.ReadInt32();
	}

	public void MoveToLeftSpline(AISplineCursor cursor)
	{
		int seg = cursor.GetIndexOnOtherSpline();
		// Nothing happens when there is no mapping or when the cursor is already on the left
		// spline. The mapped index is used directly on the target spline.
		if(seg!=ushort.MaxValue && seg!=-1)
		{
			if(cursor.IsSpline(AISpline.SplineID.Race_Left))
			{
				return;
			}
			cursor.SetSpline(m_raceSplines[1],seg);
		}
	}
	
	public void MoveToRightSpline(AISplineCursor cursor)
	{
		int seg = cursor.GetIndexOnOtherSpline();
		if(seg!=ushort.MaxValue && seg!=-1)
		{
			if(cursor.IsSpline(AISpline.SplineID.Race_Right))
			{
				return;
			}
			cursor.SetSpline(m_raceSplines[0],seg);
		}
	}
	
	public void MoveToClosestSpline(AISplineCursor cursor, Vector3 pos)
	{
		float curD;
		float endD;
	
		int seg = cursor.GetIndexOnOtherSpline();
		// The cursor switches only when the mapped point on the other race spline is strictly
		// closer to pos than the cursor's cached position. A cursor on neither race spline is left
		// alone.
		if(seg==ushort.MaxValue || seg==-1)
		{
			return;
		}
		
		// get distance to current spline
		if(cursor.IsSpline(AISpline.SplineID.Race_Left))
		{
			curD=(cursor.CurrentPosition-pos).sqrMagnitude;
			endD=(m_raceSplines[0].m_segPos[seg]-pos).sqrMagnitude;
	
			if(curD>endD)
			{
				cursor.SetSpline(m_raceSplines[0],seg);
			}
		}
		else if(cursor.IsSpline(AISpline.SplineID.Race_Right))
		{
			curD=(cursor.CurrentPosition-pos).sqrMagnitude;
			endD=(m_raceSplines[1].m_segPos[seg]-pos).sqrMagnitude;
	
			if(curD>endD)
			{
				cursor.SetSpline(m_raceSplines[1],seg);
			}
		}
	}
}
