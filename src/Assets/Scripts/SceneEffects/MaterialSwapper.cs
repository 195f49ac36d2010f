/*
 * Cycles a texture property on the held renderers through m_textures. Start applies the first
 * texture, and each Apply applies the next one, wrapping at the end.
 */
using UnityEngine;

public class MaterialSwapper : MonoBehaviour {
    public Texture2D[] m_textures;
    public RendererHolder m_renderers;

    private int m_index = 0;

    public string m_textureName = "_MainTex";

    void Start()
    {
        m_index = 0;
        Apply();
    }

    public void Apply()
    {
        foreach (MeshRenderer r in m_renderers.m_renderers)
        {
            r.material.SetTexture(m_textureName, m_textures[m_index]);
        }

        m_index = (++m_index) % m_textures.Length;
    }

    public void AttachToNewLapHandler()
    {
        // Registers Apply with RaceController so that each new lap advances the texture.
        RaceController.AddNewLapHandler(Apply);
    }
}
