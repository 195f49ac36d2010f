/*
 * Maps a ship's situation to a stored steering, thrust and brake response through a
 * seven-dimensional lookup table. A rigidbody's state and a target point are first projected onto
 * the ship's local axes (LocalData). That state is then quantized into five bins per axis
 * (GetIndex), and the resulting cell is read or written. The static GetResponse and SetResponse
 * share one lazily created instance, so responses written by SetResponse are what later
 * GetResponse calls return for the same binned state. Cells that have never been written return a
 * zeroed Response.
 */
using UnityEngine;

public class FuzzyPilot
{
    /// <summary>
    /// Five bins on each of the seven axes give 5^7 = 78,125 cells of four bytes each.
    /// </summary>
    private const int numTPosX = 5;     // Spot
    private const int numTPosZ = 5;     // Spot
    private const int numTVelX = 5;     // Spot
    private const int numTVelZ = 5;     // Spot
    private const int numPVelX = 5;     // player
    private const int numPVelZ = 5;     // player
    private const int numPAngY = 5;     // player

    public static FuzzyPilot m_instance;

    public struct Response
    {
        private byte m_thrust; // 0 means 0, 255 means almost 1.0;
        private sbyte m_steer; // 0 means none, 127 means 1.0 right, -127 means 1.0 left;
        private byte m_lbrake; // same as throttle
        private byte m_rbrake; // same as throttle

        public float Steer { get { return m_steer / 127f; } }
        /// <summary>
        /// Dividing by 256 means the largest stored byte, 255, reads back as about 0.996.
        /// </summary>
        public float Thrust {get {return m_thrust / 256f;}}
        public float RBrake {get {return m_rbrake / 256f;}}
        public float LBrake {get {return m_lbrake / 256f;}}
       
        public void Set(float steer, float throttle, float brake)
        {
            // Convert rounds to the nearest value rather than truncating, and the clamps keep the
            // results inside the byte and sbyte ranges.
            m_steer = System.Convert.ToSByte(Mathf.Clamp(steer, -1, 1) * 127);
            m_thrust = System.Convert.ToByte(Mathf.Clamp01(throttle) * 255);
            // The brake input is split evenly across both sides. For example, brake 1 gives 0.5 ×
            // 255 = 127.5, which rounds to 128, and each brake then reads back as 0.5.
            m_lbrake = System.Convert.ToByte(Mathf.Clamp01(brake * 0.5f) * 255);
            m_rbrake = System.Convert.ToByte(Mathf.Clamp01(brake * 0.5f) * 255);
        }

    }

    /// <summary>
    /// Indexed in the order of Index's fields: target position x/z, target velocity x/z, own
    /// velocity x/z, then yaw spin.
    /// </summary>
    private Response[, , , , , , ] m_response;

    public FuzzyPilot()
    {
        m_response = new Response[numTPosX, numTPosZ, numTVelX, numTVelZ, numPVelX, numPVelZ, numPAngY];
    }

    private Response Read(Index i)
    {
        return m_response[i.tpx, i.tpz, i.tvx, i.tvz, i.pvx, i.pvz, i.pay];
    }

    private void Write (Index i, float steer, float throttle, float brake )
    {
        m_response[i.tpx, i.tpz, i.tvx, i.tvz, i.pvx, i.pvz, i.pay].Set(steer, throttle, brake);
    }


    private struct Index
    {
        public int tpx;
        public int tpz;
        public int tvx;
        public int tvz;
        public int pvx;
        public int pvz;
        public int pay;

        public override string ToString()
        {
            return "[" + tpx.ToString() + "," + tpz.ToString() + "," + tvx.ToString() + "," + tvz.ToString() + "," + pvx.ToString() + "," + pvz.ToString() + "," + pay.ToString() + "]";
        }
    }

    private struct LocalData
    {
        // capture state relative to me 
        public Vector3 relativeTargetPosition;
        public Vector3 relativeTargetVelocity;
        public Vector3 localVelocity;
        public Vector3 localSpin;

        /// <summary>
        /// Each vector is expressed in the ship's local frame by dotting it with the transform's
        /// right, up and forward axes. So x means sideways, y means up and z means ahead, relative
        /// to the ship.
        /// </summary>
        public LocalData(Rigidbody r, Vector3 targetPos, Vector3 targetVel)
        {
            Vector3 deltaTargetPosition = targetPos - r.position;
            relativeTargetPosition = new Vector3(Vector3.Dot(deltaTargetPosition, r.transform.right), Vector3.Dot(deltaTargetPosition, r.transform.up), Vector3.Dot(deltaTargetPosition, r.transform.forward));
            relativeTargetVelocity = new Vector3(Vector3.Dot(targetVel, r.transform.right), Vector3.Dot(targetVel, r.transform.up), Vector3.Dot(targetVel, r.transform.forward));
            localVelocity = new Vector3(Vector3.Dot(r.velocity, r.transform.right), Vector3.Dot(r.velocity, r.transform.up), Vector3.Dot(r.velocity, r.transform.forward));
            localSpin = new Vector3(Vector3.Dot(r.angularVelocity, r.transform.right), Vector3.Dot(r.angularVelocity, r.transform.up), Vector3.Dot(r.angularVelocity, r.transform.forward));
        }
    }


