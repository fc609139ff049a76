/*
 * Keeps one process-wide configuration, holding the two platform baselines plus device fields, and
 * persists it as JSON under the local application data folder. Appending Low directly to that path
 * names a sibling folder, LocalLow on Windows.
 */
using System.IO;
using UnityEngine;
using Newtonsoft.Json;
using LorreNix.PlatformPackage;
using System;

namespace LorreNix.PlatformPackage
{
    public class PlatformsConfiguration
    {
        [NonSerialized]
        public static PlatformsConfiguration Singleton = null;
        public static string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "Low/Solvira/SolviraData/platforms.cfg";

        public TickInformation leftBaseline;
        public TickInformation rightBaseline;
        public int maximalPlatformHeight = -1;
        public ForcePlateDevice forcePlateDevice;
        public DynamicPlatformDevice dynamicPlatformDevice;

        public static void LoadFromFile()
        {
            try
            {
                // A missing or unreadable file, or a null parse result, leaves a new configuration
                // with empty baselines, so Singleton is not null once this returns.
                Singleton = JsonUtility.FromJson<PlatformsConfiguration>(File.ReadAllText(path));
            }
            catch
            {
                Singleton = null;
            }
            if (Singleton == null)
                Singleton = new PlatformsConfiguration() { leftBaseline = new TickInformation(), rightBaseline = new TickInformation() };
        }

        public static void Update(TickInformation leftBaseline, TickInformation rightBaseline)
        {
            // Loads lazily if needed, then overwrites both baselines and saves.
            if (Singleton == null) LoadFromFile();
            Singleton.leftBaseline = leftBaseline;
            Singleton.rightBaseline = rightBaseline;
            Save();
        }

        public static void Save()
        {
            // Creates the two folder levels first; nothing is written while Singleton is null.
            if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "Low/Solvira"))
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "Low/Solvira");
            if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "Low/Solvira/SolviraData"))
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "Low/Solvira/SolviraData");

            if (Singleton != null)
                File.WriteAllText(path, JsonUtility.ToJson(Singleton, true));
        }
    }
}
