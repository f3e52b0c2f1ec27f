// Stand-in for the game's WeakSpot: a body part of a character with its own damage modifiers.
using UnityEngine;

public partial class WeakSpot : MonoBehaviour
{
    public HitData.DamageModifiers m_damageModifiers = new HitData.DamageModifiers();
}
