using System;
using System.Collections.Generic;
using System.Globalization;
using ActiveCombat.Core;
using ActiveCombat.Movesets;
using BepInEx.Configuration;

namespace ActiveCombat.DualWield;

/// The combos of the dual-wield stances: each stance has configurable combo steps, a heavy attack and
/// attacks for special situations, and each step may use either hand.
internal static class Stances
{
    /// <summary>
    /// Every stance binds this many step slots. Slots beyond a stance's defaults start as None.
    /// </summary>
    private const int MaxSteps = 4;

    /// The last stance attack started, and the step it performed.
    private static Attack _lastAttack;
    /// <summary>
    /// One static chain record, compared by attack reference in Begin.
    /// </summary>
    private static int _lastStep;

    /// A stance attack being started or performed.
    internal sealed class StanceAttack
    {
        public readonly DualStance Stance;
        public readonly MovesetEntry Entry;
        public readonly StanceHands Hands;

        /// The chain step performed, or -1 for an attack that does not chain.
        public readonly int Step;

        /// The combo's length this step belongs to (so the chain counter wraps where the combo ends).
        public readonly int ComboLength;
        public readonly ItemDrop.ItemData MainHand;
        public Attack Attack;

        /// The hits this attack has dealt so far, for the hand the next blow belongs to.
        public int Hits;
        private string _label;

        public StanceAttack(DualStance stance, StanceStep step, int index, int combo,
            ItemDrop.ItemData mainHand, string label)
        {
            _label = label;
            Stance = stance;
            Entry = step.Entry;
            Hands = step.Hands;
            Step = index;
            ComboLength = combo;
            MainHand = mainHand;
        }

        public string Describe()
        {
            return $"{Stance} {_label}: {Entry.Animation}";
        }
    }

    /// The weapon state a stance hit overrides, restored after the hit.
    internal sealed class HitState
    {
        private readonly Attack _attack;
        private readonly ItemDrop.ItemData _weapon;
        private readonly float _damage;
        private readonly float _stagger;
        private readonly float _force;

        /// <summary>
        /// Captured before BeforeHit changes anything. Restore writes all four back, so halving for
        /// Both never compounds across hits.
        /// </summary>
        public HitState(Attack attack)
        {
            _attack = attack;
            _weapon = attack.m_weapon;
            _damage = attack.m_damageMultiplier;
            _stagger = attack.m_staggerMultiplier;
            _force = attack.m_forceMultiplier;
        }

        public void Restore()
        {
            _attack.m_weapon = _weapon;
            _attack.m_damageMultiplier = _damage;
            _attack.m_staggerMultiplier = _stagger;
            _attack.m_forceMultiplier = _force;
        }
    }

    /// The game's animations built into the dual-wield stances, for a configuration that does not
    /// set its own.
    private sealed class Defaults
    {
        public readonly (string Animation, StanceHands Hands, float Damage, float Stamina)[] Steps;
        public readonly (string Animation, StanceHands Hands, float Damage, float Stamina) Heavy;

        public Defaults((string Animation, StanceHands Hands, float Damage, float Stamina)[] steps,
            (string Animation, StanceHands Hands, float Damage, float Stamina) heavy)
        {
            Steps = steps;
            Heavy = heavy;
        }
    }

    /// <summary>
    /// BindConfig walks these keys. Each stance here also needs a ContextDefaults array with one
    /// entry per Contexts element.
    /// </summary>
    private static readonly Dictionary<DualStance, Defaults> Starting = new Dictionary<DualStance, Defaults>
    {
        // The knives: right, left, then both.
        [DualStance.TwinBlades] = new Defaults(
            new[]
            {
                ("dual_knives0", StanceHands.Right, 1f, 1f),
                ("dual_knives1", StanceHands.Left, 1f, 1f),
                ("dual_knives2", StanceHands.Both, 1f, 1.2f)
            },
            ("dual_knives_secondary", StanceHands.Both, 2f, 2f)),
        // The game's dual-axe chain, the two-hit steps at reduced damage.
        [DualStance.TwinChops] = new Defaults(
            new[]
            {
                ("dualaxes0", StanceHands.Left, 1f, 1f),
                ("dualaxes1", StanceHands.Left, 1f, 1f),
                ("dualaxes2", StanceHands.LeftThenRight, 0.75f, 1.2f),
                ("dualaxes3", StanceHands.RightThenLeft, 0.6f, 1.4f)
            },
            ("dualaxes_secondary", StanceHands.Both, 2f, 2f)),
        // The sword's swing, then the dual axes' steps.
        [DualStance.SwordPair] = new Defaults(
            new[]
            {
                ("swing_longsword0", StanceHands.Right, 1f, 1f),
                ("dualaxes1", StanceHands.Left, 1f, 1f),
                ("dualaxes2", StanceHands.LeftThenRight, 0.6f, 1.4f)
            },
            ("dualaxes_secondary", StanceHands.Both, 2f, 2f)),
        // The main-hand weapon's own steps around a knife stab in the off hand.
        [DualStance.MainGauche] = new Defaults(
            new[]
            {
                ("WeaponStep1", StanceHands.Right, 1f, 1f),
                ("dual_knives1", StanceHands.Left, 1f, 1f),
                ("WeaponStep3", StanceHands.Right, 1f, 1f)
            },
            ("dual_knives_secondary", StanceHands.Both, 2f, 2f))
    };

