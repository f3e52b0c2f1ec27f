// Stand-in for the game's MonsterAI, its attacks: an alerted creature with a weapon in hand attacks whenever it can.

public partial class MonsterAI
{
    private void Update()
    {
        if (m_alerted && GetComponent<Character>() is Humanoid { m_rightItem: not null } humanoid) humanoid.StartAttack(null, false);
    }
}
