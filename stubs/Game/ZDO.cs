// Stand-in for the game's ZDO (a networked object's synced values), its id ZDOID and the value names ZDOVars.
using System.Collections.Generic;

public partial class ZDO
{
    private static long s_nextId;
    private readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();

    public ZDOID m_uid = new ZDOID(++s_nextId);

    public void Set(int hash, float value) => m_floats[hash] = value;
}

public struct ZDOID
{
    public long m_id;
    public ZDOID(long id) { m_id = id; }
}

public static partial class ZDOVars
{
    public static readonly int s_stamina = "stamina".GetStableHashCode();
}
