// Stand-in for the game's Humanoid, sheathing: putting the hand items away or drawing them holds the
// character to a walk, unable to attack, for the sheathe time.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Humanoid
{
    public float m_sheatheDuration = 1f, m_sheatheEnd;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartSheathe() => m_sheatheEnd = Time.time + m_sheatheDuration;

    public bool InSheathe() => Time.time < m_sheatheEnd;
}
