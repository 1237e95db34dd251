using System.Collections.Generic;
using System.Linq;
using Norvatia.DI;

/// <summary>
/// Placement rules of the hex board. Cards that can be played on top (hidden traps) never block a
/// placement, so a trap does not show itself by refusing a tile.
/// </summary>
public sealed class BoardService
{
    [Inject] private LevelState _levelState;

    public bool IsLegalPlacement(Hex tile, bool enemySide) =>
        _levelState.IsTileFree(enemySide, tile, allowOnTop: true);

    public IReadOnlyCollection<Hex> LegalPlacements(bool enemySide) =>
        _levelState.GridFor(enemySide).AllTiles().Where(t => IsLegalPlacement(t, enemySide)).ToList();

    /// <summary>
    /// A card goes to the free tile of its side nearest the grid centre; a card played on top goes
    /// to a random tile that holds no other such card.
    /// </summary>
    public bool TryChooseSpawnTile(CardInstance card, out Hex tile)
    {
        var enemySide = card.IsEnemyBoardSide();
        var grid = _levelState.GridFor(enemySide);
        var candidates = card.Definition.CanPlayCardOnTop
            ? grid.AllTiles().Where(t => _levelState.TileOccupantOnTop(enemySide, t, card) == null).ToList()
            : grid.AllTiles().Where(t => _levelState.IsTileFree(enemySide, t, card, allowOnTop: true))
                .OrderBy(t => Hex.Distance(t, grid.CenterSeed)).ToList();
        tile = card.Definition.CanPlayCardOnTop ? candidates.RandomItem() : candidates.FirstOrDefault();
        return candidates.Count > 0;
    }

    public void SetBoardPosition(CardInstance card, Hex tile)
    {
        card.State.BoardHex = tile;
    }
}
