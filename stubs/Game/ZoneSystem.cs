// Stand-in for the game's ZoneSystem: the world's terrain, flat ground at height 0 with one ledge
// that the host can raise under the player, and the water level (far below, so no water here).
using UnityEngine;

public partial class ZoneSystem
{
    public static ZoneSystem instance = new ZoneSystem();

    public float m_waterLevel = -1000f;
    /// <summary>The ledge's top and the square (centre, half width) it covers; none while m_ledgeHeight is 0.</summary>
    public float m_ledgeHeight;
    public Vector3 m_ledgeCentre;
    public float m_ledgeHalfWidth = 1f;

    public float GetGroundHeight(Vector3 position) =>
        m_ledgeHeight > 0f && Mathf.Abs(position.x - m_ledgeCentre.x) <= m_ledgeHalfWidth && Mathf.Abs(position.z - m_ledgeCentre.z) <= m_ledgeHalfWidth
            ? m_ledgeHeight : 0f;
}
