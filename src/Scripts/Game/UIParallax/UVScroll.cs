/*
 * Scrolls a mesh's main texture by advancing one material's offset at a fixed rate each frame,
 * with the texture scale set once in Start.
 */
using UnityEngine;

/*
* Scirpt to scroll UVs ofa renderer
*/
[RequireComponent(typeof(MeshRenderer))]
public class UVScroll : MonoBehaviour
{
    public Vector2 m_dirPerSec = Vector2.zero;
    public Vector2 m_scale = Vector2.one;
    public int m_materialIndex = -1;

    Vector2 m_baseOffset;
    Vector2 m_currOffset;

    Material m_material;

    void Start()
    {
        MeshRenderer renderer = GetComponent<MeshRenderer>();

        // -1 means the renderer's first material; otherwise the index selects from its materials
        // array.
        if (m_materialIndex == -1)
        {
            m_material = renderer.material;
        }
        else
        {
            m_material = renderer.materials[m_materialIndex];
        }

        m_material.SetTextureScale("_MainTex", m_scale);

        m_baseOffset = m_material.GetTextureOffset("_MainTex");
        m_currOffset = m_baseOffset;
    }

    void Update()
    {
        m_currOffset += m_dirPerSec * Time.deltaTime;

        // Wraps by one scale unit: scale 1, offset 0.98, step 0.05 gives 1.03, then 0.03.
        if (m_currOffset.x > m_scale.x)
        {
            m_currOffset.x -= m_scale.x;
        }

        if (m_currOffset.y > m_scale.y)
        {
            m_currOffset.y -= m_scale.y;
        }

        m_material.SetTextureOffset("_MainTex", m_currOffset);
    }
}
