/*
 * Declares the mod's settings as public static BepInEx config entries and creates them all in
 * Bind. Bind takes the plugin's ConfigFile and binds each entry under a section and key, with a
 * default value and a description. Most numeric entries also get an AcceptableValueRange, and most
 * entries get an attributes object from Synced with IsAdminOnly set. The fields hold nothing until
 * Bind has run, so Bind has to come before any code reads a Value. The only change handler wired
 * here is the one on WeightClasses, which re-runs an apply step against the game's ObjectDB.
 */
using BepInEx.Configuration;

namespace ActiveCombat.Core
{
    /// <summary>
    /// Because the class is static, the process has one set of entries. Each field is a reference
    /// that stays null until Bind assigns it, so reading .Value on one before then throws a
    /// NullReferenceException.
    /// </summary>
    internal static class CombatConfig
    {
        // Actions.
        public static ConfigEntry<bool> MovementKeepsActions;
        /// <summary>
        /// Bound under section Actions with a range of 0 to 2. A saved 0 reaches readers as exactly
        /// zero, and a 3 written in the file is clamped down to 2 when BepInEx loads it.
        /// </summary>
        public static ConfigEntry<float> EquipTimeMultiplier;
        /// <summary>
        /// Its range is 0 to 1, so unlike EquipTimeMultiplier it can shorten the time but never
        /// lengthen it; a saved 1.5 is read back as 1.
        /// </summary>
        public static ConfigEntry<float> SheatheTimeMultiplier;
        /// <summary>
        /// Its range starts at 0.1 rather than 0, so readers never get zero from it; a 0 typed into
        /// the file is clamped up to 0.1 on load.
        /// </summary>
        public static ConfigEntry<float> ReloadTimeMultiplier;
        /// <summary>
        /// Range 0 to 2 with a default of 0, so the value read from a fresh config is zero.
        /// </summary>
        public static ConfigEntry<float> ReloadStaminaMultiplier;

        // Movement.
        public static ConfigEntry<bool> SlidePastCharacters;
        /// <summary>
        /// Inside this class the bare name WeightClasses means this field. The change handler in
        /// Bind reaches the other member of that name through the Movement qualifier.
        /// </summary>
        public static ConfigEntry<bool> WeightClasses;

        // Dodge.
        public static ConfigEntry<bool> AttackOutOfRoll;
        /// <summary>
        /// Saved under key AttackDelay in section Dodge, not under the field's name. BepInEx
        /// matches file values by section and key, so renaming the key would make an existing
        /// file's value be ignored and the 0.2 default apply.
        /// </summary>
        public static ConfigEntry<float> RollAttackDelay;

        // Movesets.
        public static ConfigEntry<bool> MovesetsEnabled;
        /// <summary>
        /// This toggle and the three after it are plain bool entries with no acceptable-value list.
        /// Nothing in this class ties them to MovesetsEnabled, so each one is read on its own.
        /// </summary>
        public static ConfigEntry<bool> MovesetAnimations;
        public static ConfigEntry<bool> MovesetDamageAndStamina;
        public static ConfigEntry<bool> MovesetWeaponModifiers;
        public static ConfigEntry<bool> MovesetAnimationModifiers;
        /// <summary>
        /// RollWindow and CounterWindow are in seconds, with ranges of 0 to 1.5 and 0 to 3. Zero is
        /// allowed for both, so a reader can receive an empty window.
        /// </summary>
        public static ConfigEntry<float> RollWindow;
        public static ConfigEntry<float> CounterWindow;
        /// <summary>
        /// Range 1 to 10, default 3.5. Bind assigns PlungeHeightBonus after AreaRadius, which
        /// differs from the declaration order here. That has no effect, because each field is
        /// assigned independently of the others.
        /// </summary>
        public static ConfigEntry<float> PlungeMinHeight;
        public static ConfigEntry<float> PlungeHeightBonus;
        /// <summary>
        /// Its range of 1 to 5 keeps the multiplier at or above 1; a saved 0.8 is read as 1.
        /// </summary>
        public static ConfigEntry<float> PlungeDamage;
        public static ConfigEntry<bool> PlungeHitsArea;
        /// <summary>
        /// Range 1 to 5, default 2.5.
        /// </summary>
        public static ConfigEntry<float> AreaRadius;
        /// <summary>
        /// Range 0 to 6, default 3; zero is inside the range.
        /// </summary>
        public static ConfigEntry<float> ArmourStaminaScale;
        /// <summary>
        /// Bound with null for both the acceptable values and the tags, so it is the one moveset
        /// entry without the IsAdminOnly attributes object.
        /// </summary>
        public static ConfigEntry<bool> ShowMovesetMessages;