    /// The situations outside the combo a stance has its own attack for: a sprint, a roll, a jump,
    /// a counter.
    private static readonly AttackContext[] Contexts =
    {
        AttackContext.Sprint, AttackContext.Roll, AttackContext.Jump, AttackContext.Counter
    };

    /// Each stance's default attacks for those situations, in the order of <see cref="Contexts"/>.
    private static readonly Dictionary<DualStance, (MovesetEntry Entry, StanceHands Hands)[]>
        ContextDefaults =
            new Dictionary<DualStance, (MovesetEntry Entry, StanceHands Hands)[]>
            {
                // Each array follows the order of Contexts: sprint, roll, jump, counter.
                [DualStance.TwinBlades] =
                    new[]
                    {
                        (new MovesetEntry("dual_knives2") { Damage = 1f, Stamina = 1f, Range = 1.2f,
                                Windup = 1.25f, Speed = 1.25f }, StanceHands.Both),
                        (new MovesetEntry("dual_knives2") { Damage = 0.9f, Stamina = 0.8f,
                                Speed = 1.3f }, StanceHands.Both),
                        (new MovesetEntry("dual_knives0") { Damage = 1f, Stamina = 1.2f }, StanceHands.Right),
                        (new MovesetEntry("dual_knives2") { Damage = 1.75f, Stamina = 1f },
                                StanceHands.Both)
                    },
                [DualStance.TwinChops] =
                    new[]
                    {
                        (new MovesetEntry("dualaxes0") { Damage = 1f, Stamina = 1.2f,
                                Windup = 1.8f }, StanceHands.Left),
                        (new MovesetEntry("dualaxes2") { Damage = 0.5f, Stamina = 1f,
                                Speed = 1.25f }, StanceHands.LeftThenRight),
                        (new MovesetEntry("dualaxes0") { Damage = 1f, Stamina = 1.2f },
                                StanceHands.Left),
                        (new MovesetEntry("dualaxes3") { Damage = 0.9f, Stamina = 1f },
                                StanceHands.RightThenLeft)
                    },
                [DualStance.SwordPair] =
                    new[]
                    {
                        (new MovesetEntry("swing_longsword1") { Damage = 1f, Stamina = 1.1f, Range = 1.2f,
                                Windup = 1.2f, Speed = 1.2f }, StanceHands.Right),
                        (new MovesetEntry("dualaxes0") { Damage = 0.9f, Stamina = 1f, Speed = 1.25f },
                                StanceHands.Left),
                        (new MovesetEntry("dualaxes0") { Damage = 1f, Stamina = 1.2f }, StanceHands.Left),
                        (new MovesetEntry("dualaxes3") { Damage = 0.9f, Stamina = 1f },
                                StanceHands.RightThenLeft)
                    },
                [DualStance.MainGauche] =
                    new[]
                    {
                        (new MovesetEntry("swing_longsword1") { Damage = 1f, Stamina = 1.1f, Range = 1.2f,
                                Windup = 1.2f, Speed = 1.2f }, StanceHands.Right),
                        (new MovesetEntry("dualaxes0") { Damage = 0.9f, Stamina = 0.8f, Speed = 1.15f },
                                StanceHands.Left),
                        (new MovesetEntry("swing_longsword2") { Damage = 1f, Stamina = 1.2f,
                                Type = MovesetAttackType.Vertical }, StanceHands.Right),
                        (new MovesetEntry("dual_knives1") { Damage = 1.75f, Stamina = 0.8f, Stagger = 2f,
                                Windup = 1.2f, Speed = 1.2f }, StanceHands.Left)
                    }
            };

