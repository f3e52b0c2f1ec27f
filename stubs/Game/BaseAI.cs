// Stand-in for the game's BaseAI: a creature's awareness (alerted or not) and who is an enemy of whom.
using UnityEngine;

public partial class BaseAI : MonoBehaviour
{
    public bool m_alerted;

    public bool IsAlerted() => m_alerted;
    public void SetAlerted(bool alert) => m_alerted = alert;

    /// <summary>Characters of different factions are enemies; a tame creature sides with the players.</summary>
    public static bool IsEnemy(Character a, Character b) => Side(a) != Side(b);

    private static Character.Faction Side(Character character) => character.IsTamed() ? Character.Faction.Players : character.m_faction;
}