    private Index GetIndex(LocalData localData)
    {
        Vector3 tp = localData.relativeTargetPosition;
        Vector3 tv = localData.relativeTargetVelocity;
        Vector3 pv = localData.localVelocity;
        Vector3 pa = localData.localSpin;
        // Only the x and z components of position and velocity, and the y component of spin,
        // choose a cell; the other components are ignored.
        Index result = new Index();

        float bigger = 3f;
        float biggest = 10f;


        // Five bins split at ±10 and ±3 units. For example, x = -5 falls into bin 1, and any |x| <
        // 3 falls into bin 2. A NaN component matches no branch and stays in bin 0.
        if (tp.x < -biggest)
        {
            result.tpx = 0;
        }
        else if (tp.x < -bigger)
        {
            result.tpx = 1;
        }
        else if (tp.x < bigger)
        {
            result.tpx = 2;
        }
        else if (tp.x < biggest)
        {
            result.tpx = 3;
        }
        else if (tp.x >= biggest)
        {
            result.tpx = 4;
        }


        if (tp.z < -biggest)
        {
            result.tpz = 0;
        }
        else if (tp.z < -bigger)
        {
            result.tpz = 1;
        }
        else if (tp.z < bigger)
        {
            result.tpz = 2;
        }
        else if (tp.z < biggest)
        {
            result.tpz = 3;
        }
        else if (tp.z >= biggest)
        {
            result.tpz = 4;
        }


        // The velocity axes use tighter bands of ±4 and ±1.
        bigger = 1f;
        biggest = 4f;

        if (tv.x < -biggest)
        {
            result.tvx = 0;
        }
        else if (tv.x < -bigger)
        {
            result.tvx = 1;
        }
        else if (tv.x < bigger)
        {
            result.tvx = 2;
        }
        else if (tv.x < biggest)
        {
            result.tvx = 3;
        }
        else if (tv.x >= biggest)
        {
            result.tvx = 4;
        }


        if (tv.z < -biggest)
        {
            result.tvz = 0;
        }
        else if (tv.z < -bigger)
        {
            result.tvz = 1;
        }
        else if (tv.z < bigger)
        {
            result.tvz = 2;
        }
        else if (tv.z < biggest)
        {
            result.tvz = 3;
        }
        else if (tv.z >= biggest)
        {
            result.tvz = 4;
        }


        bigger = 1f;
        biggest = 4f;

        if (pv.x < -biggest)
        {
            result.pvx = 0;
        }
        else if (pv.x < -bigger)
        {
            result.pvx = 1;
        }
        else if (pv.x < bigger)
        {
            result.pvx = 2;
        }
        else if (pv.x < biggest)
        {
            result.pvx = 3;
        }
        else if (pv.x >= biggest)
        {
            result.pvx = 4;
        }


        if (pv.z < -biggest)
        {
            result.pvz = 0;
        }
        else if (pv.z < -bigger)
        {
            result.pvz = 1;
        }
        else if (pv.z < bigger)
        {
            result.pvz = 2;
        }
        else if (pv.z < biggest)
        {
            result.pvz = 3;
        }
        else if (pv.z >= biggest)
        {
            result.pvz = 4;
        }


        // Yaw spin uses bands of ±2 and ±1.
        bigger = 1f;
        biggest = 2f;
        if (pa.y < -biggest)
        {
            result.pay = 0;
        }
        else if (pa.y < -bigger)
        {
            result.pay = 1;
        }
        else if (pa.y < bigger)
        {
            result.pay = 2;
        }
        else if (pa.y < biggest)
        {
            result.pay = 3;
        }
        else if (pa.y >= biggest)
        {
            result.pay = 4;
        }

        return result;

    }


    private Response GetResponse(LocalData localData)
    {
        Index i = GetIndex(localData);
        return Read(i);
    }
    private void SetResponse(LocalData localData, float steer, float throttle, float brake)
    {
        Index i = GetIndex(localData);
        // Logs the chosen cell every time a response is written.
        Debug.Log(i.ToString());
        Write(i, steer, throttle, brake);
    }




    /// <summary>
    /// Creates the shared table on first use from either static method. Both methods must go
    /// through this same instance for written responses to be read back.
    /// </summary>
    public static Response GetResponse(Rigidbody r,Vector3 targetPos, Vector3 targetVel)
    {
        if (m_instance == null)
        {
            m_instance = new FuzzyPilot();
        }
        LocalData localData = new LocalData(r, targetPos, targetVel);
        return m_instance.GetResponse(localData);
    }
    
    
    public static void SetResponse(Rigidbody r, Vector3 targetPos, Vector3 targetVel, float steer, float throttle, float brake)
    {
        if ( m_instance == null)
        {
            m_instance = new FuzzyPilot();
        }
        LocalData localData = new LocalData(r, targetPos, targetVel);
        m_instance.SetResponse(localData, steer, throttle, brake);
    }
}
