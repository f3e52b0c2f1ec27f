using UnityEngine;

namespace ActiveCombat.Movesets
{
  /// <summary>
  /// Gives a moveset its own pace. <c>Windup</c> scales the animation until the swing starts;
  /// <c>Speed</c> scales the swing itself. A quick attack's windup instead comes from the clip's time
  /// up to its first <c>TrailOn</c> event, taking any <c>Speed</c> events before it into account.
  /// <para>
  /// A plunge attack is held in the air: its swing and its hit are frozen until the wearer lands
  /// (or <see cref="MaxHold"/> passes), and the held hit is released then. A stagger cancels it.
  /// </para>
  /// </summary>
  internal static class MovesetMotion
  {
    /// <summary>
    /// A renewal every FreezeRenew (0.25 s) comes before each 0.5 s freeze runs out, so a held
    /// plunge stays frozen without a gap.
    /// </summary>
    private const float FreezeLength = 0.5f;
    private const float FreezeRenew = 0.25f;
    /// <summary>
    /// In seconds. A plunge that never lands is released after this long anyway, still in the air.
    /// </summary>
    private const float MaxHold = 6f;

    /// <summary>The draw speed of a quick attack, whatever the clip would give.</summary>
    private const float QuickWindup = 0.4f;

    /// <summary>
    /// Example: a TrailOn at 0.8 s gives 0.8 / 0.4 = 2; one at 1.6 s would give 4 and is held to 3.
    /// </summary>
    private const float MaxQuickWindupFactor = 3f;

    private static Attack _attack;
    private static MovesetEntry _entry;
    private static bool _hold;
    private static bool _quick;
    private static float _quickWindup;
    private static bool _started;
    private static bool _swinging;
    private static bool _frozen;
    private static bool _hitHeld;
    private static bool _holdUsed;
    private static float _holdTime;
    private static float _renewTime;
    private static bool _releasing;
    private static float _clipSpeed = 1f;

    /// <summary>
    /// Resets every per-attack flag, so nothing from the previous moveset attack carries into this
    /// clone. Unfreeze first lets go of any freeze still left from the previous attack.
    /// </summary>
    public static void Started(Attack attack, MovesetEntry entry, bool plunge = false, bool quick = false)
    {
      _hold = plunge;
      _quick = quick;
      // Zero marks the quick windup as not yet worked out for this attack.
      _quickWindup = 0f;
      Unfreeze();
      _attack = attack;
      _entry = entry;
      _clipSpeed = 1f;
      _started = false;
      _swinging = false;
      _hitHeld = false;
      _holdUsed = false;
    }

    private static bool IsActive(Character character, out Player player)
    {
      player = character as Player;
      // Only the local player, and only while this exact clone is its current, unfinished attack;
      // any other attack is left alone.
      return _attack != null && player != null && player == Player.m_localPlayer &&
        player.m_currentAttack == _attack && !_attack.IsDone();
    }

    /// <summary>If this moveset is running on <see cref="Player.m_localPlayer"/>.</summary>
    public static bool IsRunning(Character character) => IsActive(character, out _);

    /// <summary>
    /// Before the swing starts the windup factor applies, from the swing on the entry's Speed.
    /// </summary>
    private static float Factor => _swinging ? _entry.Speed : WindupFactor;

    private static float WindupFactor => _quick
      ? QuickWindupFactor()
      : _entry.Windup;

    /// <summary>
    /// How much a quick attack's windup is sped: the clip's seconds up to its <c>TrailOn</c> event
    /// over <see cref="QuickWindup"/>, kept between 1 and <see cref="MaxQuickWindupFactor"/>; the
    /// entry's own windup when the clip gives none. Worked out once per attack.
    /// </summary>
    private static float QuickWindupFactor()
    {
      // The cached value holds for the rest of the attack, since the clip it came from is read
      // only on the first call.
      if (_quickWindup > 0f) return _quickWindup;
      float seconds = WindupSeconds(Player.m_localPlayer?.m_animator);
      _quickWindup = seconds > 0f ? Mathf.Clamp(seconds / QuickWindup, 1f, MaxQuickWindupFactor) : _entry.Windup;
      return _quickWindup;
    }

