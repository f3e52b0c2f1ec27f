// Stand-in for the game's Hud: the local player's health bar (at once) and its fast bar (after a delay).
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Hud : MonoBehaviour
{
    public static Hud instance;
    public GuiBar m_healthBarSlow;
    public GuiBar m_healthBarFast;

    private void Awake()
    {
        instance = this;
        m_healthBarSlow = new GameObject("HealthBarSlow").AddComponent<GuiBar>();
        m_healthBarFast = new GameObject("HealthBarFast").AddComponent<GuiBar>();
        m_healthBarFast.m_delay = 0.5f;
    }

    private void Update()
    {
        if (Player.m_localPlayer != null) UpdateHealth(Player.m_localPlayer);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateHealth(Player player)
    {
        float share = player.GetHealth() / player.GetMaxHealth();
        m_healthBarSlow.SetValue(share);
        m_healthBarFast.SetValue(share);
    }
}
