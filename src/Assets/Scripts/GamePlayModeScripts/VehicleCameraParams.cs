/*
 * Exposes a serialized inspector flag as the read-only DrawRenderMeshes property.
 */
using UnityEngine;

public class VehicleCameraParams : MonoBehaviour {

    [SerializeField]
    private bool m_drawRenderMeshes;
   
    public bool DrawRenderMeshes
    {
        get
        {
            return m_drawRenderMeshes;
        }
    }
}
