/*
 * Evaluates a fixed 7x7 grid of values as a function of two inputs. The grid is interpolated first
 * along x within each row, then across rows along z, and each step blends the two neighbouring
 * grid values with a cubic ease. The helpers fill shared static arrays, so an array returned by
 * one call is overwritten by the next.
 */
using UnityEngine;

public class LookupTester
{
	// input
	private static float[] m_x = new float[7] {-20f, -10f, -1f, 0f, 1f, 10f, 20f};
	/// <summary>
	/// The rows of m_y follow these z sample points, and the columns follow the x sample points
	/// above.
	/// </summary>
	private static float[] m_z = new float[7] {-20f, -10f, -1f, 0f, 1f, 10f, 20f};
	private static float[,] m_y = new float[7,7]
	{
		{10,10,8,8,8,-2,-2},
		{10,10,8,8,8,-2,-2},
		{10,10,4,4,0,-5,-5},
		{10,10,4,0,-4,-10,-10},
		{5,5,0,-4,-4,-10,-10},
		{2,2,-8,-8,-8,-10,-10},
		{2,2,-8,-8,-8,-10,-10}
	};
	
	private static float[] tx = new float[7];
	private static float[] tzi = new float[7];
	private static float[] tzf = new float[7];
	
	private static float[] GetCurveX(int z)
	{
		float[] tx=LookupTester.tx;
		
		for(int i=0;i<tx.Length;++i)
		{
			tx[i]=LookupTester.m_y[z,i];
		}
		return tx;
	}
	
	private static float[] GetCurveZ(int x)
	{
		float[] tz=LookupTester.tzi;
		
		for(int i=0;i<tz.Length;++i)
		{
			tz[i]=LookupTester.m_y[i,x];
		}
		
		return tz;
	}
	private static float[] GetCurveZ(float zf)
	{
		var z = LookupTester.tzf;
		
		for(int i=0;i<m_z.Length;++i)
		{
			var x = GetCurveX(i);
			z[i] = CatmullRom(x,m_x,zf);
		}

		return z;
	}

	private static void GetCatmullCoef(float   t1, out float c2, out float c3)
	{
		float t12=t1*t1;
		float t13=t12*t1;
		
		// These coefficients fall from 1 to 0 and rise from 0 to 1 smoothly, and at t 0.5 both are
		// 0.5.
		c2 = t13*(2.0f)+t12*(-3.0f) +1.0f;
		c3 = t13*(-2.0f)+t12* (3.0f);
	}
	
	private static float CatmullRom(float i1,float i2, float i3, float i4, float t)
	{
		float c2, c3;
		GetCatmullCoef(t,out c2, out c3);
		// Only the two middle values contribute, so i1 and i4 have no effect on the result.
		return i2*c2+i3*c3;
	}
	
	private static float CatmullRom(float[] c, float[] t, float x)
	{
		// Inputs outside the sample range return the first or last value.
		if(x<=t[0])
		{
			return c[0];
		}
		
		if(x>=t[t.Length-1])
		{
			return c[t.Length-1];
		}
		
		for(int i=0;i<c.Length;++i)
		{
			int j=Mathf.Clamp(i-1,0,c.Length-1);
			int k=Mathf.Clamp(i+1,0,c.Length-1);
			int l=Mathf.Clamp(i+2,0,c.Length-1);
			
			// Finds the interval containing x. For row {10,10,4,0,-4,-10,-10} at x 0.5, the
			// interval is 0 to 1 with t 0.5, which gives (0 + -4)/2 = -2.
			if(t[i]<=x && t[k]>x)
			{
				float c1 = (x-t[i])/(t[k]-t[i]);
				return CatmullRom(c[j],c[i],c[k],c[l],c1);
			}
		}
		
		return 0.0f;
	}
	
	// piecewise x then z
	public static float GetXZ(float vx, float pz)
	{
		// The first call yields one value per z row at vx, and the second interpolates those
		// values at pz. At (0,0) both land on sample points, and the result is the grid centre, 0.
		var z = GetCurveZ(vx);
		
		return CatmullRom(z,m_z,pz);
	}
}
