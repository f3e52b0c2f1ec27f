// Stand-in for the game's FejdStartup: the main menu, which exists only while no world is loaded.
using UnityEngine;

public partial class FejdStartup : MonoBehaviour
{
    public static FejdStartup instance;
}