    /// <summary>
    /// Filled only by BindConfig. Until then BeginContext finds nothing and returns null.
    /// </summary>
    private static readonly Dictionary<(DualStance Stance, AttackContext Context), MovesetSettings>
        ContextAttacks = new Dictionary<(DualStance Stance, AttackContext Context), MovesetSettings>();

    /// Each stance's combo steps and heavy attack.
    private static readonly Dictionary<DualStance, StanceStepSettings[]> Combos =
        new Dictionary<DualStance, StanceStepSettings[]>();
    /// <summary>
    /// A heavy has no chain step; Begin starts it with step -1.
    /// </summary>
    private static readonly Dictionary<DualStance, StanceStepSettings> Heavies =
        new Dictionary<DualStance, StanceStepSettings>();

    public static void BindConfig(ConfigFile config)
    {
        foreach (var pair in Starting)
        {
            var stance = pair.Key;
            var defaults = pair.Value;
            // All slots are bound even for a three-step default. The fourth defaults to None, so
            // the combo stops after three unless it is configured.
            var steps = new StanceStepSettings[MaxSteps];
            for (var i = 0; i < MaxSteps; i++)
            {
                if (i < defaults.Steps.Length)
                {
                    var step = defaults.Steps[i];
                    // The section is 1-based, for example "Stance.TwinBlades.Step1" for index 0.
                    steps[i] = new StanceStepSettings(config, $"Stance.{stance}.Step{i + 1}",
                        $"{stance} combo's step {i + 1}", step.Animation, step.Hands, step.Damage,
                        step.Stamina);
                }
                else
                {
                    steps[i] = new StanceStepSettings(config, $"Stance.{stance}.Step{i + 1}",
                        $"{stance} combo's step {i + 1}", StanceStepSettings.None, StanceHands.Right, 1f, 1f);
                }
            }

            Combos[stance] = steps;

            var heavy = defaults.Heavy;
            Heavies[stance] = new StanceStepSettings(config, $"Stance.{stance}.Heavy",
                $"{stance} heavy attack", heavy.Animation, heavy.Hands, heavy.Damage, heavy.Stamina);

            for (var i = 0; i < Contexts.Length; i++)
            {
                var (entry, hands) = ContextDefaults[stance][i];
                // The section is named by stance and situation, for example
                // "Stance.TwinChops.Sprint".
                ContextAttacks[(stance, Contexts[i])] = new MovesetSettings(config,
                    $"Stance.{stance}.{Contexts[i]}",
                    $"{stance} attack when {Movesets.Movesets.Describe(Contexts[i])}", entry, hands);
            }
        }
    }

    /// The stance's attack for this start, or null for a stance without steps (both weapons plain),
    /// or when the step's animation is set to none.
    public static StanceAttack Begin(Player player, bool secondary)
    {
        // A pending start from an earlier call is discarded first. A null return therefore leaves
        // nothing pending.
        _starting = null;
        var stance = DualStances.Of(player);
        if (stance == DualStance.None)
        {
            return null;
        }

        var mainHand = player.m_rightItem;
        if (secondary)
        {
            var heavy = Heavies[stance].Step(mainHand);
            return _starting = heavy == null ? null : new StanceAttack(stance, heavy, -1, 0, mainHand, "heavy");
        }

        var steps = new List<StanceStep>();
        // Steps count up to the first None, and later slots are ignored. Steps 1 and 2 set, 3 None
        // and 4 set gives a two-step combo.
        foreach (var setting in Combos[stance])
        {
            var step = setting.Step(mainHand);
            if (step == null)
            {
                break;
            }

            steps.Add(step);
        }

        if (steps.Count == 0)
        {
            return null;
        }

        // The chain continues only from the attack last recorded and only within 0.2 of the last
        // attack. Otherwise it restarts at step 1.
        var previous = player.m_currentAttack ?? player.m_previousAttack;
        var index = previous != null && ReferenceEquals(previous, _lastAttack) &&
                    player.m_timeSinceLastAttack <= 0.2f ? _lastStep + 1 : 0;
        // Wraps at the combo's end, and also when the combo got shorter since the last step. With
        // three steps, index 3 becomes 0.
        if (index >= steps.Count)
        {
            index = 0;
        }

        return _starting = new StanceAttack(stance, steps[index], index, steps.Count, mainHand,
            $"step {index + 1}");
    }

