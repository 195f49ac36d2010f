/*
 * Projects a glow quad onto the track surface in front of this object each frame. A forward
 * raycast against the track layer places the quad just off the hit surface, facing into it, and
 * scales it up and fades it out as the hit gets farther away. When nothing is hit, the quad is
 * faded to zero and parented back onto this object. Start adds an EngineGlowHandler to the quad,
 * and that component's visibility flag decides which branch LateUpdate takes.
 */
using UnityEngine;

public class EngineGlowRaycaster : MonoBehaviour
{
    const int m_layerBackground = 1000;
    const int m_layerGeometry = 2000;
    const int m_layerAlphaTest = m_layerGeometry + 450;
    const int m_layerTransparent = 3000;
    const int m_layerOverlay = 4000;

    public float m_maxDist = 2.0f;

    public float m_maxBright = 1.0f;

    public GameObject m_quad;
    MeshRenderer m_meshRenderer;
    int m_collLayerMask;

    public float m_minSize = 1.0f;
    public float m_maxSize = 3.0f;

    public float m_nearTexDist = 0.5f;
    public float m_farTexDist = 1.0f;

    int m_shaderFadeID = -1;
    int m_nearFarBlendID = -1;

    EngineGlowHandler m_glowHandler;

    float m_texDifference = 0.0f;

    void Start()
    {
        m_meshRenderer = m_quad.GetComponent<MeshRenderer>();
        // A material copy makes the per-frame fade and blend values affect only this quad. Queue
        // 3990 draws it just before the overlay queue.
        m_meshRenderer.material = Instantiate(m_meshRenderer.sharedMaterial) as Material;
        m_meshRenderer.material.renderQueue = m_layerOverlay - 10;
        // Raycasts hit only colliders on the layer named Track_Layer.
        m_collLayerMask = 1 << LayerMask.NameToLayer("Track_Layer");

        m_glowHandler = m_quad.AddComponent<EngineGlowHandler>();

        m_shaderFadeID = Shader.PropertyToID("_Fade");
        m_nearFarBlendID = Shader.PropertyToID("_NearFarBlend");

        m_texDifference = m_farTexDist - m_nearTexDist;
    }

    void LateUpdate()
    {
        if (m_glowHandler.vis)
        {
            if (m_quad.transform.parent != null)
            {
                m_quad.transform.parent = null;
            }

            RaycastHit rh = new RaycastHit();
            if (Physics.Raycast(transform.position, transform.forward, out rh, m_maxDist, m_collLayerMask))
            {
                // The 0.05 offset along the normal lifts the quad off the surface. LookAt aims at
                // a point behind the surface, so the quad faces into it with this object's up.
                m_quad.transform.position = rh.point + rh.normal * 0.05f;
                m_quad.transform.LookAt(rh.point - rh.normal, transform.up);

                // Example with the defaults: a hit at distance 1 and m_maxDist 2 give distVal 0.5.
                // That makes size 2 (halfway from 1 to 3) and fade 0.5 of m_maxBright. texLerp is
                // (1 - 0.5) / 0.5 = 1, so the near/far blend is 0.
                float distVal = rh.distance / m_maxDist;
                float texLerp = (rh.distance - m_nearTexDist) / m_texDifference;

                float size = Mathf.Lerp(m_minSize, m_maxSize, distVal);
                m_quad.transform.localScale = new Vector3(size, size, size);

                m_meshRenderer.material.SetFloat(m_shaderFadeID, Mathf.Lerp(m_maxBright, 0.0f, distVal));
                m_meshRenderer.material.SetFloat(m_nearFarBlendID, Mathf.Clamp01(Mathf.Lerp(1.0f, 0.0f, texLerp)));
            }
            else
            {
                m_meshRenderer.material.SetFloat(m_shaderFadeID, 0.0f);

                // Parented and at zero fade, the hidden quad follows this object until the next
                // hit detaches it.
                m_quad.transform.parent = transform;
                m_quad.transform.localPosition = Vector3.zero;
            }
        }
        else
        {
            // This compares the quad's transform with this object's own transform. Unless the quad
            // is this object, the fade is reset and the quad is reparented on every frame it is
            // not visible.
            if (m_quad.transform.GetInstanceID() != transform.GetInstanceID())
            {
                m_meshRenderer.material.SetFloat(m_shaderFadeID, 0.0f);

                m_quad.transform.parent = transform;
                m_quad.transform.localPosition = Vector3.zero;
            }
        }
    }
}
