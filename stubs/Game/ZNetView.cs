// Stand-in for the game's ZNetView: a networked object's view onto its ZDO (here always the owner).
using UnityEngine;

public partial class ZNetView : MonoBehaviour
{
    private readonly ZDO m_zdo = new ZDO();

    public ZDO GetZDO() => m_zdo;
}
