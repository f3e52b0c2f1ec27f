namespace ActiveCombat.DualWield;

/// Which weapon each hit of a stance attack uses.
internal enum StanceHands
{
    /// The main hand.
    Right,
    /// The off hand.
    Left,
    /// Both, each for half the damage.
    Both,
    /// For animations that hit twice: the first hit with this hand, later ones with the other.
    RightThenLeft,
    LeftThenRight
}
