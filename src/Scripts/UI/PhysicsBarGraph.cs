/*
 * Drives four bars (thrust, brake, drift and turn) whose brightness eases toward targets taken
 * from a physics data record. SetBars turns the record into targets. Each Update moves every value
 * halfway to its target and writes it as a grey mask colour into that bar's material. Start gives
 * each Image its own material copy first, so these per-frame writes don't change other Images that
 * share the same material asset.
 */
using UnityEngine;
using UnityEngine.UI;

public class PhysicsBarGraph : MonoBehaviour
{
    public Image m_thrustBar;
    public Image m_brakeBar;
    public Image m_driftBar;
    public Image m_turnBar;
    private float m_thrustValue;
    private float m_thrustTarget;
    private float m_brakeValue;
    private float m_brakeTarget;
    private float m_driftValue;
    private float m_driftTarget;
    private float m_turnValue;
    private float m_turnTarget;


    void Start()
    {
        m_thrustBar.material = Instantiate<Material>(m_thrustBar.material);
        m_brakeBar.material = Instantiate<Material>(m_brakeBar.material);
        m_driftBar.material = Instantiate<Material>(m_driftBar.material);
        m_turnBar.material = Instantiate<Material>(m_turnBar.material);
    }


    void Update()
    {
        m_thrustValue = BlendTo(m_thrustValue, m_thrustTarget);
        m_thrustBar.material.SetColor("_RGBAMask", new Color(m_thrustValue, m_thrustValue, m_thrustValue, 1.0f));
        
        m_brakeValue = BlendTo(m_brakeValue, m_brakeTarget);
        m_brakeBar.material.SetColor("_RGBAMask", new Color(m_brakeValue, m_brakeValue, m_brakeValue, 1.0f));

        m_driftValue = BlendTo(m_driftValue, m_driftTarget);
        m_driftBar.material.SetColor("_RGBAMask", new Color(m_driftValue, m_driftValue, m_driftValue, 1.0f));

        m_turnValue = BlendTo(m_turnValue, m_turnTarget);
        m_turnBar.material.SetColor("_RGBAMask", new Color(m_turnValue, m_turnValue, m_turnValue, 1.0f));
    }


    private float BlendTo(float i, float t)
    {
        // An equal-weight average, so each frame closes half the gap: going from 0 toward 1 gives
        // 0.5, 0.75, 0.875. It ignores delta time, so the easing speed depends on frame rate.
        return (t * 0.5f) + (i * 0.5f);
    }

    public void SetBars(WipeoutPhysics.Data data)
    {
        // Each divisor sets the stat that fills a bar: thrust 50 or brake 5 gives 1.0. Drift is
        // inverted, so a lateral drag of 0.2 gives 0.8. Nothing clamps, so larger stats give
        // values above 1.
        m_thrustTarget = (data.m_maxForwardThrust) / 50.0f;
        m_brakeTarget = (data.m_maxBrakeForce) / 5.0f;
        m_driftTarget = (1.0f - data.m_lateralDrag);
        m_turnTarget = (data.m_maxTurnSpeed) / 5.0f;
    }
}