        // Dual wield.
        public static ConfigEntry<bool> DualWield;
        /// <summary>
        /// In this type-argument position DualWield is looked up only among types and namespaces,
        /// so it resolves to ActiveCombat.DualWield rather than to the bool field declared just
        /// above. The Bind call is an expression, so there it has to spell out
        /// ActiveCombat.DualWield instead.
        /// </summary>
        public static ConfigEntry<DualWield.OffHandModifier> OffHandModifier;

        // Stamina.
        public static ConfigEntry<float> StaminaRegenDelayMultiplier;
        /// <summary>
        /// Saved under key AgilitySkillRegenBonus in section Stamina, with a range of 0 to 3.
        /// </summary>
        public static ConfigEntry<float> AgilityRegenBonus;
        /// <summary>
        /// Range 0 to 1, default 0.5.
        /// </summary>
        public static ConfigEntry<float> StaminaRegenWhileActing;

        // Eitr.
        public static ConfigEntry<float> MagicRegenBonus;

        // Regen.
        public static ConfigEntry<float> SkillStackShare;

        // Food.
        public static ConfigEntry<bool> FoodFillsBars;
        /// <summary>
        /// Stored under key ContinuousRegen in section Food, not under the field's name.
        /// </summary>
        public static ConfigEntry<bool> FoodContinuousRegen;
        /// <summary>
        /// StaminaRegen and EitrRegen both range from 0 to 5 with a default of 1, so zero is a
        /// value readers can receive.
        /// </summary>
        public static ConfigEntry<float> FoodStaminaRegen;
        public static ConfigEntry<float> FoodEitrRegen;

        // Falling.
        public static ConfigEntry<bool> FairFallDamage;
        /// <summary>
        /// Its range is 1 to 2, so a reader never gets a value below 1; a saved 0.5 is clamped up
        /// to 1.
        /// </summary>
        public static ConfigEntry<float> FallDamageCurve;

        // Adrenaline.
        public static ConfigEntry<float> AdrenalineHitGain;
        /// <summary>
        /// The adrenaline entries are stored under keys without the Adrenaline prefix, such as
        /// ComboWindow, HitGainMultiplier and ProcResetShare, all in section Adrenaline.
        /// </summary>
        public static ConfigEntry<float> AdrenalineComboWindow;
        public static ConfigEntry<float> AdrenalineComboBonus;
        /// <summary>
        /// Range 1 to 5, default 3.
        /// </summary>
        public static ConfigEntry<float> AdrenalineComboMax;
        public static ConfigEntry<float> AdrenalineDamageScaling;
        /// <summary>
        /// Range 1 to 4, so the value read is at least 1.
        /// </summary>
        public static ConfigEntry<float> AdrenalineDamageGainCap;
        /// <summary>
        /// Range 0.5 to 5, so this multiplier cannot reach zero.
        /// </summary>
        public static ConfigEntry<float> AdrenalineDecayDelayMultiplier;
        public static ConfigEntry<float> AdrenalineSkillDecayReduction;
        /// <summary>
        /// Range 0 to 0.9, so the value read never reaches 1.
        /// </summary>
        public static ConfigEntry<float> AdrenalineProcReset;

        // Skills.
        public static ConfigEntry<float> LevelCurveExponent;
        /// <summary>
        /// Range 1 to 1.5, default 1.4.
        /// </summary>
        public static ConfigEntry<float> LevelCurveScale;
        /// <summary>
        /// Range 0 to 1, default 0.8.
        /// </summary>
        public static ConfigEntry<float> DeathProgressLoss;
        /// <summary>
        /// Range 5 to 200 keeps this reference strictly positive; the default is 30.
        /// </summary>
        public static ConfigEntry<float> XpDamageReference;
        public static ConfigEntry<float> XpDamageScaling;
        public static ConfigEntry<float> XpStarBonus;
        public static ConfigEntry<float> XpBossMultiplier;
        /// <summary>
        /// Range 0 to 1, default 0.5.
        /// </summary>
        public static ConfigEntry<float> XpExtraTargetShare;
        /// <summary>
        /// DodgeCombatXp ranges from 1 to 50 and PerfectDodgeXp from 1 to 10, so neither multiplier
        /// can drop below 1.
        /// </summary>
        public static ConfigEntry<float> DodgeCombatXp;
        public static ConfigEntry<float> PerfectDodgeXp;

        // Magic.
        public static ConfigEntry<float> BloodMagicHealthMultiplier;
        /// <summary>
        /// Range 0 to 1, default 0.25.
        /// </summary>
        public static ConfigEntry<float> ManaShieldShare;
        /// <summary>
        /// Range 0.1 to 5, so a reader never gets zero here.
        /// </summary>
        public static ConfigEntry<float> ManaShieldEitrPerDamage;
        /// <summary>
        /// Bound through the overload that takes a plain string description, so it has no range and
        /// no attributes object.
        /// </summary>
        public static ConfigEntry<bool> ManaShieldEffects;

