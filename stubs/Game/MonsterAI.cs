// Stand-in for the game's MonsterAI: a creature's AI, with the character it follows when tame.
using UnityEngine;

public partial class MonsterAI : BaseAI
{
    public GameObject m_follow;

    public GameObject GetFollowTarget() => m_follow;
    public void SetFollowTarget(GameObject go) => m_follow = go;
}
