// Small working replacement for the OtherLoader mod (namespace OtherLoader): it records each direct
// load a plugin registers. Loading the asset bundles is the engine's work and is not done here.
using System.Collections.Generic;
using System.IO;

namespace OtherLoader
{
    public class OtherLoader
    {
        public class DirectLoad
        {
            public string Guid;
            public string Folder;

            /// <summary>Paths of the bundles in load order: first, any, last.</summary>
            public List<string> Bundles = new List<string>();
        }

        public static readonly List<DirectLoad> DirectLoads = new List<DirectLoad>();

        /// <summary>Each load argument is a comma-separated list of bundle names in the folder.</summary>
        public static void RegisterDirectLoad(string folderPath, string guid, string dependancies, string loadFirst, string loadAny, string loadLast)
        {
            DirectLoad load = new DirectLoad { Guid = guid, Folder = folderPath };
            foreach (string list in new[] { loadFirst, loadAny, loadLast })
            {
                foreach (string bundle in list.Split(','))
                {
                    if (bundle.Trim().Length > 0) load.Bundles.Add(Path.Combine(folderPath, bundle.Trim()));
                }
            }
            DirectLoads.Add(load);
        }
    }
}
