// Stand-in for the game's Game: the world's settings, the regen rates and the death penalty.
using UnityEngine;

public partial class Game : MonoBehaviour
{
    public static Game instance;
    public static float m_staminaRegenRate = 1f;
    public static float m_eitrRate = 1f;
    /// <summary>The death penalty: how much of the skills a death takes, and whether it clears them all.</summary>
    public static float m_skillReductionRate = 1f;
    public static bool m_hardcore;

    private void Awake() => instance = this;
}
