using ActiveCombat.Core;
using UnityEngine;

namespace ActiveCombat.Movesets
{
  /// <summary>
  /// Tells the <see cref="AttackContext"/> of the local player's attack as it starts. Rolls and
  /// perfect blocks are over by then, so the game reports them as they happen
  /// (<see cref="UpdateRoll"/>, <see cref="PerfectBlock"/>).
  /// </summary>
  internal static class AttackContexts
  {
    /// <summary>
    /// Negative infinity puts the first attack outside both windows.
    /// </summary>
    private static float _lastRoll = float.NegativeInfinity;
    private static float _lastPerfectBlock = float.NegativeInfinity;

    /// <summary>
    /// The context, and in the air the height above the ground or water below (0 otherwise). The
    /// air comes first, since nothing else can be done there; then a roll, a counter, a sprint.
    /// </summary>
    public static AttackContext Detect(Player player, out float height)
    {
      height = 0f;
      if (!player.IsOnGround() && !player.IsSwimming())
      {
        height = HeightAboveGround(player.transform.position);
        return height >= CombatConfig.PlungeMinHeight.Value ? AttackContext.Plunge : AttackContext.Jump;
      }
      float now = Time.time;
      if (player.InDodge() || now - _lastRoll <= CombatConfig.RollWindow.Value)
        return AttackContext.Roll;
      if (now - _lastPerfectBlock <= CombatConfig.CounterWindow.Value)
        return AttackContext.Counter;
      return player.IsRunning() ? AttackContext.Sprint : AttackContext.None;
    }

    /// <summary>The context whose settings apply: a plunge is a stronger jump attack.</summary>
    public static AttackContext Setting(AttackContext context) =>
      context == AttackContext.Plunge ? AttackContext.Jump : context;

    /// <summary>
    /// For the game to call every frame after it updates the player's dodge: notes the last moment
    /// the local player was rolling, which <see cref="CombatConfig.RollWindow"/> counts from.
    /// </summary>
    public static void UpdateRoll(Player player)
    {
      if (player == Player.m_localPlayer && player.InDodge())
        _lastRoll = Time.time;
    }

    /// <summary>
    /// For the game to call when a block is perfect: <see cref="CombatConfig.CounterWindow"/> counts
    /// from here.
    /// </summary>
    public static void PerfectBlock(Player player)
    {
      if (player == Player.m_localPlayer)
        _lastPerfectBlock = Time.time;
    }

    /// <summary>Water counts as ground, so a plunge into the sea is measured from its surface.</summary>
    private static float HeightAboveGround(Vector3 position)
    {
      ZoneSystem zones = ZoneSystem.instance;
      return position.y - Mathf.Max(zones.GetGroundHeight(position), zones.m_waterLevel);
    }
  }
}
