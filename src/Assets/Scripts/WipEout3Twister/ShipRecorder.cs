/*
 * Keeps a time-ordered list of ship snapshots, each holding its pose, velocities and control
 * inputs. Each Record stamps itself with Time.time when it is constructed, and Add appends to the
 * end of the list. Clear empties the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShipRecorder
{
    LinkedList<Record> m_data;

    public class Record
    {
        public Vector3 pos;
        public Quaternion ori;
        public Vector3 lvel;
        public Vector3 avel;
        public float thrust;
        public float steer;
        public float lbrake;
        public float rbrake;
        public float timeStamp;
        public Record(Vector3 _pos, Quaternion _ori, Vector3 _lvel, Vector3 _avel, float _thrust, float _steer, float _lbrake, float _rbrake)
        {
            pos = _pos;
            ori = _ori;
            lvel = _lvel;
            avel = _avel;
            thrust = _thrust;
            steer = _steer;
            lbrake = _lbrake;
            rbrake = _rbrake;
            timeStamp = Time.time;
        }
    }
    

    public ShipRecorder()
    {
        m_data = new LinkedList<Record>();
    }

    public void Clear()
    {
        m_data.Clear();
    }

    public void Add(Record r)
    {
        m_data.AddLast(r);
    }
}
