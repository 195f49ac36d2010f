/*
 * Groups mesh renderers under a tag that DioramaLayer checks before toggling them.
 */
using UnityEngine;

public class RendererHolder : MonoBehaviour {
    public enum Tag { MaterialSwap, Opaque, Additive }

    public Tag m_tag;

    public MeshRenderer[] m_renderers;
}
