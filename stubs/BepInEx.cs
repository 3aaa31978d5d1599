// Stand-in for the BepInEx mod loader (BepInEx, BepInEx.Logging, BepInEx.Configuration): the plugin
// base class with its logger and the attributes a plugin declares. Not the loader.
using System;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public BepInDependency(string DependencyGUID, string MinimumDependencyVersion)
        {
            this.DependencyGUID = DependencyGUID;
            this.MinimumDependencyVersion = MinimumDependencyVersion;
        }

        public string DependencyGUID { get; }
        public string MinimumDependencyVersion { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute
    {
        public BepInProcess(string ProcessName) { this.ProcessName = ProcessName; }

        public string ProcessName { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            Logger = new Logging.ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
        }

        /// <summary>Named after the plugin's [BepInPlugin] name.</summary>
        protected Logging.ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    /// <summary>
    /// Only keeps the source name; BepInEx's ManualLogSource also has LogInfo, LogWarning and
    /// LogError, which this stub lacks.
    /// </summary>
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public string SourceName { get; }
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// Empty here; BepInEx's ConfigFile binds settings to a file.
    /// </summary>
    public class ConfigFile
    {
    }
}
