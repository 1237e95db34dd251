using System;
using System.IO;

namespace LostFaces.Infrastructure
{
    /// <summary>
    /// An update is forced when the store's minimum version (known only online) is above this
    /// build's version.
    /// </summary>
    public class ForceUpdateService
    {
        public bool NeedsForceUpdate { get; }

        public ForceUpdateService(bool isOnline)
        {
            var file = Path.Combine(StandIn.Cloud.Folder, "min-version.txt");
            NeedsForceUpdate = isOnline && File.Exists(file) &&
                               Version.Parse(File.ReadAllText(file).Trim()) > Version.Parse(UnityEngine.Application.version);
        }
    }
}
