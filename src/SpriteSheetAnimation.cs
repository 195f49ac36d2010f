/*
 * Animates a grid sprite sheet on one material of a mesh renderer by moving the main texture
 * offset one cell per frame, after the EffectTimer update has run.
 */
using UnityEngine;

public class SpriteSheetAnimation : EffectTimer {
	public int numSpritesX = 8;
	public int numSpritesY = 8;

	public MeshRenderer m_meshRenderer;
	public int m_materialIndex;

	private int m_frame =0;
	private int m_numFrames;
	private float m_numSpritesXRecip;
	private float m_numSpritesYRecip;

	// Use this for initialization
	void Start () {
		m_numFrames = numSpritesX * numSpritesY;
		m_numSpritesXRecip = 1.0f / (float)(numSpritesX);
		m_numSpritesYRecip = 1.0f / (float)(numSpritesY);

		// The start frame is the instance ID modulo the cell count, so instances with different
		// IDs can start on different cells.
		m_frame = this.GetInstanceID () % m_numFrames;
	}
	
	// Update is called once per frame
	override protected void Update () {
		base.Update();
		// Frame 10 on an 8×8 sheet is column 2, row 1, which gives an offset of (0.25, 0.125).
		float x = (float)(m_frame % numSpritesX) * m_numSpritesXRecip;
		float y = (float)(m_frame / numSpritesX) * m_numSpritesYRecip;

		m_meshRenderer.materials[m_materialIndex].SetTextureOffset("_MainTex", new Vector2(x, y));
		m_frame = (m_frame + 1) % m_numFrames;
	}
}