    /// The stance's moveset for a placed situation, or null where the stance has none (both weapons
    /// plain, or the situation set to none). A placed attack never continues the combo.
    public static StanceAttack BeginContext(Player player, AttackContext context)
    {
        _starting = null;
        var stance = DualStances.Of(player);
        if (stance == DualStance.None ||
            !ContextAttacks.TryGetValue((stance, AttackContexts.Setting(context)), out var attack))
        {
            return null;
        }

        var entry = attack.Entry();
        // Step -1 and length 0, so a situation attack never chains.
        return entry == null ? null : _starting =
            new StanceAttack(stance, new StanceStep(entry, attack.Hands), -1, 0,
                player.m_rightItem, context.ToString());
    }

    /// Discards a stance attack that did not begin.
    public static void Abandon()
    {
        _starting = null;
    }

    /// Called after an attack was started: sets a stance attack's chain length and step on the
    /// attack, so the next start continues the combo.
    public static void Started(Humanoid humanoid, Attack attack)
    {
        var starting = _starting;
        _starting = null;
        // Only the attack that actually became the current one takes the pending stance attack. A
        // failed start just clears it.
        if (starting == null || attack == null || !ReferenceEquals(humanoid.m_currentAttack, attack))
        {
            return;
        }

        starting.Attack = attack;
        // Set before the step check, so heavy and situation attacks still hit with the configured
        // hands.
        _current = starting;
        if (starting.Step < 0)
        {
            return; // Heavy and situation attacks do not chain.
        }

        // The chain length is overwritten with the combo's length, so the game's chain counter
        // wraps where the combo ends.
        attack.m_attackChainLevels = starting.ComboLength;
        attack.m_currentAttackCainLevel = starting.Step;
        _lastAttack = attack;
        _lastStep = starting.Step;
    }

    /// A stance attack deals each hit with the weapon of the hand the step names: the attack's weapon
    /// and multipliers are set for this very hit and restored after it.
    /// Every call is balanced by <see cref="AfterHit"/>.
    public static HitState BeforeHit(Humanoid humanoid)
    {
        var current = _current;
        var attack = humanoid.m_currentAttack;
        // Any other attack gets null and keeps its own weapon. AfterHit accepts that null.
        if (current == null || attack == null || !ReferenceEquals(current.Attack, attack) ||
            !CombatConfig.DualWield.Value)
        {
            return null;
        }

        var main = humanoid.m_rightItem;
        // An ineligible off hand makes "off" fall back to the main-hand weapon.
        var off = OffHand.IsEligible(humanoid.m_leftItem) ? humanoid.m_leftItem : main;
        // Counts every call. The two-hit orders split only hit 0 from all later hits.
        var hitNumber = current.Hits++;
        var state = new HitState(attack);
        switch (current.Hands)
        {
            case StanceHands.Left:
                attack.m_weapon = off;
                break;
            case StanceHands.RightThenLeft:
                attack.m_weapon = hitNumber == 0 ? main : off;
                break;
            case StanceHands.LeftThenRight:
                attack.m_weapon = hitNumber == 0 ? off : main;
                break;
            // One off-hand trigger runs inside this hit, then the caller's hit continues with the
            // main weapon. A damage of 2 becomes 1 for each.
            case StanceHands.Both:
                // Both weapons hit, each for half the damage.
                attack.m_damageMultiplier *= 0.5f;
                attack.m_staggerMultiplier *= 0.5f;
                attack.m_forceMultiplier *= 0.5f;
                attack.m_weapon = off;
                attack.OnAttackTrigger();
                attack.m_weapon = main;
                break;
            default:
                attack.m_weapon = main;
                break;
        }

        return state;
    }

    public static void AfterHit(HitState state)
    {
        state?.Restore();
    }

    /// The stance attack being started, and the one being performed.
    private static StanceAttack _starting;
    /// <summary>
    /// _starting lives from Begin or BeginContext until Started or Abandon. _current stays until
    /// another stance attack starts.
    /// </summary>
    private static StanceAttack _current;
}

