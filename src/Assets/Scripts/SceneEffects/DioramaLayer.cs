/*
 * Shows or hides a layer's opaque and additive parts by activating or deactivating their
 * GameObjects. Each holder is first checked for the tag that matches its role.
 */
using UnityEngine;

public class DioramaLayer : MonoBehaviour {

    public RendererHolder m_opaqueItems;
    public RendererHolder m_additiveItems;
    public ParticleSystem[] m_additiveParticles;

    public void SetOpaque(bool active)
    {
        // With a wrong tag, the method logs an error and leaves every object unchanged.
        if (m_opaqueItems.m_tag != RendererHolder.Tag.Opaque)
        {
            Debug.LogError("The opaque component must also be tagged as Opaque.", m_opaqueItems.gameObject);
            return;
        }

        foreach (MeshRenderer r in m_opaqueItems.m_renderers)
        {
            r.gameObject.SetActive(active);
        }
    }

    public void SetAdditive(bool active)
    {
        if (m_additiveItems.m_tag != RendererHolder.Tag.Additive)
        {
            Debug.LogError("The additive component must also be tagged as Additive.", m_additiveItems.gameObject);
            return;
        }

        foreach (MeshRenderer r in m_additiveItems.m_renderers)
        {
            r.gameObject.SetActive(active);
        }


        // Particle systems switch together with the additive renderers and are never affected by
        // SetOpaque.
        foreach (ParticleSystem p in m_additiveParticles)
        {
           p.gameObject.SetActive(active);
        }
    }
}
