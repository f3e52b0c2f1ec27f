namespace ActiveCombat.Movesets
{
  /// <summary>How a moveset attack hits.</summary>
  public enum MovesetAttackType
  {
    /// <summary>As the weapon's own attack.</summary>
    Weapon,
    /// <summary>A vertical swing, reaching what is above or below.</summary>
    Vertical,
    /// <summary>Everything around, within <c>Movesets.AreaRadius</c>.</summary>
    Area
  }
}
