// Stand-in for Jotunn's plug-in id, its network-compatibility attribute and the settings
// attributes read by the configuration manager.
using System;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "jotunn";
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { EveryoneMustHaveMod }

    public enum VersionStrictness { Minor }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public NetworkCompatibilityAttribute(CompatibilityLevel level, VersionStrictness versionStrictness) { }
    }
}

public sealed class ConfigurationManagerAttributes
{
    public bool? IsAdminOnly;
    public int? Order;
}
