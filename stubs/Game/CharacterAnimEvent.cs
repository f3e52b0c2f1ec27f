// Stand-in for the game's CharacterAnimEvent: the animation-event receiver beside a character's
// animator. Clip events arrive here by name (Speed, TrailOn, TrailOff, OnAttackTrigger); its per-frame
// update holds a freeze-frame.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class CharacterAnimEvent : MonoBehaviour
{
    public Character m_character;
    public Animator m_animator;
    public bool m_trailOn;
    private float m_pauseTimer;
    private float m_pauseSpeed = 1f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FixedUpdate()
    {
        if (m_pauseTimer <= 0f) return;
        m_pauseTimer -= Time.fixedDeltaTime;
        if (m_pauseTimer <= 0f) m_animator.speed = m_pauseSpeed;
    }

    /// <summary>Holds the animator still for that long; a new freeze while frozen only sets the time left.</summary>
    public void FreezeFrame(float delay)
    {
        if (m_pauseTimer <= 0f) m_pauseSpeed = m_animator.speed;
        m_pauseTimer = delay;
        m_animator.speed = 0f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Speed(AnimationEvent e) => m_animator.speed = e.floatParameter;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TrailOn() => m_trailOn = true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TrailOff() => m_trailOn = false;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnAttackTrigger()
    {
        if (m_character is Humanoid humanoid) humanoid.OnAttackTrigger();
    }
}
