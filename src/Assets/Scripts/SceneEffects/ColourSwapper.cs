/*
 * Sets one colour property on every held renderer, moving to the next entry of m_colours on each
 * Apply, starting from the first.
 */
using UnityEngine;

public class ColourSwapper : MonoBehaviour {
    public Color [] m_colours;
    public RendererHolder m_renderers;

    public string m_colourName = "_EmitTint";

    private int m_index = 0;

    void Start()
    {
        m_index = 0;
        Apply();
    }

    public void Apply()
    {
        foreach (MeshRenderer r in m_renderers.m_renderers)
        {
            r.material.SetColor(m_colourName, m_colours[m_index]);
        }

        // The index wraps around: with three colours, successive calls use 0, 1, 2, then 0 again.
        m_index = (++m_index) % m_colours.Length;
    }
}