    /// <summary>How long the clip takes to reach its <c>TrailOn</c> event, in animator seconds.</summary>
    private static float WindupSeconds(Animator animator)
    {
      if (animator == null) return 0f;
      // While a transition is running, the next state and clip are the ones heading to the frames.
      bool toward = animator.IsInTransition(0);
      var state = toward ? animator.GetNextAnimatorStateInfo(0) : animator.GetCurrentAnimatorStateInfo(0);
      var infos = toward ? animator.GetNextAnimatorClipInfo(0) : animator.GetCurrentAnimatorClipInfo(0);
      AnimationClip clip = null;
      float weight = 0f;
      foreach (var info in infos)
        if (info.clip != null && info.weight > weight) { clip = info.clip; weight = info.weight; }
      if (clip == null) return 0f;
      var events = clip.events;
      float trail = -1f;
      foreach (var clipEvent in events)
        if (clipEvent.functionName == "TrailOn") { trail = clipEvent.time; break; }
      if (trail < 0f) return 0f;
      // Each clip-time span divides by the rate it plays at; a 'Speed' event sets the rate
      // until the next one.
      float seconds = 0f, start = 0f, speed = 1f;
      foreach (var clipEvent in events)
      {
        if (clipEvent.functionName != "Speed" || clipEvent.time >= trail) continue;
        // Example: a Speed event at 0.2 with rate 2 and TrailOn at 0.6 give 0.2 / 1 + 0.4 / 2 =
        // 0.4 s.
        seconds += (clipEvent.time - start) / speed;
        start = clipEvent.time;
        // The 0.05 floor keeps a zero or negative rate from dividing by zero or running time
        // backwards.
        speed = Mathf.Max(clipEvent.floatParameter, 0.05f);
      }
      seconds += (trail - start) / speed;
      // The state's own speed divides it as well.
      return state.speed > 0f ? seconds / state.speed : seconds;
    }

    /// <summary>Scales the speed the weapon's animation is about to play at.</summary>
    public static float ScaleSpeed(Character character, float speed)
    {
      if (!IsActive(character, out _)) return speed;
      // The unscaled speed is kept so later calls multiply it by the current factor instead of
      // scaling an already scaled speed.
      _clipSpeed = speed;
      _started = true;
      return speed * Factor;
    }

    /// <summary>Reapplies the speed once the swing starts, and holds a plunge in the air.</summary>
    public static void SwingStarts(Character character, Animator animator)
    {
      // Runs once per attack; later swing events change nothing.
      if (!IsActive(character, out var player) || _swinging) return;
      _swinging = true;
      animator.speed = _clipSpeed * Factor;
      // A plunge is held at most once per attack, and only when the wearer is airborne as the
      // swing starts.
      if (_hold && !_holdUsed && !player.IsOnGround())
      {
        _holdUsed = true;
        Freeze(player);
      }
    }

    public static bool AllowHit(Character character)
    {
      // Hits pass when not a plunge, when one was already held, when the hold is over, or on the
      // ground; _releasing lets the hit fired from FixedUpdate through.
      if (_releasing || !IsActive(character, out var player) || !_hold || _hitHeld || (_holdUsed && !_frozen) ||
          player.IsOnGround())
        return true;
      // The first airborne hit of a plunge is skipped now and kept for landing.
      _hitHeld = true;
      _holdUsed = true;
      Freeze(player);
      return false;
    }

    public static void FixedUpdate(Character character, Animator animator, float dt)
    {
      // Nothing to do when no moveset attack is running, or for anyone but the local player.
      if (_attack == null || character != Player.m_localPlayer) return;
      // The attack ended or was replaced: its state is dropped so later calls see no moveset.
      if (!IsActive(character, out var player))
      {
        Unfreeze();
        _attack = null;
        _entry = null;
        return;
      }
      // Applies the factor once, for an attack whose speed was never passed through ScaleSpeed;
      // _clipSpeed is then still 1.
      if (!_started && !_frozen && player.InAttack())
      {
        _started = true;
        animator.speed = _clipSpeed * Factor;
      }
      if (!_frozen) return;

      _holdTime += dt;
      // A stagger drops the held hit instead of releasing it.
      if (player.IsStaggering())
      {
        Unfreeze();
        _hitHeld = false;
        return;
      }
      if (player.IsOnGround() || _holdTime > MaxHold)
      {
        Unfreeze();
        if (_hitHeld)
        {
          _releasing = true;
          // The finally keeps _releasing from staying set if the trigger throws, which would let
          // every later hit through unheld.
          try { player.OnAttackTrigger(); }
          finally { _releasing = false; }
        }
        return;
      }
      _renewTime += dt;
      if (_renewTime >= FreezeRenew)
      {
        _renewTime = 0f;
        player.FreezeFrame(FreezeLength);
      }
    }

    private static void Freeze(Player player)
    {
      _frozen = true;
      _holdTime = 0f;
      _renewTime = 0f;
      player.FreezeFrame(FreezeLength);
    }

    private static void Unfreeze()
    {
      // Touches the game only when a freeze is on.
      if (!_frozen) return;
      _frozen = false;
      Player.m_localPlayer?.FreezeFrame(0.001f);
    }
  }
}
