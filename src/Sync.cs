using System;
using System.Collections.Generic;
using BepInEx.Configuration;

namespace FreeCamBuildAndTerrainTweaks
{
    // Binds the settings that every peer must agree on, and reads them back.
    internal static class Sync
    {
        // Rows that Configuration Manager shows only while their condition holds, such as a
        // material's sliders while its Customize is on.
        private static readonly List<KeyValuePair<ConfigurationManagerAttributes, Func<bool>>> Conditional = new List<KeyValuePair<ConfigurationManagerAttributes, Func<bool>>>();

        internal static ConfigEntry<T> Bind<T>(ConfigFile config, string section, string key, T value, string description, int order,
            AcceptableValueBase range = null, Action<ConfigEntryBase> customDrawer = null, Func<bool> visible = null)
        {
            var attributes = new ConfigurationManagerAttributes { Order = order, CustomDrawer = customDrawer, Browsable = visible == null || visible() };
            ConfigEntry<T> entry = config.Bind(section, key, value, new ConfigDescription(description, range, attributes));
            if (visible != null)
            {
                Conditional.Add(new KeyValuePair<ConfigurationManagerAttributes, Func<bool>>(attributes, visible));
            }

            return entry;
        }

        internal static T Get<T>(ConfigEntry<T> entry)
        {
            return entry.Value;
        }

        // Runs once per frame from Plugin.Update.
        internal static void Tick()
        {
            foreach (var row in Conditional)
            {
                row.Key.Browsable = row.Value();
            }
        }
    }
}
