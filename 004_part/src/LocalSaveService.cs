using System.IO;
using Newtonsoft.Json;
using Norvatia.DI;

namespace LostFaces.Infrastructure
{
    /// <summary>
    /// Keeps the game state and the level state as JSON in the active profile's folder.
    /// </summary>
    public class LocalSaveService
    {
        [Inject] private SaveProfileService _profiles;
        [Inject] private GameState _gameState;
        [Inject] private LevelState _levelState;

        private static readonly JsonSerializerSettings Settings = new() { ObjectCreationHandling = ObjectCreationHandling.Replace };

        public void SaveGame() => Write("game.json", _gameState);

        public void SaveLevel() => Write("level.json", _levelState);

        /// <summary>
        /// Loads the active profile's saves into the shared states; a missing save gives a fresh state. The
        /// tester's profile plays in free mode.
        /// </summary>
        public void ReloadActiveProfile()
        {
            Read("game.json", _gameState, new GameState());
            _gameState.FreeMode = _profiles.IsTesterActive;
            Read("level.json", _levelState, new LevelState());
        }

        private void Write(string file, object state)
        {
            if (_profiles.ActiveProfile == null)
            {
                return;
            }
            File.WriteAllText(Path.Combine(_profiles.Folder(_profiles.ActiveProfile), file),
                JsonConvert.SerializeObject(state, Formatting.Indented, Settings));
        }

        private void Read(string file, object state, object fresh)
        {
            var path = Path.Combine(_profiles.Folder(_profiles.ActiveProfile), file);
            var json = File.Exists(path) ? File.ReadAllText(path) : JsonConvert.SerializeObject(fresh, Settings);
            JsonConvert.PopulateObject(json, state, Settings);
        }
    }
}
