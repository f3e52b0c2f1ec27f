// Stand-in for the game's GuiBar: a HUD bar that moves to a new value once its delay has run out.
using UnityEngine;

public partial class GuiBar : MonoBehaviour
{
    public float m_delay;
    public float m_value = 1f;
    private float m_target = 1f;
    private float m_delayTimer;

    public void SetValue(float value)
    {
        if (value == m_target) return;
        m_target = value;
        m_delayTimer = m_delay;
    }

    public float GetValue() => m_value;

    private void Update()
    {
        if (m_delayTimer > 0f) m_delayTimer -= Time.deltaTime;
        else m_value = m_target;
    }
}
