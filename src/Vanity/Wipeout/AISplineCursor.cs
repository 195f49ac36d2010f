/*
 * Tracks a place on one AISpline as a segment index and caches that segment's position, forward
 * and right vectors. Every change of spline or segment goes through the private Update, which
 * refreshes the cache. Callers advance the cursor with ForwardFromPoint, jump to another spline
 * with SetSpline, and peek ahead with LookAhead, which can continue onto a second spline past the
 * end of an open one. The cursor also answers per-segment queries from the spline's data: lighting
 * colour, racing-line side, overtaking permission and weapon line of sight.
 */
using UnityEngine;

using static WipeoutPhysics;

public class AISplineCursor
{
	private AISpline	m_spline;
	private int			m_seg;
	/// <summary>
	/// Written only by ComputeCurrentRacingLinePos; it holds the signed distance of the last
	/// queried position along the right vector.
	/// </summary>
	private float		m_lateralOffset;

	private Vector3 	m_curPos;
	private Vector3 	m_curFwd;
	/// <summary>
	/// The right vector comes from GetRight_Slow, so it falls back to a cross product when the
	/// spline has no lighting. GetPositionAndRight returns zero in that case.
	/// </summary>
	private Vector3 	m_curRig;

	public AISplineCursor(AISpline spl, int seg)
	{
		m_spline=spl;
		m_seg=seg;
		Update ();
	}

	public AISplineCursor(AISplineCursor src)
	{
		// Copies the spline and segment and recomputes the cached vectors; the lateral offset
		// starts at 0 rather than being copied.
		m_spline=src.m_spline;
		m_seg=src.m_seg;
		Update();
	}
		
	public float LateralOffset
	{
		get{return m_lateralOffset;}
	}

	public Vector3 CurrentPosition
	{
		get{return m_curPos;}
	}

	public Vector3 CurrentForward
	{
		get{return m_curFwd;}
	}

	public Vector3 CurrentRight
	{
		get{return m_curRig;}
	}

	public override string ToString ()
	{
		string s = m_spline.m_name + " : " + m_seg + "/" + m_spline.m_segPos.Length + "\n";
		return s;
	}

	public void SetSpline(AISpline spl, int seg)
	{
		m_spline=spl;
		m_seg=seg;
		Update ();
	}

	private void Update()
	{
		m_spline.GetPosAndFwd(m_seg,out m_curPos, out m_curFwd);
		m_curRig=m_spline.GetRight_Slow(m_seg);
	}

	public Vector3 LookAhead(int segments, out Vector3 rightVector, out Vector3 forwardVector, AISpline splineAtEnd, int indexAtEnd)
	{
		Vector3 pos;
		Vector3 fwd;

		if(m_spline.m_isClosed)
		{
			// closed is easy - just loop back around
			int seg = (m_seg+segments)%m_spline.Count;
			// On a closed spline the target index is taken modulo the spline's point count.
			rightVector=m_spline.GetRight_Slow(seg);
	
			m_spline.GetPosAndFwd(seg,out pos,out fwd);
			forwardVector = fwd;
			return pos;
		}
		else
		{
			// see if we're off the end
			int seg=m_seg+segments;
			// Still within this open spline.
			if(seg<m_spline.m_segPos.Length)
			{
				// not off the end
				rightVector=m_spline.GetRight_Slow(seg);
				
				m_spline.GetPosAndFwd(seg,out pos,out fwd);
				forwardVector = fwd;
				return pos;
			}
			else
			{
				// off the end, look at other spline
				seg-=m_spline.m_segPos.Length;
				seg+=indexAtEnd;
				
				// make sure this is ok for short spline length
				seg %= splineAtEnd.m_segPos.Length;

				rightVector=splineAtEnd.GetRight_Slow(seg);
	
				splineAtEnd.GetPosAndFwd(seg,out pos,out fwd);
				forwardVector = fwd;
				return pos;
			}
		}
	}

	public bool ForwardFromPoint(Vector3 pos, int step)
	{
		bool moveOk;
		
		// The spline may clamp or keep the current segment, and moveOk is false only when the
		// position is past the end of an open spline.
		m_seg=m_spline.SegmentForwardFromPoint(pos,m_seg,step,out moveOk);
		
		Update();

		return moveOk;
	}

	public bool IsAtEnd()
	{
		return (m_spline.m_isClosed==false && m_seg >= m_spline.Count);
	}

