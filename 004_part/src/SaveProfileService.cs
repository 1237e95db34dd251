using System.Collections.Generic;
using System.IO;
using System.Linq;
using Norvatia.DI;

namespace LostFaces.Infrastructure
{
    /// <summary>
    /// Named save slots, one folder each under the save path; "Tester" is the slot of tester mode
    /// and is not listed.
    /// </summary>
    public class SaveProfileService
    {
        public const string TesterProfile = "Tester";

        [Inject] private IAccountService _account;

        public static string Root => Path.Combine(UnityEngine.Application.persistentDataPath, "Profiles");
        private static string LastFile => Path.Combine(UnityEngine.Application.persistentDataPath, "last-profile.txt");

        /// <summary>
        /// Profiles are in use in this build.
        /// </summary>
        public bool IsActive => true;
        public bool IsTesterActive => ActiveProfile == TesterProfile;
        public string ActiveProfile { get; private set; }

        public IReadOnlyList<string> Profiles => Directory.Exists(Root)
            ? Directory.GetDirectories(Root).Select(Path.GetFileName).Where(n => n != TesterProfile)
                .OrderBy(n => n, System.StringComparer.Ordinal).ToList()
            : new List<string>();

        /// <summary>
        /// The last chosen profile other than the tester's, else the first one.
        /// </summary>
        public string LastProgressionProfile
        {
            get
            {
                var last = File.Exists(LastFile) ? File.ReadAllText(LastFile) : null;
                return Profiles.Contains(last) ? last : Profiles.FirstOrDefault();
            }
        }

        public string Folder(string profile) => Path.Combine(Root, profile);

        public void SetActive(string profile)
        {
            ActiveProfile = profile;
            Directory.CreateDirectory(Folder(profile));
            if (!IsTesterActive)
            {
                File.WriteAllText(LastFile, profile);
            }
        }

        public bool CreateProfile(string profile)
        {
            if (Directory.Exists(Folder(profile)))
            {
                return false;
            }
            Directory.CreateDirectory(Folder(profile));
            return true;
        }

        public void DeleteProfile(string profile)
        {
            Directory.Delete(Folder(profile), true);
            // The cloud copy goes too, or the next online start would bring the profile back.
            if (_account.UserId != null && Directory.Exists(Path.Combine(StandIn.Cloud.Folder, _account.UserId, profile)))
            {
                Directory.Delete(Path.Combine(StandIn.Cloud.Folder, _account.UserId, profile), true);
            }
            if (ActiveProfile == profile)
            {
                ActiveProfile = null;
            }
        }
    }
}
