// Stand-in for the game's Projectile: a shot flying straight under gravity that hits the first
// character it comes near (other than its owner), giving the owner adrenaline and skill.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Projectile : MonoBehaviour
{
    public Character m_owner;
    public Vector3 m_vel;
    public HitData m_hitData;
    public Skills.SkillType m_skill;
    public float m_raiseSkillAmount = 1f;
    public float m_ttl = 5f;

    public void Setup(Character owner, Vector3 velocity, HitData hit, float raiseSkillAmount)
    {
        m_owner = owner;
        m_vel = velocity;
        m_hitData = hit;
        m_skill = hit.m_skill;
        m_raiseSkillAmount = raiseSkillAmount;
    }

    private void FixedUpdate()
    {
        float dt = Time.fixedDeltaTime;
        m_vel += Physics.gravity * dt;
        transform.position += m_vel * dt;
        // Hits come from the distance to each character's centre against its radius plus 0.3. The
        // game's Projectile instead sweeps a sphere cast each step, which also stops on terrain
        // and objects.
        foreach (Character target in Character.GetAllCharacters().ToArray())
            if (target != m_owner && !target.IsDead() && Vector3.Distance(target.GetCenterPoint(), transform.position) <= target.GetRadius() + 0.3f)
            {
                OnHit(target.m_collider, transform.position, false, -m_vel.normalized);
                return;
            }
        if ((m_ttl -= dt) <= 0f || transform.position.y < ZoneSystem.instance.GetGroundHeight(transform.position))
            OnHit(null, transform.position, false, Vector3.up);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnHit(Collider collider, Vector3 hitPoint, bool water, Vector3 normal)
    {
        Character target = collider != null ? collider.GetComponent<Character>() : null;
        if (target != null)
        {
            m_hitData.m_point = hitPoint;
            m_hitData.m_dir = m_vel.normalized;
            target.Damage(m_hitData);
            m_owner.AddAdrenaline(2f);
            m_owner.RaiseSkill(m_skill, m_raiseSkillAmount);
        }
        Destroy(gameObject);
    }
}
