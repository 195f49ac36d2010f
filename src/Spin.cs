using UnityEngine;

public class Spin : MonoBehaviour {
    public Space space;

    public Vector3 rot;

    // Update is called once per frame
    void Update () {
        // rot is in degrees per second for each axis, scaled by frame time.
        Vector3 r = rot * Time.deltaTime;
        this.transform.Rotate(r.x, r.y, r.z, space);
    }
}
