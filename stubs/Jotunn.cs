// Stand-in for the Jötunn library: the attributes the plug-in carries, and its settings sync,
// with one member that plays the server sending its settings.
using BepInEx.Configuration;
using System;
using System.Collections.Generic;

namespace Jotunn
{
    public class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel
    {
        EveryoneMustHaveMod,
    }

    public enum VersionStrictness
    {
        Minor,
    }

    public enum AdminOnlyStrictness
    {
        Always,
    }

    /// <summary>Only declared: the stand-in has no clients to compare.</summary>
    public class NetworkCompatibilityAttribute : Attribute
    {
        public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion)
        {
        }
    }

    /// <summary>Only declared: the stand-in has no clients to compare.</summary>
    public class SynchronizationModeAttribute : Attribute
    {
        public SynchronizationModeAttribute(AdminOnlyStrictness enforceAdminOnly)
        {
        }
    }
}

namespace Jotunn.Managers
{
    public static class SynchronizationManager
    {
        public static event EventHandler OnConfigurationSynchronized;

        /// <summary>
        /// Plays the server: its settings are written into their entries without each raising
        /// SettingChanged, then the sync is announced once.
        /// </summary>
        public static void ReceiveFromServer(ConfigFile config, IDictionary<string, string> settings)
        {
            foreach (var setting in settings)
                config.Find(setting.Key).Assign(setting.Value);
            OnConfigurationSynchronized?.Invoke(null, EventArgs.Empty);
        }
    }
}

/// <summary>Read by the configuration manager and Jötunn's sync; the stand-ins only carry it.</summary>
public class ConfigurationManagerAttributes
{
    public bool? IsAdminOnly;
    public int? Order;
}
