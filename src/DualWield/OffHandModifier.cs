namespace ActiveCombat.DualWield;

/// The key held while equipping to put a weapon in the off hand (either side's key counts).
internal enum OffHandModifier
{
    Shift,
    Ctrl,
    Alt
}
