using System;
using BepInEx.Configuration;

namespace FreeCamBuildAndTerrainTweaks
{
    // Read by ConfigurationManager for extra UI options and layout. When that plugin isn't
    // installed, these additional attributes are ignored, so including them is safe.
    internal sealed class ConfigurationManagerAttributes
    {
        /// <summary>
        /// Configuration Manager reads these by field name, so the names must stay as they are.
        /// </summary>
        public int? Order;
        public bool? Browsable;
        public bool? ReadOnly;
        public bool? HideDefaultButton;
        public bool? HideSettingName;
        public Action<ConfigEntryBase> CustomDrawer;
    }
}
