// Stand-in for the game's EffectList: effect prefabs spawned together at a place.
using System.Linq;
using UnityEngine;

public partial class EffectList
{
    public GameObject[] m_effectPrefabs = new GameObject[0];

    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1, ZDOID owner = default) =>
        m_effectPrefabs.Select(prefab => Object.Instantiate(prefab, basePos, baseRot)).ToArray();
}
