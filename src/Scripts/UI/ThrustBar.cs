/*
 * Shows a value through a material property. Start gives the image its own material copy carrying
 * the gradient texture and caches the mask property ID. SetValue writes the float into that copy.
 */
using UnityEngine;
using UnityEngine.UI;

public class ThrustBar : MonoBehaviour {

    public Texture m_pathTexture;
    public float m_value;
    public Image m_image;
    private int m_shaderColorMaskID = -1;

    void Start()
    {
        var mat = new Material(m_image.material);
        mat.SetTexture("_GradTex", m_pathTexture);
        m_image.material = mat;

        m_shaderColorMaskID = Shader.PropertyToID("_ColorMask");
    }

	// Update is called once per frame
	void Update()
    {
	}


    public void SetValue(float v)
    {
        // Depends on Start having run, which cloned the material and cached the property ID.
        m_image.material.SetFloat(m_shaderColorMaskID, v);
    }
}
