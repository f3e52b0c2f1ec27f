namespace ActiveCombat.DualWield;

/// The way of fighting with a weapon in each hand, picked by <see cref="DualStances.Of"/>.
internal enum DualStance
{
    /// Not dual wielding.
    None,
    /// A knife in the main hand (and the off hand).
    TwinBlades,
    /// Axes or maces in both hands.
    TwinChops,
    /// Any other pair, such as swords.
    SwordPair,
    /// A knife only in the off hand.
    MainGauche
}