        /// <summary>
        /// Creates every entry from the given ConfigFile in the order written and assigns each
        /// static field from the returned ConfigEntry. Readers of these fields must not run before
        /// it. Calling it again would bind again and subscribe a further handler to the
        /// WeightClasses entry it gets back.
        /// </summary>
        public static void Bind(ConfigFile config)
        {
            // Each Bind call passes section, key, default and a ConfigDescription. BepInEx returns
            // an entry whose Value comes from the file when that section and key exist there, and
            // from the default otherwise. Bool entries pass null as the acceptable-value list.
            MovementKeepsActions = config.Bind("Actions", "MovementKeepsActions", true,
                new ConfigDescription(
                    "Running, jumping and dodging no longer cancel equipping or reloading. (Synced with server)",
                    null, Synced()));
            // Ranged entries like this one have their value clamped by BepInEx to the
            // AcceptableValueRange, both when loaded and when set. Here that range is 0 to 2,
            // default 0.
            EquipTimeMultiplier = config.Bind("Actions", "EquipTimeMultiplier", 0f,
                new ConfigDescription(
                    "Multiplies how long gear takes to put on or take off. 0 makes it instant, 1 is vanilla. (Synced with server)",
                    new AcceptableValueRange<float>(0f, 2f), Synced()));
            // Range 0 to 1, default 0.
            SheatheTimeMultiplier = config.Bind("Actions", "SheatheTimeMultiplier", 0f,
                new ConfigDescription(
                    "Multiplies how long sheathing or drawing your weapons keeps you walking and unable to attack. 0 lets you run and attack straight away while the animation plays, 1 is vanilla. (Synced with server)",
                    new AcceptableValueRange<float>(0f, 1f), Synced()));
            // Range 0.1 to 2, default 0.5.
            ReloadTimeMultiplier = config.Bind("Actions", "ReloadTimeMultiplier", 0.5f,
                new ConfigDescription(
                    "Multiplies how long crossbows, the grappling hook and Dundr take to load, after the vanilla skill bonus. 1 is vanilla. (Synced with server)",
                    new AcceptableValueRange<float>(0.1f, 2f), Synced()));
            // Range 0 to 2, default 0.
            ReloadStaminaMultiplier = config.Bind("Actions", "ReloadStaminaMultiplier", 0f,
                new ConfigDescription(
                    "Multiplies the stamina used while loading a crossbow. At 0 loading uses none, so stamina keeps regenerating while you load. 1 is vanilla. (Synced with server)",
                    new AcceptableValueRange<float>(0f, 2f), Synced()));

            // Section Movement, key SlidePastCharacters, with no range and the admin-only
            // attributes.
            SlidePastCharacters = config.Bind("Movement", "SlidePastCharacters", true,
                new ConfigDescription(
                    "You slide along creatures and other players you run into instead of sticking to them, so one slightly in your way can no longer hold you in place, even on a slope. They still block you head-on. (Synced with server)",
                    null, Synced()));
            // The entry is created first, so the handler below can be attached to it.
            WeightClasses = config.Bind("Movement", "WeightClasses", true,
                new ConfigDescription(
                    "Weapons and shields slow you by their weight class: knives and fists not at all, other one-handed weapons, bows, staffs, atgeirs and dual axes 5%, greatswords 10%, battleaxes and sledges 15%, bucklers 2%. In vanilla greatswords are only 5% though they weigh as much as sledges, Deep North battleaxes and sledges are 20%, and bucklers 5%. Armour is unchanged. (Synced with server)",
                    null, Synced()));
            // Attached only after the entry exists, so it runs on later changes to Value and not
            // for the initial value. It passes whatever ObjectDB.instance holds at the moment of
            // the change. The discards ignore the sender and event arguments.
            WeightClasses.SettingChanged += (_, _) =>
                Movement.WeightClasses.Apply(ObjectDB.instance);

            // Dodge.
            AttackOutOfRoll = config.Bind("Dodge", "AttackOutOfRoll", true,
                new ConfigDescription(
                    "You can attack shortly after a roll's tumble ends (about 0.5 seconds in), cutting its recovery short; see Dodge.AttackDelay. Vanilla makes you wait for the whole roll to finish, about 0.9 seconds. (Synced with server)",
                    null, Synced()));
            // The field RollAttackDelay is stored under key AttackDelay here. Range 0 to 0.5,
            // default 0.2.
            RollAttackDelay = config.Bind("Dodge", "AttackDelay", 0.2f,
                new ConfigDescription(
                    "How long after a roll's tumble ends you must wait to attack, in seconds, at Dodge skill 0. It shrinks with your skill and is gone at 100, so you can attack as soon as you're back on your feet. (Synced with server)",
                    new AcceptableValueRange<float>(0f, 0.5f), Synced()));

            // Movesets.
            MovesetsEnabled = config.Bind("Movesets", "Enabled", true,
                new ConfigDescription(
                    "Movesets: what you were doing when you attack picks a different attack from your weapon class's moveset: sprinting, rolling, jumping, plunging from a height, or countering just after a perfect block. Each attack has its own section, such as [Moveset.Swords.Sprint]. Off, every attack is the weapon's own. The four settings below choose which parts of a moveset attack apply. (Synced with server)",
                    null, Synced()));
            // The master switch above uses key Enabled, which is also the key of the master switch
            // in section Dual Wield. The two do not collide, because BepInEx tells entries apart
            // by section and key together.
            MovesetAnimations = config.Bind("Movesets", "Animations", true,
                new ConfigDescription(
                    "Moveset attacks play their own animation. Off, they play the weapon's own attack. (Synced with server)",
                    null, Synced()));
            // Plain toggle in section Movesets, default true.
            MovesetDamageAndStamina = config.Bind("Movesets", "DamageAndStamina", true,
                new ConfigDescription(
                    "Moveset attacks use their own damage and stamina cost, the plunge damage bonus and the armour stamina factor. Off, they deal damage and cost stamina as the weapon's own attack. (Synced with server)",
                    null, Synced()));
            // Plain toggle in section Movesets, default true.
            MovesetWeaponModifiers = config.Bind("Movesets", "WeaponModifiers", true,
                new ConfigDescription(
                    "Moveset attacks use their own stagger, knockback, reach, arc and hit type, and plunges hit an area. Off, these are the weapon's own. (Synced with server)",
                    null, Synced()));
            // Plain toggle in section Movesets, default true.
            MovesetAnimationModifiers = config.Bind("Movesets", "AnimationModifiers", true,
                new ConfigDescription(
                    "Moveset attacks use their own wind-up and swing speeds, jump and roll attacks reach the top of their swing in about the same time whatever the animation, and plunges hold until you land. Off, the animation plays at its own speed and swings straight away. (Synced with server)",
                    null, Synced()));
            // Range 0 to 1.5 seconds; a saved 2 is read as 1.5.
            RollWindow = config.Bind("Movesets", "RollWindow", 0.4f,
                new ConfigDescription(
                    "Seconds after a roll that an attack still counts as a roll attack. (Synced with server)",
                    new AcceptableValueRange<float>(0f, 1.5f), Synced()));
            // Range 0 to 3 seconds, default 1.
            CounterWindow = config.Bind("Movesets", "CounterWindow", 1f,
                new ConfigDescription(
                    "Seconds after a perfect block that an attack is a counter. (Synced with server)",
                    new AcceptableValueRange<float>(0f, 3f), Synced()));
            // Range 1 to 10, so the value read is never below 1.
            PlungeMinHeight = config.Bind("Movesets", "PlungeMinHeight", 3.5f,
                new ConfigDescription(
                    "Metres above the ground (or water) you must be when you attack in the air for it to be a plunge: the jump attack made stronger and held until you land (see PlungeDamage). A plain jump on flat ground stays below it. (Synced with server)",
                    new AcceptableValueRange<float>(1f, 10f), Synced()));
            // Range 1 to 5, default 1.3.
            PlungeDamage = config.Bind("Movesets", "PlungeDamage", 1.3f,
                new ConfigDescription(
                    "A plunge's damage, times the jump attack's, before the height bonus. (Synced with server)",
                    new AcceptableValueRange<float>(1f, 5f), Synced()));
            // Plain toggle, default true.
            PlungeHitsArea = config.Bind("Movesets", "PlungeHitsArea", true,
                new ConfigDescription(
                    "A plunge hits everything around where you land (see AreaRadius). Off, it hits like the jump attack. (Synced with server)",
                    null, Synced()));
            // Range 1 to 5, default 2.5.
            AreaRadius = config.Bind("Movesets", "AreaRadius", 2.5f,
                new ConfigDescription(
                    "The radius in metres of an attack that hits an area (an area moveset attack, or a plunge), for weapons whose own attack isn't one. Sledges keep their own 4 metres. (Synced with server)",
                    new AcceptableValueRange<float>(1f, 5f), Synced()));
            // Bound here, after AreaRadius, although its field is declared next to
            // PlungeMinHeight. Range 0 to 2, default 0.5.
            PlungeHeightBonus = config.Bind("Movesets", "PlungeHeightBonus", 0.5f,
                new ConfigDescription(
                    "Extra plunge damage for attacking higher up, on top of PlungeDamage: none at PlungeMinHeight, this share more 10 metres above it, so 0.5 is +50%. (Synced with server)",
                    new AcceptableValueRange<float>(0f, 2f), Synced()));
            // Range 0 to 6, default 3.
            ArmourStaminaScale = config.Bind("Movesets", "ArmourStaminaScale", 3f,
                new ConfigDescription(
                    "How much your armour's movement penalty changes the stamina of sprint and roll attacks: the cost is multiplied by 1 minus this times the armour's total movement modifier (weapons and shields don't count). At 3, heavy chest and legs (-10%) cost 30% more and a full Fenris set (+9%) 27% less. 0 turns it off. (Synced with server)",
                    new AcceptableValueRange<float>(0f, 6f), Synced()));
            // Uses null tags, so this entry gets no attributes object from Synced, unlike the
            // moveset entries bound before it.
            ShowMovesetMessages = config.Bind("Movesets", "ShowMessages", false,
                new ConfigDescription(
                    "For trying movesets: shows a message naming the weapon class, context and animation of every context attack.",
                    null));

            // Dual wield.
            DualWield = config.Bind("Dual Wield", "Enabled", true,
                new ConfigDescription(
                    "A second one-handed sword, axe, mace or knife can go in the left hand: hold the off-hand key while equipping it. The off-hand weapon blocks and parries in place of a shield. Off, the left hand holds only shields and torches, as in vanilla. (Synced with server)",
                    null, Synced()));
            // Uses the Bind overload with a plain string description, so the entry has no
            // acceptable-value list and no attributes. BepInEx saves enum entries by member name,
            // and the default is Ctrl. The qualified ActiveCombat.DualWield is needed because, in
            // an expression, the bare DualWield binds to the field assigned just above.
            OffHandModifier = config.Bind("Dual Wield", "OffHandKey", ActiveCombat.DualWield.OffHandModifier.Ctrl,
                "Hold while equipping a one-handed weapon (from the inventory or hotbar) to put it in the left hand: Shift, Ctrl or Alt (either side). Alt + right-click is BetterChests' Keep Item.");

            // Stamina.
            StaminaRegenDelayMultiplier = config.Bind("Stamina", "RegenDelayMultiplier", 0.5f,
                new ConfigDescription(
                    "Multiplies how long stamina waits after you use it before it starts regenerating. Vanilla waits 1 second; 0 starts straight away. (Synced with server)",
                    new AcceptableValueRange<float>(0f, 2f), Synced()));
            // The delay entry above is saved under key RegenDelayMultiplier in section Stamina.
            // This one is saved under RegenWhileActing, with a range of 0 to 1.
            StaminaRegenWhileActing = config.Bind("Stamina", "RegenWhileActing", 0.5f,
                new ConfigDescription(
                    "Share of your normal stamina regen you keep while attacking or dodging, earned with skill: it grows with your skill in the weapon in hand (Unarmed when punching) or Dodge, and reaches this value at 100, so a beginner gets almost none. Vanilla stops regen until the attack or dodge animation ends, even after the regen delay is over; 0 is vanilla, 1 regenerates at the full rate at skill 100. Swimming and being over-encumbered still stop regen. (Synced with server)",
                    new AcceptableValueRange<float>(0f, 1f), Synced()));
            // Saved under key AgilitySkillRegenBonus, range 0 to 3, default 0.5.
            AgilityRegenBonus = config.Bind("Stamina", "AgilitySkillRegenBonus", 0.5f,
                new ConfigDescription(
                    "Extra stamina regen from the Run, Jump, Swim, Sneak and Dodge skills. It grows with their average level and reaches this value when all are 100, so 0.5 is +50%. Without Rested it is the least you get; with Rested see Regen.SkillStackShare. (Synced with server)",
                    new AcceptableValueRange<float>(0f, 3f), Synced()));

            // Eitr.
            MagicRegenBonus = config.Bind("Eitr", "MagicSkillRegenBonus", 0.5f,
                new ConfigDescription(
                    "Extra eitr regen from your best magic skill (Elemental or Blood Magic). It grows with that skill and reaches this value at 100, so 0.5 is +50%. Without Rested it is the least you get; with Rested see Regen.SkillStackShare. Gear regen still adds in full. (Synced with server)",
                    new AcceptableValueRange<float>(0f, 3f), Synced()));

            // Regen.
            SkillStackShare = config.Bind("Regen", "SkillStackShare", 0.25f,
                new ConfigDescription(
                    "How skill regen bonuses combine with Rested and other regen effects. The bigger bonus counts in full and the smaller at this share, so Rested (+100%) and a +50% skill bonus give +112.5% at 0.25. 0 uses only the bigger one, 1 adds both in full. (Synced with server)",
                    new AcceptableValueRange<float>(0f, 1f), Synced()));

            // Food.
            FoodFillsBars = config.Bind("Food", "FoodFillsBars", true,
                new ConfigDescription(
                    "Eating straight away heals you, and fills your stamina and eitr, by however much the food raised each maximum. In vanilla only the maximum goes up and you have to wait for regen to catch up. (Synced with server)",
                    null, Synced()));
            // Saved under key ContinuousRegen in section Food.
            FoodContinuousRegen = config.Bind("Food", "ContinuousRegen", true,
                new ConfigDescription(
                    "Food restores health, stamina and eitr smoothly over time, instead of in one jump every 10 seconds. The amount per 10 seconds is the same. (Synced with server)",
                    null, Synced()));
            // Saved under key StaminaRegen, range 0 to 5, default 1.
            FoodStaminaRegen = config.Bind("Food", "StaminaRegen", 1f,
                new ConfigDescription(
                    "Food also restores stamina and eitr every 10 seconds, alongside the health it restores in vanilla. A food restores stamina in the same proportion to its stamina as its health regen is to its health, times this value, so bread (23 health, 70 stamina, 2 hp per tick) restores about 6 stamina per tick at 1. 0 turns it off. (Synced with server)",
                    new AcceptableValueRange<float>(0f, 5f), Synced()));
            // Saved under key EitrRegen, range 0 to 5, default 1.
            FoodEitrRegen = config.Bind("Food", "EitrRegen", 1f,
                new ConfigDescription(
                    "The same for eitr, for foods that raise eitr. 0 turns it off. (Synced with server)",
                    new AcceptableValueRange<float>(0f, 5f), Synced()));

            // Falling.
            FairFallDamage = config.Bind("Falling", "FairFallDamage", true,
                new ConfigDescription(
                    "Fall damage counts how far below where you left the ground you land, and how fast you hit it, instead of the highest point you reached. Jumping off a ledge no longer adds your jump's height, and ending feather fall in mid-air only counts the fall after it ended. Falls under 4 metres still do no damage. (Synced with server)",
                    null, Synced()));
            // Range 1 to 2, default 1.25. A saved 3 is clamped to 2 and a saved 0.9 to 1.
            FallDamageCurve = config.Bind("Falling", "FallDamageCurve", 1.25f,
                new ConfigDescription(
                    "Shapes fall damage between 4 metres (none) and 20 metres (the full 100). 1 is vanilla's straight line. 1.25 makes short falls gentler while long falls stay deadly: 8 metres does 18 damage instead of 25, 12 metres 42 instead of 50, 16 metres 70 instead of 75. Up to 2 for gentler still. (Synced with server)",
                    new AcceptableValueRange<float>(1f, 2f), Synced()));

            // Adrenaline.
            AdrenalineHitGain = config.Bind("Adrenaline", "HitGainMultiplier", 3f,
                new ConfigDescription(
                    "Multiplies the adrenaline each weapon or projectile hit gives (1 for most melee hits and 2 for arrows in vanilla), before the combo and damage bonuses. 1 is vanilla. (Synced with server)",
                    new AcceptableValueRange<float>(0f, 10f), Synced()));
            // Key ComboWindow, range 0 to 10 seconds, default 3.
            AdrenalineComboWindow = config.Bind("Adrenaline", "ComboWindow", 3f,
                new ConfigDescription(
                    "Seconds you can wait between hits and keep your combo going. 0 turns the combo off. (Synced with server)",
                    new AcceptableValueRange<float>(0f, 10f), Synced()));
            // Key ComboBonusPerHit, range 0 to 1, default 0.25.
            AdrenalineComboBonus = config.Bind("Adrenaline", "ComboBonusPerHit", 0.25f,
                new ConfigDescription(
                    "Extra adrenaline from each hit in a combo after the first, so 0.25 makes the 2nd hit give 25% more, the 3rd 50% more and so on. Several targets hit by one swing count as one step. (Synced with server)",
                    new AcceptableValueRange<float>(0f, 1f), Synced()));
            // Key ComboMaxMultiplier, range 1 to 5, default 3.
            AdrenalineComboMax = config.Bind("Adrenaline", "ComboMaxMultiplier", 3f,
                new ConfigDescription(
                    "The most a combo can multiply a hit's adrenaline by. (Synced with server)",
                    new AcceptableValueRange<float>(1f, 5f), Synced()));
            // Key DamageScaling, range 0 to 1, default 0.5.
            AdrenalineDamageScaling = config.Bind("Adrenaline", "DamageScaling", 0.5f,
                new ConfigDescription(
                    "How much harder hits give more adrenaline, measured against a normal hit from your weapon after the target's resistances, weak spots, backstabs and staggers. The gain is multiplied by (damage / normal) to this power, so at 0.5 a hit doing 4 times normal gives twice the adrenaline and a quarter of normal gives half. 0 turns it off. (Synced with server)",
                    new AcceptableValueRange<float>(0f, 1f), Synced()));
            // Key DamageGainCap, range 1 to 4, default 2.
            AdrenalineDamageGainCap = config.Bind("Adrenaline", "DamageGainCap", 2f,
                new ConfigDescription(
                    "Limits the damage bonus: a hit gives at most this many times, and at least one over this many times, the adrenaline of a normal hit. (Synced with server)",
                    new AcceptableValueRange<float>(1f, 4f), Synced()));
            // Key DecayDelayMultiplier, range 0.5 to 5, default 2.
            AdrenalineDecayDelayMultiplier = config.Bind("Adrenaline", "DecayDelayMultiplier", 2f,
                new ConfigDescription(
                    "Multiplies how long adrenaline waits after you last gained some before it starts draining (6 to 10 seconds in vanilla, shorter when the bar is fuller). 1 is vanilla. (Synced with server)",
                    new AcceptableValueRange<float>(0.5f, 5f), Synced()));
            // Key SkillDecayReduction, range 0 to 1, default 0.75.
            AdrenalineSkillDecayReduction = config.Bind("Adrenaline", "SkillDecayReduction", 0.75f,
                new ConfigDescription(
                    "How much your skill with the weapon in hand slows adrenaline draining. It grows with the skill and reaches this share at 100, so 0.75 drains at a quarter of the speed at skill 100. 0 is vanilla. (Synced with server)",
                    new AcceptableValueRange<float>(0f, 1f), Synced()));
            // Key ProcResetShare. Its upper bound of 0.9 means a saved 1 is read as 0.9.
            AdrenalineProcReset = config.Bind("Adrenaline", "ProcResetShare", 0.3f,
                new ConfigDescription(
                    "Share of the bar adrenaline drops back to when it fills and triggers a trinket, so 0.3 leaves it 30% full. 0 empties it as in vanilla. (Synced with server)",
                    new AcceptableValueRange<float>(0f, 0.9f), Synced()));

            // Skills: progress rather than level loss on death; XP scaled by damage dealt.
            LevelCurveExponent = config.Bind("Skills", "LevelCurveExponent", 1.4f,
                new ConfigDescription(
                    "How steeply the experience needed per level climbs for the combat skills (weapons, Blocking, magic, Run, Jump, Swim, Sneak and Dodge). Each level needs LevelCurveScale × (level + 1) to this power, plus 0.5. Vanilla is 1.5, which makes late levels very slow; 1.4 with a scale of 0.55 keeps early levels close to vanilla while level 50 needs 78% of vanilla's total and level 100 72%. Other skills stay vanilla. (Synced with server)",
                    new AcceptableValueRange<float>(1f, 1.5f), Synced()));
            // Key LevelCurveScale, range 0.1 to 2, default 0.55.
            LevelCurveScale = config.Bind("Skills", "LevelCurveScale", 0.55f,
                new ConfigDescription(
                    "Multiplies the experience needed per level for the combat skills, see LevelCurveExponent. Vanilla is 0.5. (Synced with server)",
                    new AcceptableValueRange<float>(0.1f, 2f), Synced()));
            // Key DeathProgressLoss, range 0 to 1, default 0.8.
            DeathProgressLoss = config.Bind("Skills", "DeathProgressLoss", 0.8f,
                new ConfigDescription(
                    "Dying no longer costs combat skill levels. Instead each combat skill loses this share of a level's worth of progress towards its next level, never going below the start of its current level. This is the share on the Hard death penalty setting; the world setting scales it down: Normal two thirds of it (53% at 0.8), Easy a third (27%), Very Easy and Casual a tenth (8%). Hardcore still resets every skill. Other skills lose levels as in vanilla. (Synced with server)",
                    new AcceptableValueRange<float>(0f, 1f), Synced()));
            // Bound before XpDamageReference, although its field is declared after it; the order
            // does not matter, because each field is assigned independently.
            XpDamageScaling = config.Bind("Skills", "XpDamageScaling", 0.5f,
                new ConfigDescription(
                    "How much harder hits give more experience, for weapon, magic and summon hits on creatures and for blocks. A hit's experience is multiplied by (damage / XpDamageReference) to this power, between 0.5 and 3 times vanilla's. Damage counts after the target's resistances, and only up to the health it had left, so overkill on weak creatures earns nothing extra. At 0.5 a flint weapon earns about 0.7 times vanilla and late game weapons over twice. 0 is vanilla. (Synced with server)",
                    new AcceptableValueRange<float>(0f, 1f), Synced()));
            // Range 5 to 200 means a saved 0 is read as 5, so this value is never zero.
            XpDamageReference = config.Bind("Skills", "XpDamageReference", 30f,
                new ConfigDescription(
                    "The damage of a hit that earns exactly vanilla's experience, see XpDamageScaling. (Synced with server)",
                    new AcceptableValueRange<float>(5f, 200f), Synced()));
            // Range 0 to 2, default 0.5.
            XpStarBonus = config.Bind("Skills", "XpStarBonus", 0.5f,
                new ConfigDescription(
                    "Extra experience for hitting or blocking a starred creature, per star: 0.5 gives 1.5 times for one star and 2 times for two. (Synced with server)",
                    new AcceptableValueRange<float>(0f, 2f), Synced()));
            // Range 1 to 5, default 2.
            XpBossMultiplier = config.Bind("Skills", "XpBossMultiplier", 2f,
                new ConfigDescription(
                    "Multiplies the experience for hitting or blocking a boss. (Synced with server)",
                    new AcceptableValueRange<float>(1f, 5f), Synced()));
            // Range 0 to 1, default 0.5.
            XpExtraTargetShare = config.Bind("Skills", "XpExtraTargetShare", 0.5f,
                new ConfigDescription(
                    "Vanilla gives the same experience however many creatures one swing hits. Here the best hit counts in full and every other creature hit by the same swing adds this share of its own experience. 0 is vanilla. (Synced with server)",
                    new AcceptableValueRange<float>(0f, 1f), Synced()));
            // Range 1 to 50, default 20.
            DodgeCombatXp = config.Bind("Skills", "DodgeCombatXp", 20f,
                new ConfigDescription(
                    "Multiplies the Dodge experience of a dodge made with an enemy that has spotted you within 15 metres. Vanilla's 0.025 per dodge takes over 100,000 dodges to reach level 50; at 20 a dodge in a fight gives 0.5. Dodges away from fights give vanilla's amount, and a dodge you have no stamina for gives nothing. (Synced with server)",
                    new AcceptableValueRange<float>(1f, 50f), Synced()));
            // Range 1 to 10, default 4.
            PerfectDodgeXp = config.Bind("Skills", "PerfectDodgeXp", 4f,
                new ConfigDescription(
                    "Multiplies the Dodge experience of a perfect dodge, when a hit lands during your dodge (0.25 in vanilla, so 1 at 4). It adds to the dodge's own experience. (Synced with server)",
                    new AcceptableValueRange<float>(1f, 10f), Synced()));

            // Magic.
            BloodMagicHealthMultiplier = config.Bind("Magic", "BloodMagicHealthMultiplier", 0.5f,
                new ConfigDescription(
                    "Multiplies the health blood magic staffs cost per cast (40 to 60% of your health in vanilla). 0.5 halves it, 0 removes the cost, 1 is vanilla. (Synced with server)",
                    new AcceptableValueRange<float>(0f, 1f), Synced()));
            // Range 0 to 1, default 0.25.
            ManaShieldShare = config.Bind("Magic", "ManaShieldShare", 0.25f,
                new ConfigDescription(
                    "Share of the damage you take that is paid from eitr instead of health, while you have eitr. 0.25 is a quarter; 0 turns the shield off. (Synced with server)",
                    new AcceptableValueRange<float>(0f, 1f), Synced()));
            // Range 0.1 to 5, default 1.
            ManaShieldEitrPerDamage = config.Bind("Magic", "ManaShieldEitrPerDamage", 1f,
                new ConfigDescription(
                    "Eitr used for each point of damage the shield takes. (Synced with server)",
                    new AcceptableValueRange<float>(0.1f, 5f), Synced()));
            // Uses the Bind overload with a plain string description, so no attributes object is
            // attached.
            ManaShieldEffects = config.Bind("Magic", "ManaShieldEffects", true,
                "Shows a shimmer where the mana shield takes a hit, and a burst when a hit drains your eitr to nothing. Only affects your own character's effects.");
        }

        /// <summary>
        /// Builds a new ConfigurationManagerAttributes on every call, so no two entries share one
        /// object. Changing a property on one entry's attributes leaves the others unchanged.
        /// </summary>
        private static ConfigurationManagerAttributes Synced()
        {
            // IsAdminOnly is the only property set here; every other property keeps its default.
            return new ConfigurationManagerAttributes { IsAdminOnly = true };
        }
    }
}
