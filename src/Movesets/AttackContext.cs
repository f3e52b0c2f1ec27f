namespace ActiveCombat.Movesets
{
  /// <summary>What the player was doing as an attack started, which picks its moveset entry.</summary>
  internal enum AttackContext
  {
    None,
    Sprint,
    Roll,
    Jump,
    /// <summary>An attack in the air high enough above the ground; it uses the Jump settings.</summary>
    Plunge,
    Counter
  }
}