	public Color GetLighting(Vector3 pos)
	{
		if(m_spline.m_lights==null || m_spline.m_lights.Length==0)
		{
			return new Color(1,1,1);
		}

		// find sub segment
		Vector3 t1, t2;
		// Blends across a two-point span because the spline stores one light per two points. For
		// m_seg 6, the lights are 3 and 4 and the points are 6 and 8. With fr 0.25, the result is
		// 75% of the first colour and 25% of the second. With no lights, the colour is white.
		float fr=m_spline.SubSegmentDistance(m_seg,2,pos,out t1, out t2);

		// find closest two lights to this segment
		int num = m_spline.m_lights.Length;

		// start and end lights
		AISplineLighting l1 = m_spline.m_lights[(m_seg>>1)];
		AISplineLighting l2 = m_spline.m_lights[((m_seg>>1)+1)%num];

		Color c1=l1.LerpColourQuick(t1,m_spline.m_segPos[m_seg]);
		Color c2=l2.LerpColourQuick(t2,m_spline.m_segPos[((m_seg+2)%m_spline.m_segPos.Length)]);

		return (Color.Lerp(c1,c2,fr));
	}

	public eRacingLinePos ComputeCurrentRacingLinePos(Vector3 pos,out eTrackCurve tc, out eOvertakeAllowed otl, out eOvertakeAllowed otr)
	{
		if(m_spline.m_trackCurve!=null && m_spline.m_trackCurve.Length > 0)
		{
			// The overtake flag arrays are indexed by the same segment as the curve data, and only
			// the presence of curve data is checked before reading them.
			tc=m_spline.m_trackCurve[m_seg];
			otl = (m_spline.m_overtakeLeft[m_seg])?eOvertakeAllowed.Yes:eOvertakeAllowed.No;
			otr = (m_spline.m_overtakeRight[m_seg])?eOvertakeAllowed.Yes:eOvertakeAllowed.No;
		}
		else
		{
			tc = eTrackCurve.Straight;
			otl = eOvertakeAllowed.No;
			otr = eOvertakeAllowed.No;
		}

		// Anything more than 3 units off the line counts as off it. An offset of -4.5 gives Left,
		// 2 gives On and 3.5 gives Right.
		m_lateralOffset = Vector3.Dot(m_curRig,pos-m_curPos);

		if(m_lateralOffset<-3.0f)
		{
			return eRacingLinePos.Left;
		}
		else if(m_lateralOffset>3.0f)
		{
			return eRacingLinePos.Right;
		}

		return eRacingLinePos.On;
	}
	
	public Vector3 GetPositionAndForward(out Vector3 forward)
	{
		Vector3 position;

		m_spline.GetPosAndFwd(m_seg,out position,out forward);

		return position;
	}
	
	public Vector3 GetPositionAndRight(out Vector3 right)
	{
		Vector3 position;
		
		m_spline.GetPosAndRight(m_seg,out position,out right);
		
		return position;
	}

	public Vector3 GetPositionAndRightAndForward(out Vector3 right, out Vector3 forward)
	{
		Vector3 position;
		
		m_spline.GetPosAndRightAndForward(m_seg,out position,out right,out forward);
		
		return position;
	}

	// switch splines
	public int GetIndexOnOtherSpline()
	{
		// Returns -1 when no mapping exists; a stored ushort.MaxValue is passed through, and
		// AISplineData also treats it as none.
		if(m_spline.m_otherSpline != null && m_seg < m_spline.m_otherSpline.Length)
		{
			return m_spline.m_otherSpline[m_seg];
		}

		return -1;
	}

	public bool IsSpline(AISpline s)
	{
		return s==m_spline;
	}
		
	public bool IsSpline(AISpline.SplineID id)
	{
		return m_spline.m_splineID == id;
	}

	public int GetWeaponLOS()
	{
		if(m_spline.m_weaponLOS==null)
		{
			return 0;
		}

		return m_spline.m_weaponLOS[m_seg];
	}

	public bool CanFireAt(AISplineCursor at)
	{
		// must be on same race spline
		if(at.m_spline.m_splineID != m_spline.m_splineID)
		{
			// Both cursors must share a spline ID, and that ID must be one of the two race
			// splines.
			return false;
		}

		if(m_spline.m_splineID!=AISpline.SplineID.Race_Left && m_spline.m_splineID!=AISpline.SplineID.Race_Right)
		{
			return false;
		}

		// Counts segments ahead with wrap. With 100 points, this cursor at 95 and the target at 3,
		// the count is (3-95+100)%100 = 8, so firing is allowed when the line-of-sight value at 95
		// is above 8.
		int diff = (at.m_seg - m_seg + m_spline.m_segPos.Length) % m_spline.m_segPos.Length;

		return(diff < m_spline.m_weaponLOS[m_seg]);
	}
}
