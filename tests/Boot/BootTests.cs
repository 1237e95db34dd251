/*
 * Boots the whole game through the engine's scene loading, starting from the "App" scene, and
 * checks what the boot produces: the splash, the update gate, sign-in and the choice of save,
 * profile management, tester mode, and saving on pause and quit. Each test resets the Engine,
 * writes whatever save, account or cloud files it needs under the persistent data path, calls
 * Start, and then advances frames until a condition holds. Services are read back from the
 * container of the BootstrapInstaller found in the scene, and user actions go through Program.Run
 * as text commands. The cloud is a folder under the same path, so cloud state is checked by
 * reading files.
 */
using System.IO;
using System.Linq;
using LostFaces.Application;
using LostFaces.Domain;
using LostFaces.Infrastructure;
using LostFaces.Presentation;
using Norvatia.DI.Extensions;
using R3;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests.Boot
{
    /// <summary>
    /// Being in the Engine collection keeps these tests from running alongside others that reset
    /// the same static engine.
    /// </summary>
    [Collection("Engine")]
    public class BootTests
    {
        /// <summary>
        /// This stays null until Start finds the installer, so Get only works after Start.
        /// </summary>
        BootstrapInstaller _boot;

        /// <summary>
        /// Joins the parts onto the persistent data folder; for example, Save("Profiles", "Profile
        /// 1", "game.json") yields PersistentDataPath/Profiles/Profile 1/game.json.
        /// </summary>
        static string Save(params string[] path) => Path.Combine(new[] { Engine.PersistentDataPath }.Concat(path).ToArray());

        static void Write(string file, string text)
        {
            // Missing parent folders are created first because File.WriteAllText throws when the
            // directory does not exist.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }

        // The scenes as the host names them; the game starts as the "App" scene loads.
        void Start(bool online = false, bool splash = false)
        {
            // The cloud points at a folder under the save path, so the cloud files a test writes
            // and the ones the game writes are the same files.
            Cloud.Folder = Save("cloud");
            // Reachability is set only when online is true; otherwise it stays as Engine.Reset
            // left it.
            if (online) Engine.InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            // This changes the loaded GameConfig asset before the scene loads, so the boot reads
            // the splash setting the test chose.
            Resources.Load<GameConfig>("GameConfig").ShowSplashScreen = splash;
            Program.DefineScenes();
            SceneManager.LoadSceneAsync("App", LoadSceneMode.Single);
            // Two frames let the scene load and its objects start before the installer is looked
            // up.
            Engine.Frame();
            Engine.Frame();
            _boot = Object.FindFirstObjectByType<BootstrapInstaller>();
        }

        /// <summary>
        /// GetSceneByName returns an invalid scene for a name that is not loaded, so this is true
        /// only once Menu is loaded.
        /// </summary>
        static bool MenuLoaded() => SceneManager.GetSceneByName("Menu").IsValid();

        T Get<T>() where T : class => _boot.DependencyContainer.Get<T>();

        static void Click(string name) => Program.Run("click " + name);

        [Fact]
        public void BootPlaysTheSplashThenChoosesAProfileAndOpensTheMenu()
        {
            Engine.Reset();
            Start(splash: true);
            var splash = Object.FindFirstObjectByType<SplashScreenView>();
            var video = splash.GetComponentInChildren<RawImage>(true);

            // The video shows first while the menu is still absent; later the menu loads and the
            // splash is destroyed, which Unity's overloaded == reports as null.
            Assert.True(Engine.RunUntil(() => video.enabled));
            Assert.False(MenuLoaded());
            Assert.True(Engine.RunUntil(() => MenuLoaded() && splash == null));
            // With no save files, the boot settles on Profile 1 with a non-empty selected deck.
            Assert.Equal("Profile 1", Get<SaveProfileService>().ActiveProfile);
            Assert.NotEmpty(Get<PlayerDeckRepository>().Selected.CardIds);
        }

        [Fact]
        public void ARequiredUpdateStopsTheBootAtTheSplash()
        {
            Engine.Reset();
            // A required minimum version of 2.0 is published in the cloud folder with the device
            // online, and after Engine.Run(5) the menu has still not loaded and the splash
            // remains.
            Write(Path.Combine(Save("cloud"), "min-version.txt"), "2.0");
            Start(online: true);
            Engine.Run(5);

            Assert.False(MenuLoaded());
            Assert.NotNull(Object.FindFirstObjectByType<SplashScreenView>());
        }

        [Fact]
        public void OnlineBootSignsInAndAsksWhichSaveToKeep()
        {
            Engine.Reset();
            // The account file holds user id u. The local Profile 1 is empty while its cloud copy
            // has level_1 completed, and the cloud also holds a Profile 2, so the saves differ and
            // the boot asks which to keep.
            Write(Save("account.txt"), "u");
            Write(Save("Profiles", "Profile 1", "game.json"), "{}");
            Write(Save("cloud", "u", "Profile 1", "game.json"), "{\"CompletedLevels\":[\"level_1\"]}");
            Write(Save("cloud", "u", "Profile 2", "game.json"), "{}");
            Start(online: true);
            Assert.True(Engine.RunUntil(() => Object.FindFirstObjectByType<DisplayTextPopup>()?.IsOpen == true));
            Assert.False(MenuLoaded());

            // Choosing the cloud save brings in its completed level and its extra profile, as the
            // asserts after the menu loads check.
            Click("Cloud");

            Assert.True(Engine.RunUntil(MenuLoaded));
            Assert.Equal("u", Get<IAccountService>().UserId);
            Assert.True(Get<GameState>().IsLevelCompleted("level_1"));
            Assert.Equal(new[] { "Profile 1", "Profile 2" }, Get<SaveProfileService>().Profiles);

            // A profile deleted while signed in is gone from the cloud too, so the next start does not bring it back.
            Click("profilesButton");
            // A slash names a child of a named object, so this clicks the delete button inside the
            // Profile 2 entry.
            Click("Profile 2/deleteButton");
            Click("Confirm");
            Assert.False(Directory.Exists(Save("cloud", "u", "Profile 2")));
        }

        [Fact]
        public void ProfilesAreCreatedChosenWithTheirSavesAndDeletedAfterConfirmation()
        {
            Engine.Reset();
            // Only Profile 1 has saves, a completed level_1 and a deck named Mine, so a new
            // profile can be told apart by lacking both.
            Write(Save("Profiles", "Profile 1", "game.json"), "{\"CompletedLevels\":[\"level_1\"]}");
            Write(Save("Profiles", "Profile 1", "decks.json"), "{\"Decks\":[{\"Name\":\"Mine\",\"CardIds\":[\"rufus\"]}]}");
            Start();
            Assert.True(Engine.RunUntil(MenuLoaded));
            var profiles = Get<SaveProfileService>();

            Click("profilesButton");
            Click("createButton");
            // Two frames give the profile switch time to load the new saves before state is
            // checked.
            Engine.Run(2);
            Assert.Equal("Profile 2", profiles.ActiveProfile);
            Assert.False(Get<GameState>().IsLevelCompleted("level_1"));

            Click("profilesButton");
            Click("Profile 1");
            Engine.Run(2);
            Assert.Equal("Profile 1", profiles.ActiveProfile);
            Assert.True(Get<GameState>().IsLevelCompleted("level_1"));
            Assert.Equal("Mine", Get<PlayerDeckRepository>().Selected.Name);

            Click("profilesButton");
            Click("Profile 2/deleteButton");
            // The profile is still listed before Confirm, which shows deletion waits for
            // confirmation.
            Assert.Equal(2, profiles.Profiles.Count);
            Click("Confirm");
            Assert.Equal(new[] { "Profile 1" }, profiles.Profiles);
        }

        [Fact]
        public void TesterModeBootsIntoTheTesterProfile()
        {
            Engine.Reset();
            // TESTER_MODE is static, so finally puts it back; otherwise a failing assert would
            // leave later tests in FreeTesting.
            TESTER_MODE.Value = TesterMode.FreeTesting;
            try
            {
                Start();
                Assert.True(Engine.RunUntil(MenuLoaded));
            }
            finally
            {
                TESTER_MODE.Value = TesterMode.Progression;
            }
            // Tester mode runs on its own profile with free mode on and lists no regular profiles.
            Assert.True(Get<SaveProfileService>().IsTesterActive);
            Assert.True(Get<GameState>().FreeMode);
            Assert.Empty(Get<SaveProfileService>().Profiles);
        }

        [Fact]
        public void PauseSavesAndPushesToTheCloudAndQuitSaves()
        {
            Engine.Reset();
            Write(Save("account.txt"), "u");
            Start(online: true);
            Assert.True(Engine.RunUntil(MenuLoaded));

            Get<GameState>().RecordLevelResult("level_1", LevelResult.Victory);
            // Pausing writes game.json locally and into the cloud folder of user u, together with
            // a level.json in the cloud.
            Engine.Pause(true);
            Assert.Contains("level_1", File.ReadAllText(Save("Profiles", "Profile 1", "game.json")));
            Assert.Contains("level_1", File.ReadAllText(Save("cloud", "u", "Profile 1", "game.json")));
            Assert.True(File.Exists(Save("cloud", "u", "Profile 1", "level.json")));

            Get<GameState>().RecordLevelResult("level_2", LevelResult.Victory);
            // Quitting saves locally only: level_2 reaches the local game.json but not the cloud
            // copy.
            UnityEngine.Application.Quit();
            Assert.Contains("level_2", File.ReadAllText(Save("Profiles", "Profile 1", "game.json")));
            Assert.DoesNotContain("level_2", File.ReadAllText(Save("cloud", "u", "Profile 1", "game.json")));
        }
    }
}
