// Stand-in for the game's physics between characters: a step into another character's body raises
// Physics.ContactModifyEvent for the pair (when a collider asks for it), then is resolved with the
// friction the pair holds after the event.
using UnityEngine;

public partial class Character
{
    public const float ContactFriction = 0.6f;

    /// <summary>The motion into each body touched is stopped; the motion along it goes on unless friction holds it (held while it is at most static friction × the push, else slowed by dynamic friction × the push).</summary>
    partial void MoveAgainstCharacters(ref Vector3 step)
    {
        foreach (Character other in s_characters)
        {
            Vector3 away = transform.position - other.transform.position;
            away.y = 0f;
            if (other == this || other.IsDead() || (away + new Vector3(step.x, 0f, step.z)).magnitude >= GetRadius() + other.GetRadius()) continue;
            Vector3 normal = away.normalized;
            ModifiableContactPair pair = new ModifiableContactPair(m_collider, other.m_collider, new[] { normal }, ContactFriction);
            if (m_collider.hasModifiableContacts || other.m_collider.hasModifiableContacts) Physics.ModifyContacts(new[] { pair });
            float push = -Vector3.Dot(step, normal);
            if (push <= 0f) continue;
            Vector3 slide = step + normal * push;
            slide.y = 0f;
            if (slide.magnitude <= pair.GetStaticFriction(0) * push) slide = Vector3.zero;
            else slide -= slide.normalized * (pair.GetDynamicFriction(0) * push);
            step = new Vector3(slide.x, step.y, slide.z);
        }
    }
}
