// Stand-in for SFB.StandaloneFileBrowser and SFB.ExtensionFilter (Standalone File Browser): the
// OS save dialog. Nobody answers a dialog here, so it accepts what is proposed: the default name
// (given the first filter's first extension when it has none) in the proposed folder, the
// current one when that is "". A test may answer as a user who cancels (Cancelled): "", as the real
// dialog returns then.
using System.IO;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public class StandaloneFileBrowser
    {
        public static bool Cancelled;

        public static string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions)
        {
            if (Cancelled)
                return "";
            if (Path.GetExtension(defaultName) == "" && extensions.Length > 0 && extensions[0].Extensions.Length > 0)
                defaultName += "." + extensions[0].Extensions[0];
            return Path.Combine(directory == "" ? Directory.GetCurrentDirectory() : directory, defaultName);
        }
    }
}
