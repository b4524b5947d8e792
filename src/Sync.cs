using System;
using System.Collections.Generic;
using System.Globalization;
using BepInEx.Configuration;

namespace FreeCamBuildAndTerrainTweaks
{
    // The settings every peer must agree on. A player on a server reads the server's values, which
    // its own .cfg file never takes.
    internal static class Sync
    {
        private const string Rpc = Plugin.PluginName + ".Sync";

        // Rows shown only while their condition holds, as a material's sliders with its Customize.
        private static readonly Dictionary<ConfigurationManagerAttributes, Func<bool>> Conditional = new Dictionary<ConfigurationManagerAttributes, Func<bool>>();

        // Keyed by section and key, as the server sends them.
        private static readonly Dictionary<string, ConfigEntryBase> Entries = new Dictionary<string, ConfigEntryBase>();

        // Empty unless connected to a server.
        private static readonly Dictionary<ConfigEntryBase, object> ServerValues = new Dictionary<ConfigEntryBase, object>();

        private static ZRoutedRpc _registered;

        internal static ConfigEntry<T> Bind<T>(ConfigFile config, string section, string key, T value, string description, int order,
            AcceptableValueBase range = null, Action<ConfigEntryBase> customDrawer = null, Func<bool> visible = null)
        {
            var attributes = new ConfigurationManagerAttributes { Order = order, CustomDrawer = customDrawer, Browsable = visible == null || visible() };
            ConfigEntry<T> entry = config.Bind(section, key, value, new ConfigDescription(description, range, attributes));
            if (visible != null)
            {
                Conditional[attributes] = visible;
            }

            Entries[section + "\n" + key] = entry;
            // A server passes each change straight on to everybody.
            entry.SettingChanged += (sender, args) =>
            {
                if (ZNet.instance != null && ZNet.instance.IsServer() && ZRoutedRpc.instance != null)
                {
                    Send(ZRoutedRpc.Everybody);
                }
            };
            return entry;
        }

        internal static T Get<T>(ConfigEntry<T> entry)
        {
            return ServerValues.TryGetValue(entry, out object value) ? (T)value : entry.Value;
        }

        // Runs once per frame from Plugin.Update.
        internal static void Tick()
        {
            foreach (var row in Conditional)
            {
                row.Key.Browsable = row.Value();
            }

            if (ZNet.instance == null)
            {
                ServerValues.Clear();
            }

            // Each session has a new ZRoutedRpc; a player asks the server as soon as it has one.
            ZRoutedRpc rpc = ZRoutedRpc.instance;
            if (rpc == null || rpc == _registered)
            {
                return;
            }

            _registered = rpc;
            rpc.Register<ZPackage>(Rpc, Receive);
            if (!ZNet.instance.IsServer())
            {
                var ask = new ZPackage();
                ask.Write(0);
                rpc.InvokeRoutedRPC(rpc.GetServerPeerID(), Rpc, ask);
            }
        }

        // All synced values, each as an invariant-culture string.
        private static void Send(long target)
        {
            var package = new ZPackage();
            package.Write(Entries.Count);
            foreach (var entry in Entries)
            {
                package.Write(entry.Key);
                package.Write(Convert.ToString(entry.Value.BoxedValue, CultureInfo.InvariantCulture));
            }

            ZRoutedRpc.instance.InvokeRoutedRPC(target, Rpc, package);
        }

        private static void Receive(long sender, ZPackage package)
        {
            int count = package.ReadInt();
            if (ZNet.instance.IsServer())
            {
                // A player asks with no values; what carries values is the server's own sending.
                if (count == 0)
                {
                    Send(sender);
                }

                return;
            }

            for (int i = 0; i < count; i++)
            {
                string name = package.ReadString();
                string text = package.ReadString();
                if (Entries.TryGetValue(name, out ConfigEntryBase entry))
                {
                    ServerValues[entry] = Convert.ChangeType(text, entry.BoxedValue.GetType(), CultureInfo.InvariantCulture);
                }
            }
        }
    }
}