/// One step of a stance's combo: the game's animation performed, the hands that perform it, and its
/// damage and stamina against the weapon's own attack. An animation of WeaponStep1, WeaponStep2 or
/// WeaponStep3 resolves to the main-hand weapon's own combo step of that number. None ends the combo
/// at the step before.
internal sealed class StanceStep
{
    public StanceStep(MovesetEntry entry, StanceHands hands)
    {
        Entry = entry;
        Hands = hands;
    }

    public readonly MovesetEntry Entry;
    public readonly StanceHands Hands;
}

/// The settings of one step of a stance's combo, or of its heavy attack.
internal sealed class StanceStepSettings
{
    public const string None = "None";
    private const string WeaponStep = "WeaponStep";

    private readonly ConfigEntry<string> _animation;
    private readonly ConfigEntry<StanceHands> _hands;
    private readonly ConfigEntry<float> _damage;
    private readonly ConfigEntry<float> _stamina;

    public StanceStepSettings(ConfigFile config, string section, string attack, string animation,
        StanceHands hands, float damage, float stamina)
    {
        // Counts down per entry, so the Orders are 100, 99, 98, 97 in Animation, Hands, Damage,
        // Stamina order.
        var order = 100;

        _animation = config.Bind(section, "Animation", animation,
            Synced($"The animation of the {attack}; activecombat_anim lists them. None ends the combo " +
                   "here (for a heavy, the weapon's own secondary attack plays). WeaponStep1 to 3 play " +
                   "the main-hand weapon's own combo steps.", order: order--));
        _hands = config.Bind(section, "Hands", hands,
            Synced("Which weapon each hit uses: Right (main hand), Left (off-hand), Both (each weapon " +
                   "deals half the damage), or RightThenLeft and LeftThenRight for animations that hit " +
                   "twice.", order: order--));
        _damage = config.Bind(section, "Damage", damage,
            Synced("Damage, times the hitting weapon's own primary attack.", new AcceptableValueRange<float>(0f, 5f),
                order: order--));
        _stamina = config.Bind(section, "Stamina", stamina,
            Synced("Stamina cost, times the main-hand weapon's own primary attack.",
                new AcceptableValueRange<float>(0f, 5f), order: order--));
    }

    /// The step as played by the given main-hand weapon, or null when it ends the combo.
    public StanceStep Step(ItemDrop.ItemData mainHand)
    {
        // Trimmed first, so " None " also ends the combo.
        var animation = Resolve(_animation.Value?.Trim(), mainHand);
        return string.IsNullOrEmpty(animation)
            ? null
            : new StanceStep(new MovesetEntry(animation) { Damage = _damage.Value, Stamina = _stamina.Value },
                _hands.Value);
    }

    /// The animation to play: for WeaponStepN, the main-hand weapon's own attack animation, followed
    /// by the step's number clamped to its chain when the weapon has one. Null for none.
    private static string Resolve(string animation, ItemDrop.ItemData mainHand)
    {
        // A null, empty or exact "None" ends the combo.
        if (string.IsNullOrEmpty(animation) || animation == None)
        {
            return null;
        }

        // Without a main-hand weapon, or without a step number, the text is used as it stands as the
        // animation name.
        if (!animation.StartsWith(WeaponStep, StringComparison.Ordinal) || mainHand == null ||
            !int.TryParse(animation.Substring(WeaponStep.Length), NumberStyles.Integer, CultureInfo.InvariantCulture, out var step))
        {
            return animation;
        }

        var attack = mainHand.m_shared.m_attack;
        // WeaponStep3 gives 2. With chain levels 2 it clamps to 1, giving the weapon's animation
        // name plus "1". A chain of one or less uses the name alone.
        return attack.m_attackChainLevels <= 1
            ? attack.m_attackAnimation
            : attack.m_attackAnimation + Math.Min(step - 1, attack.m_attackChainLevels - 1);
    }

    /// <summary>
    /// Every entry is marked admin-only, and its text says it is synced with the server.
    /// </summary>
    private static ConfigDescription Synced(string text, AcceptableValueBase range = null, int order = 100)
    {
        return new ConfigDescription(
            $"{text} (Synced with server)",
            range,
            new ConfigurationManagerAttributes { IsAdminOnly = true, Order = order });
    }
}
