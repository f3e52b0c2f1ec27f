// Stand-in for the game's ZSyncAnimation: sets the character's animator parameters (synced over the
// network in the game).
using UnityEngine;

public partial class ZSyncAnimation : MonoBehaviour
{
    public Animator m_animator;

    public void SetTrigger(string name) => m_animator.SetTrigger(name);
}
