// Stand-in for the game's Character: any creature or player, with health, a body moving on the ground
// under gravity, an animator on its visual child, and the damage path (dodge, block, resistances,
// backstab, stagger, then ApplyDamage).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Character : MonoBehaviour
{
    public enum Faction { Players, Monsters }

    private static readonly List<Character> s_characters = new List<Character>();

    public string m_name = "";
    public Faction m_faction = Faction.Monsters;
    public bool m_boss;
    public bool m_tamed;
    public int m_level = 1;
    public float m_health = 100f;
    public float m_maxHealth = 100f;
    public float m_walkSpeed = 2f;
    public float m_runSpeed = 7f;
    public float m_jumpForce = 5f;
    public float m_staggerDamageMultiplier = 2f;
    public HitData.DamageModifiers m_damageModifiers = new HitData.DamageModifiers();
    public WeakSpot[] m_weakSpots = new WeakSpot[0];

    public ZNetView m_nview;
    public Rigidbody m_body;
    public Collider m_collider;
    public Animator m_animator;
    public ZSyncAnimation m_zanim;
    public CharacterAnimEvent m_animEvent;
    public SEMan m_seman;
    public BaseAI m_baseAI;

    public Vector3 m_moveDir;
    public bool m_run;
    public bool m_running;
    public bool m_groundContact = true;
    public float m_maxAirAltitude;

    public static List<Character> GetAllCharacters() => s_characters;

    /// <summary>Puts the character's parts together: network view, body, collider, and the animator with its event receiver on a visual child.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        s_characters.Add(this);
        m_nview = gameObject.AddComponent<ZNetView>();
        m_body = gameObject.AddComponent<Rigidbody>();
        m_collider = gameObject.AddComponent<Collider>();
        m_seman = new SEMan(this);
        m_baseAI = GetComponent<BaseAI>();
        GameObject visual = new GameObject("Visual");
        visual.transform.SetParent(transform);
        m_animator = visual.AddComponent<Animator>();
        Content.SetupAnimator(m_animator);
        m_animEvent = visual.AddComponent<CharacterAnimEvent>();
        m_animEvent.m_character = this;
        m_animEvent.m_animator = m_animator;
        m_zanim = gameObject.AddComponent<ZSyncAnimation>();
        m_zanim.m_animator = m_animator;
        m_maxAirAltitude = transform.position.y;
        AwakeParts();
    }

    protected virtual void AwakeParts() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDestroy() => s_characters.Remove(this);

    private void FixedUpdate()
    {
        float dt = Time.fixedDeltaTime;
        UpdateMotion(dt);
        UpdateGroundContact(dt);
        CustomFixedUpdate(dt);
    }

    protected virtual void CustomFixedUpdate(float dt) => m_seman.Update(dt);

    /// <summary>Walks or runs along m_moveDir on the ground (a dodge rolls on), keeps its speed in the air, and falls under gravity.</summary>
    protected virtual void UpdateMotion(float dt)
    {
        Vector3 velocity = m_body.linearVelocity;
        m_running = m_run && m_moveDir.sqrMagnitude > 0f && CanRun();
        if (m_groundContact)
        {
            Vector3 walk = GetMoveVelocity();
            velocity = new Vector3(walk.x, velocity.y, walk.z);
        }
        // The step takes the speed the frame starts with, and gravity then adds to it.
        Vector3 step = velocity * dt;
        velocity += Physics.gravity * dt;
        MoveAgainstCharacters(ref step);
        Vector3 position = transform.position + step;
        float ground = ZoneSystem.instance.GetGroundHeight(position);
        m_groundContact = position.y <= ground;
        if (m_groundContact)
        {
            position.y = ground;
            velocity.y = 0f;
        }
        transform.position = position;
        m_body.linearVelocity = velocity;
    }

    /// <summary>Where the sliding-contact physics stops or deflects a step into another character's body.</summary>
    partial void MoveAgainstCharacters(ref Vector3 step);

    protected virtual Vector3 GetMoveVelocity() => m_moveDir * ((m_running ? m_runSpeed : m_walkSpeed) * (1f + GetEquipmentMovementModifier()));
    protected virtual bool CanRun() => true;
    public virtual float GetEquipmentMovementModifier() => 0f;

    /// <summary>On the ground, a fall from more than 4 m hurts 100 × (fall − 4) / 16; in the air the highest point is kept.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateGroundContact(float dt)
    {
        float y = transform.position.y;
        if (!m_groundContact)
        {
            m_maxAirAltitude = Mathf.Max(m_maxAirAltitude, y);
            return;
        }
        float fall = m_maxAirAltitude - y;
        m_maxAirAltitude = y;
        if (fall <= 4f) return;
        HitData hit = new HitData { m_point = transform.position, m_dir = Vector3.down, m_blockable = false, m_dodgeable = false };
        hit.m_damage.m_damage = 100f * (fall - 4f) / 16f;
        Damage(hit);
    }

    /// <summary>A hit: missed while dodge-invincible, blocked, reduced by resistances, raised by backstab and stagger, then applied.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        if (IsDead()) return;
        if (hit.m_dodgeable && IsDodgeInvincible())
        {
            OnHitWhileDodging();
            return;
        }
        Character attacker = hit.GetAttacker();
        if (this is Humanoid humanoid) humanoid.BlockAttack(hit, attacker);
        hit.m_damage.ApplyResistance(GetDamageModifiers(GetWeakSpot(hit.m_weakSpot)));
        if (m_baseAI != null && !m_baseAI.IsAlerted())
        {
            hit.ApplyModifier(hit.m_backstabBonus);
            m_baseAI.SetAlerted(true);
        }
        if (IsStaggering()) hit.ApplyModifier(m_staggerDamageMultiplier);
        ApplyDamage(hit);
    }

    /// <summary>Takes the hit's damage from health; at none left the character dies.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplyDamage(HitData hit)
    {
        m_health -= hit.GetTotalDamage();
        if (m_health <= 0f) OnDeath();
    }

    public virtual void OnDeath()
    {
        m_health = 0f;
        System.Console.WriteLine("[Game] " + m_name + " died");
    }

    protected virtual bool IsDodgeInvincible() => false;
    protected virtual void OnHitWhileDodging() { }

    public WeakSpot GetWeakSpot(short index) => index >= 0 && index < m_weakSpots.Length ? m_weakSpots[index] : null;
    public HitData.DamageModifiers GetDamageModifiers(WeakSpot weakSpot = null) => weakSpot?.m_damageModifiers ?? m_damageModifiers;

    public void Stagger(Vector3 forceDirection) => m_zanim.SetTrigger("stagger");

    public float GetHealth() => m_health;
    public virtual float GetMaxHealth() => m_maxHealth;
    public void Heal(float hp, bool showText = true) => m_health = Mathf.Min(m_health + hp, GetMaxHealth());
    public void UseHealth(float hp) => m_health = Mathf.Max(1f, m_health - hp);
    public bool IsDead() => m_health <= 0f;
    public int GetLevel() => m_level;
    public bool IsBoss() => m_boss;
    public bool IsTamed() => m_tamed;
    public BaseAI GetBaseAI() => m_baseAI;
    public ZDOID GetZDOID() => m_nview.GetZDO().m_uid;
    public Vector3 GetCenterPoint() => transform.position + Vector3.up;
    public float GetRadius() => m_collider.radius;

    public bool IsOnGround() => m_groundContact;
    public bool IsSwimming() => transform.position.y < ZoneSystem.instance.m_waterLevel - 1f;
    public bool IsRunning() => m_running;
    public bool IsStaggering() => InState("stagger") || m_animator.GetNextAnimatorStateInfo(0).IsTag("stagger");
    public bool InAttack() => InState("attack");
    public bool InDodge() => InState("dodge") || m_animator.GetNextAnimatorStateInfo(0).IsTag("dodge");

    /// <summary>Whether the animator plays a state of that tag (heading into it during a transition doesn't count yet, except for a dodge or a stagger).</summary>
    protected bool InState(string tag) => m_animator.GetCurrentAnimatorStateInfo(0).IsTag(tag);

    public virtual bool IsBlocking() => false;
    public virtual bool IsEncumbered() => false;
    public virtual void AddAdrenaline(float v) { }
    public virtual float GetSkillFactor(Skills.SkillType skill) => 0f;
    /// <summary>A creature has no skills; a tame levels its owner's.</summary>
    public virtual void RaiseSkill(Skills.SkillType skill, float value = 1f) => GetComponent<Tameable>()?.RaiseOwnerSkill(this, value);
    public virtual void Message(MessageHud.MessageType type, string msg) { }
    public virtual bool HaveStamina(float amount = 0f) => true;
    public virtual void UseStamina(float stamina) { }
    public virtual bool HaveEitr(float amount = 0f) => true;
    public virtual void UseEitr(float eitr) { }

    public void FreezeFrame(float duration) => m_animEvent.FreezeFrame(duration);
}
