/*
 * Keeps the active profile's decks and the selected deck's index in memory, and writes them to the
 * profile's decks.json as indented JSON. Reload replaces the memory from the file, or starts empty
 * when there is no file. When there are no decks, Reload adds one deck of every card whose rarity
 * is not None. Select and Save each write the whole data back.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Norvatia.DI;

namespace LostFaces.Infrastructure
{
    public class PlayerDeck
    {
        public string Name;
        public List<string> CardIds = new();
    }

    /// <summary>
    /// The active profile's decks and the selected one, kept in the profile's decks.json. A profile
    /// without decks starts with one deck of every card on offer.
    /// </summary>
    public class PlayerDeckRepository
    {
        [Inject] private SaveProfileService _profiles;
        [Inject] private CardService _cardService;

        private class Data
        {
            public List<PlayerDeck> Decks = new();
            public int Selected;
        }

        private Data _data = new();

        public IReadOnlyList<PlayerDeck> Decks => _data.Decks;
        /// <summary>
        /// This is null before the first Reload. After a Reload there is always at least one deck.
        /// </summary>
        public PlayerDeck Selected => _data.Decks.Count > 0 ? _data.Decks[_data.Selected] : null;

        /// <summary>
        /// The cards a deck may hold.
        /// </summary>
        public IReadOnlyList<CardDefinition> Collection => _cardService.All.Where(c => c.Rarity != RarityTier.None).ToList();

        /// <summary>
        /// The path is rebuilt on each use, so it follows whichever profile is active at that
        /// moment.
        /// </summary>
        private string FilePath => Path.Combine(_profiles.Folder(_profiles.ActiveProfile), "decks.json");

        public void Reload()
        {
            _data = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Data>(File.ReadAllText(FilePath)) : new Data();
            if (_data.Decks.Count == 0)
            {
                _data.Decks.Add(new PlayerDeck { Name = "Deck 1", CardIds = Collection.Select(c => c.Id).ToList() });
            }
        }

        /// <summary>
        /// Ids are resolved in order, so a duplicated id yields its card once per copy.
        /// </summary>
        public IEnumerable<CardDefinition> Cards(PlayerDeck deck) => deck.CardIds.Select(_cardService.GetCardById);

        public void Select(PlayerDeck deck)
        {
            _data.Selected = _data.Decks.IndexOf(deck);
            Save();
        }

        public void Save()
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(_data, Formatting.Indented));
        }
    }
}
