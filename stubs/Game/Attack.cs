// Stand-in for the game's Attack: a weapon's attack. A clone of it is started by Humanoid.StartAttack:
// it pays its stamina, eitr and health, plays its clip by trigger (the chain level appended while it
// chains), hits at the clip's attack trigger (melee in reach and arc, an area, or a projectile) and is
// done when its clip has played.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Attack
{
    public enum AttackType { Horizontal, Vertical, Projectile, None, Area }

    public AttackType m_attackType;
    public string m_attackAnimation = "";
    public int m_attackChainLevels = 1;
    public float m_attackRange = 1.5f;
    public float m_attackAngle = 90f;
    public float m_attackRadius = 2f;
    public float m_attackStamina = 10f;
    public float m_attackEitr;
    public float m_attackHealth;
    public float m_attackHealthPercentage;
    public float m_damageMultiplier = 1f;
    public float m_staminaMultiplier = 1f;
    public float m_staggerMultiplier = 1f;
    public float m_forceMultiplier = 1f;
    public float m_raiseSkillAmount = 1f;
    public GameObject m_attackProjectile;
    public float m_projectileVel = 20f;
    public bool m_requiresReload;
    public float m_reloadTime;
    public float m_reloadStaminaDrain;

    public Humanoid m_character;
    public ItemDrop.ItemData m_weapon;
    public int m_currentAttackCainLevel;
    public float m_time;
    public bool m_wasInAttack;
    public bool m_isDone;
    /// <summary>The trigger this attack played.</summary>
    public string m_trigger = "";

    /// <summary>Presses within this many seconds of the last attack's end go on to its next chain level.</summary>
    public const float ChainWindow = 0.2f;

    public Attack Clone() => (Attack)MemberwiseClone();

    public float GetAttackStamina() => m_attackStamina * m_staminaMultiplier;
    public float GetAttackEitr() => m_attackEitr;

    /// <summary>A flat part plus a share of the health the attacker has.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetAttackHealth() => m_attackHealth + m_character.GetHealth() * m_attackHealthPercentage / 100f;

    public bool Start(Humanoid character, ItemDrop.ItemData weapon, Attack previousAttack, float timeSinceLastAttack)
    {
        m_character = character;
        m_weapon = weapon;
        float stamina = GetAttackStamina(), eitr = GetAttackEitr(), health = GetAttackHealth();
        if (!character.HaveStamina(stamina) || !character.HaveEitr(eitr) || (health > 0f && character.GetHealth() <= health))
        {
            character.Message(MessageHud.MessageType.Center, "Not enough to attack");
            return false;
        }
        if (m_requiresReload && !character.IsWeaponLoaded()) return false;
        character.UseStamina(stamina);
        character.UseEitr(eitr);
        if (health > 0f) character.UseHealth(health);
        if (m_requiresReload) character.ResetLoadedWeapon();
        bool chains = m_attackChainLevels > 1 && previousAttack != null && previousAttack.m_attackAnimation == m_attackAnimation
            && timeSinceLastAttack <= ChainWindow;
        m_currentAttackCainLevel = chains ? (previousAttack.m_currentAttackCainLevel + 1) % m_attackChainLevels : 0;
        m_trigger = m_attackChainLevels > 1 ? m_attackAnimation + m_currentAttackCainLevel : m_attackAnimation;
        character.m_zanim.SetTrigger(m_trigger);
        return true;
    }

    /// <summary>In the attack once its clip plays; done once the clip has ended (or never began within a second).</summary>
    public void Update(float dt)
    {
        m_time += dt;
        if (m_character.InAttack()) m_wasInAttack = true;
        else if (m_wasInAttack || m_time > 1f) Stop();
    }

    /// <summary>The attack's end also ends the speed its clip set.</summary>
    public void Stop()
    {
        m_isDone = true;
        m_character.m_animator.speed = 1f;
    }
    public bool IsDone() => m_isDone;

    public void OnAttackTrigger()
    {
        if (m_attackType == AttackType.Area) DoAreaAttack();
        else if (m_attackType == AttackType.Projectile) FireProjectile();
        else DoMeleeAttack();
    }

    /// <summary>Hits each character in reach within the arc ahead; a swing that hits gives the attacker adrenaline once and raises the skill.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoMeleeAttack()
    {
        Transform self = m_character.transform;
        float arc = m_attackType == AttackType.Vertical ? Mathf.Min(m_attackAngle, 30f) : m_attackAngle;
        bool hitSomething = false;
        foreach (Character target in Character.GetAllCharacters().ToArray())
        {
            Vector3 toTarget = target.transform.position - self.position;
            if (!CanHit(target) || toTarget.magnitude - target.GetRadius() > m_attackRange
                || Vector3.Dot(self.forward, toTarget.normalized) < Mathf.Cos(arc / 2f * Mathf.Deg2Rad)) continue;
            target.Damage(NewHit(target, toTarget.normalized));
            hitSomething = true;
        }
        if (!hitSomething) return;
        m_character.AddAdrenaline(1f);
        m_character.RaiseSkill(m_weapon.m_shared.m_skillType, m_raiseSkillAmount);
    }

    /// <summary>Hits each character within m_attackRadius of the point the weapon lands, in front; each hit gives the attacker adrenaline.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoAreaAttack()
    {
        Transform self = m_character.transform;
        Vector3 centre = self.position + self.forward;
        bool hitSomething = false;
        foreach (Character target in Character.GetAllCharacters().ToArray())
        {
            Vector3 toTarget = target.transform.position - centre;
            if (!CanHit(target) || toTarget.magnitude - target.GetRadius() > m_attackRadius) continue;
            target.Damage(NewHit(target, (target.transform.position - self.position).normalized));
            m_character.AddAdrenaline(1f);
            hitSomething = true;
        }
        if (hitSomething) m_character.RaiseSkill(m_weapon.m_shared.m_skillType, m_raiseSkillAmount);
    }

    private void FireProjectile()
    {
        Transform self = m_character.transform;
        GameObject shot = Object.Instantiate(m_attackProjectile, self.position + Vector3.up + self.forward * 0.5f, self.rotation);
        Projectile projectile = shot.AddComponent<Projectile>();
        projectile.Setup(m_character, self.forward * m_projectileVel, NewHit(null, self.forward), m_raiseSkillAmount);
    }

    private bool CanHit(Character target) => target != m_character && !target.IsDead();

    private HitData NewHit(Character target, Vector3 dir)
    {
        HitData hit = new HitData
        {
            m_damage = m_weapon.GetDamage(),
            m_point = target != null ? target.GetCenterPoint() : m_character.GetCenterPoint(),
            m_dir = dir,
            m_pushForce = m_weapon.m_shared.m_attackForce * m_forceMultiplier,
            m_staggerMultiplier = m_staggerMultiplier,
            m_backstabBonus = m_weapon.m_shared.m_backstabBonus,
            m_skill = m_weapon.m_shared.m_skillType,
            m_skillRaiseAmount = m_raiseSkillAmount,
            m_ranged = m_attackType == AttackType.Projectile,
        };
        hit.ApplyModifier(m_damageMultiplier);
        hit.SetAttacker(m_character);
        if (target != null) System.Console.WriteLine($"[Hit] {m_weapon.m_dropPrefab?.name} hits {target.m_name} for {hit.GetTotalDamage().ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)}");
        return hit;
    }
}
