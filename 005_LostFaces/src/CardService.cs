/*
 * Loads every CardDefinition asset under the Resources "Cards" folder once, at construction, and
 * answers lookups by id. All lists only the cards that are neither the player nor Enemy school,
 * while id lookups search the full set.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Logger = Norvatia.Logging.Logger;

public class CardService
{
    public IReadOnlyList<CardDefinition> All => _allExceptPlayer;

    private readonly List<CardDefinition> _cards = new();
    private IReadOnlyList<CardDefinition> _allExceptPlayer;

    public CardService()
    {
        LoadCards();
    }

    private void LoadCards()
    {
        CardDefinition[] cards = Resources.LoadAll<CardDefinition>("Cards");
        _cards.AddRange(cards);

        _allExceptPlayer = _cards
            .Where(c => c.Id != "player" && c.School != CardSchool.Enemy)
            .ToList();

        Logger.LogInfo($"CardService - loaded {_cards.Count} cards.");
    }

    public CardDefinition GetCardById(string id)
    {
        CardDefinition card = FindCardById(id);
        if (card == null)
        {
            Logger.LogError("Failed to find card with id: " + id);
        }
        
        return card;
    }

    public CardDefinition FindCardById(string id)
    {
        // Linear search returning the first match or null, so with duplicate ids the first loaded
        // wins.
        return _cards.FirstOrDefault(c => c.Id == id);
    }

    public CardInstance CreateCardInstance(string cardId)
    {
        // An unknown id is logged by GetCardById, and null is then passed on to CardFactory.
        return CardFactory.CreateInstance(GetCardById(cardId), null);
    }
}
