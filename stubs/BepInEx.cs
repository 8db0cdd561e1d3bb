// Plain stand-in for BepInEx, the plugin host, which is not rebuilt here: only the members that
// the plugin and its companion call.
using System;
using UnityEngine;

namespace BepInEx
{
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new Logging.ManualLogSource(info.Name);
        }

        protected Logging.ManualLogSource Logger { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version) { Name = name; }

        public string Name { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency, SoftDependency }

        public BepInDependency(string guid, string minimumVersion) { }

        public BepInDependency(string guid, DependencyFlags flags) { }
    }

    public static class Paths
    {
        // Set by the host: the folder of BepInEx's config files.
        public static string ConfigPath { get; set; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public string SourceName { get; private set; }

        public void LogInfo(object data) { Log("Info", data); }

        public void LogWarning(object data) { Log("Warning", data); }

        public void LogError(object data) { Log("Error", data); }

        /// <summary>
        /// Writes straight to Console.Out in this format, unlike BepInEx, whose ManualLogSource
        /// raises a log event that registered listeners format and write.
        /// </summary>
        private void Log(string level, object data)
        {
            Console.WriteLine("[" + level + ": " + SourceName + "] " + data);
        }
    }
}
