// Stand-in for the game's Console: the in-game terminal the host types into.
using UnityEngine;

public partial class Console : Terminal
{
    public static Console instance;

    private void Awake() => instance = this;
}
