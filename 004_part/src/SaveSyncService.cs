using System.IO;
using System.Linq;
using Cysharp.Threading.Tasks;
using Norvatia.DI;

namespace LostFaces.Infrastructure
{
    /// <summary>
    /// Matches the profiles' save folders with the signed-in user's cloud copies.
    /// </summary>
    public class SaveSyncService
    {
        [Inject] private IAccountService _account;
        [Inject] private SaveProfileService _profiles;
        [Inject] private ISaveConflictResolver _conflicts;

        private string CloudRoot => Path.Combine(StandIn.Cloud.Folder, _account.UserId);

        /// <summary>
        /// A profile found on one side only is copied to the other; where both differ, the player chooses.
        /// </summary>
        public async UniTask ReconcileAsync()
        {
            foreach (var profile in Names(SaveProfileService.Root).Union(Names(CloudRoot)).ToList())
            {
                var local = _profiles.Folder(profile);
                var cloud = Path.Combine(CloudRoot, profile);
                if (!Directory.Exists(cloud))
                {
                    Copy(local, cloud);
                }
                else if (!Directory.Exists(local))
                {
                    Copy(cloud, local);
                }
                else if (!Same(local, cloud))
                {
                    if (await _conflicts.PreferCloudAsync(profile))
                    {
                        Copy(cloud, local);
                    }
                    else
                    {
                        Copy(local, cloud);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the active profile's saves; nothing happens before sign-in.
        /// </summary>
        public async UniTask PushToCloudAsync()
        {
            if (_account.UserId == null || _profiles.ActiveProfile == null)
            {
                return;
            }
            Copy(_profiles.Folder(_profiles.ActiveProfile), Path.Combine(CloudRoot, _profiles.ActiveProfile));
        }

        private static string[] Names(string folder) =>
            Directory.Exists(folder) ? Directory.GetDirectories(folder).Select(Path.GetFileName).ToArray() : new string[0];

        private static bool Same(string a, string b)
        {
            var files = Directory.GetFiles(a).Select(Path.GetFileName).ToList();
            return files.Count == Directory.GetFiles(b).Length &&
                   files.All(f => File.Exists(Path.Combine(b, f)) &&
                                  File.ReadAllText(Path.Combine(a, f)) == File.ReadAllText(Path.Combine(b, f)));
        }

        /// <summary>
        /// Replaces the target folder with a copy of the source folder.
        /// </summary>
        private static void Copy(string from, string to)
        {
            if (Directory.Exists(to))
            {
                Directory.Delete(to, true);
            }
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            }
        }
    }
}
