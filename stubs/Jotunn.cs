// Stand-in for Jötunn, the modding library that the plugin depends on, which no registry serves.
// Comparing the mod's version between peers when they connect is Jötunn's own work, not stood in.
using System;

namespace Jotunn
{
    public class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { ClientMustHaveMod = 1 }

    public enum VersionStrictness { Minor = 2 }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion) { }
    }
}
