/*
 * Builds and drives the two hex boards, one for the ally side and one for the enemy side, each
 * parented under its own root transform. Build creates one tile per grid hex and keys it by hex in
 * a per-side dictionary. Later calls look tiles up by side and hex to animate their appearance,
 * pulse free hexes, show placement and column-aim highlights, and lay board cards out on them.
 * Positions convert between world space and hexes through the side's root transform and grid. The
 * grids passed to Build must be set before any other method that reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Norvatia.DI;
using UnityEngine;

public sealed class HexBoardView : MonoBehaviour
{
    [Header("Board card layout")] [SerializeField]
    private float cardScale = 0.8f;
    [SerializeField] private float moveDuration = 0.2f;
    [SerializeField] private string sortingLayer = "Card";
    [Header("Appear animation")] [SerializeField]
    private float appearDuration = 0.35f;
    [SerializeField] private float appearRise = 0.4f;
    [SerializeField] private float appearStagger = 0.06f;
    [SerializeField] private HexTileView tilePrefab;
    [SerializeField] private Transform allyTilesRoot;
    [SerializeField] private Transform enemyTilesRoot;
    [SerializeField] private int baseSortingOrder;
    [Inject] private CardViewsService _cardViews;
    [Inject] private LevelState _levelState;

    private readonly Dictionary<Hex, HexTileView> _allyTiles = new();
    private readonly Dictionary<Hex, HexTileView> _enemyTiles = new();
    /// <summary>
    /// Records every (side, hex) that was given a highlight, so ClearHighlights resets only those
    /// tiles. A hex can appear twice; it is simply reset twice.
    /// </summary>
    private readonly List<(bool enemy, Hex hex)> _highlighted = new();

    private HexGrid _allyGrid;
    private HexGrid _enemyGrid;
    /// <summary>
    /// Preview state carried from PreviewPlacement to TryConsumePlacement or ClearPreview.
    /// </summary>
    private Hex _previewHex;
    private bool _hasPreview;
    private bool _previewLegal;

    public Vector3 BoardCardScale => new Vector3(cardScale, cardScale, 1f);

    private Dictionary<Hex, HexTileView> Tiles(bool enemySide) => enemySide ? _enemyTiles : _allyTiles;
    private Transform RootFor(bool enemySide) => enemySide ? enemyTilesRoot : allyTilesRoot;
    private HexGrid Grid(bool enemySide) => enemySide ? _enemyGrid : _allyGrid;

    public void Build(HexGrid allyGrid, HexGrid enemyGrid)
    {
        _allyGrid = allyGrid;
        _enemyGrid = enemyGrid;
        // Clear does not touch the grids, so the grids can be assigned before it; BuildSide reads
        // them right after.
        Clear();
        BuildSide(false);
        BuildSide(true);
    }

    private void BuildSide(bool enemySide)
    {
        var root = RootFor(enemySide);
        var grid = Grid(enemySide);
        var tileSize = grid.Layout.Size;
        var tiles = Tiles(enemySide);
        // Tiles are placed in the root's local space at the grid's position for each hex, scaled
        // to the layout size, so WorldToHex and HexToWorld stay consistent with them.
        foreach (var hex in grid.AllTiles())
        {
            var tile = Instantiate(tilePrefab, root);
            var local = grid.ToLocal(hex);
            tile.transform.localPosition = new Vector3(local.x, local.y, 0f);
            tile.transform.localRotation = Quaternion.identity;
            tile.transform.localScale = new Vector3(tileSize, tileSize, 1f);
            tile.Bind(hex);
            tile.name = $"Tile_{(enemySide ? "E" : "A")}_{hex.Q}_{hex.R}";
            tiles[hex] = tile;
        }
    }

    /// <summary>
    /// Put the side's tiles into their low, invisible state, so the first
    /// frame can't flash them at their final positions.
    /// </summary>
    public void PrepareAppear(bool enemySide)
    {
        foreach (var tile in Tiles(enemySide).Values)
        {
            tile.PrepareAppear(appearRise);
        }
    }

    /// <summary>
    /// Staggered rise + fade, one tile after another, in grid order.
    /// Completes when the last tile has finished.
    /// </summary>
    public async UniTask AnimateAppearAsync(bool enemySide, CancellationToken ct)
    {
        var grid = Grid(enemySide);
        var tiles = Tiles(enemySide);
        // With no tiles, returns at once rather than waiting out a duration built from a count of
        // zero.
        if (tiles.Count == 0)
        {
            return;
        }

        var delay = 0f;
        foreach (var hex in grid.AllTiles())
        {
            if (tiles.TryGetValue(hex, out var tile))
            {
                tile.PlayAppear(appearDuration, delay);
                delay += appearStagger;
            }
        }

        // Waits a computed time instead of the tweens themselves: the last tile starts after
        // (count - 1) staggers and then runs one duration. With 10 tiles, 0.06 stagger and 0.35
        // duration, that is 0.54 + 0.35 = 0.89 s. Cancelling the token ends only this wait; the
        // tweens keep running until FinishAppear snaps them.
        await UniTask.Delay(TimeSpan.FromSeconds((tiles.Count - 1) * appearStagger + appearDuration),
            cancellationToken: ct);
    }

    /// <summary>
    /// Cut any in-flight staggered fade short and make sure every tile ends
    /// up fully visible.
    /// </summary>
    public void FinishAppear()
    {
        foreach (var tile in _allyTiles.Values)
        {
            tile.FinishAppear();
        }

        foreach (var tile in _enemyTiles.Values)
        {
            tile.FinishAppear();
        }
    }

    /// <summary>
    /// Pulse a faint "play here" hint on every tile of a side, except the
    /// ones already holding a card.
    /// </summary>
    public void SetPulsing(bool enemySide, bool on)
    {
        // A tile pulses only when on is true and no board card of that side sits on its hex.
        foreach (var pair in Tiles(enemySide))
        {
            pair.Value.SetPulsing(on && !IsOccupied(enemySide, pair.Key));
        }
    }

    private bool IsOccupied(bool enemySide, Hex hex)
    {
        // Linear scan of the whole board for each tile; a card counts only if it is on the same
        // side and has a board position.
        foreach (var card in _levelState.Board)
        {
            if (card != null && card.IsEnemyBoardSide() == enemySide && card.State.HasBoardPosition &&
                card.State.BoardHex == hex)
            {
                return true;
            }
        }

        return false;
    }

    public void Clear()
    {
        foreach (var tile in _allyTiles.Values)
        {
            // Unity objects that are already destroyed compare equal to null, so they are skipped
            // here.
            if (tile != null)
            {
                Destroy(tile.gameObject);
            }
        }

        foreach (var tile in _enemyTiles.Values)
        {
            if (tile != null)
            {
                Destroy(tile.gameObject);
            }
        }

        _allyTiles.Clear();
        _enemyTiles.Clear();
        _highlighted.Clear();
        // The highlight list is emptied without resetting tiles, since those tiles are being
        // destroyed.
        _hasPreview = false;
        _previewLegal = false;
    }

    public Hex WorldToHex(Vector3 world, bool enemySide)
    {
        var parent = RootFor(enemySide);
        // The z of the local point is dropped; the grid maps only the 2D position to a hex.
        var local = parent.InverseTransformPoint(world);
        return Grid(enemySide).FromLocal(new Vector2(local.x, local.y));
    }

    public Vector3 HexToWorld(Hex hex, bool enemySide)
    {
        var local = Grid(enemySide).ToLocal(hex);
        var parent = RootFor(enemySide);
        return parent.TransformPoint(new Vector3(local.x, local.y, 0f));
    }

    public void Attach(CardView view, IReadOnlyList<CardInstance> board)
    {
        if (view == null || view.CardInstance == null)
        {
            return;
        }

        // The side is taken from the card itself, not from where it was dropped.
        var parent = RootFor(view.CardInstance.IsEnemyBoardSide());
        if (view.transform.parent != parent)
        {
            view.transform.SetParent(parent);
        }

        if (!view.gameObject.activeSelf)
        {
            view.gameObject.SetActive(true);
        }

        view.transform.localScale = BoardCardScale;
        view.transform.localRotation = Quaternion.identity;
        // Clears the hand and drag visuals so the card shows as a board token.
        view.ResetHandFanRotation();
        view.UpdatePlayableGlow(false);
        view.UpdateDropableGlow(false);
        view.SetZone(Zone.Board);
        view.SetColliderTrigger(false);
        view.SetDragGhost(false);
        view.SetBoardToken(true);
        view.PlayBoardLandAnimation();
        // Passing the attached view as snap places it on its hex at once, while every other card
        // tweens to its slot.
        LayoutAll(board, snap: view);
    }

    public void LayoutAll(IReadOnlyList<CardInstance> board, CardView snap = null)
    {
        foreach (var card in board)
        {
            if (card == null || !card.State.HasBoardPosition)
            {
                continue;
            }

            // Cards without a position or without a view are skipped, so the list may hold hand or
            // empty entries.
            var view = _cardViews.TryGet(card);
            if (view == null)
            {
                continue;
            }

            var enemySide = card.IsEnemyBoardSide();
            var grid = Grid(enemySide);
            var parent = RootFor(enemySide);
            if (view.transform.parent != parent)
            {
                view.transform.SetParent(parent);
            }

            var local = grid.ToLocal(card.State.BoardHex);
            var target = new Vector3(local.x, local.y, 0f);

            // Kills any running move first, so repeated layouts don't stack tweens on the same
            // transform.
            view.transform.DOKill();
            if (view == snap)
            {
                view.transform.localPosition = target;
            }
            else
            {
                view.transform.DOLocalMove(target, moveDuration).SetEase(Ease.OutCubic);
            }
            // Cards in rows with a lower offset row get a higher order and draw above the rows
            // after them.
            view.SetBaseSorting(sortingLayer, baseSortingOrder + SortingFor(card.State.BoardHex, grid));
            view.SetZone(Zone.Board);
        }
    }

    public void PreviewPlacement(Vector3 worldPos, bool enemySide,
        IReadOnlyCollection<Hex> legalTiles)
    {
        _previewHex = WorldToHex(worldPos, enemySide);
        _hasPreview = true;
        // The hex is recorded even when it is not legal, so the Invalid highlight can show on it.
        _previewLegal = legalTiles.Contains(_previewHex);
        RenderPlacement(enemySide, legalTiles);
    }

    public bool TryConsumePlacement(out Hex hex)
    {
        // The out hex is always the last previewed hex. The result is true only if a preview
        // exists and was legal. The preview is cleared either way, so each drop can be consumed
        // only once.
        hex = _previewHex;
        var valid = _hasPreview && _previewLegal;
        ClearPreview();
        return valid;
    }

    public void ClearPreview()
    {
        _hasPreview = false;
        _previewLegal = false;
        ClearHighlights();
    }

    public bool TryGetColumn(Vector3 world, out int col)
    {
        var hex = WorldToHex(world, true);
        // The returned column is the axial Q, the same value HighlightColumn matches. The bounds
        // check instead uses the grid's own column index against its width.
        col = hex.Q;
        var offsetColumn = _enemyGrid.Column(hex);
        return offsetColumn >= 0 && offsetColumn < _enemyGrid.Width;
    }

    public void HighlightColumn(int col)
    {
        ClearHighlights();
        foreach (var hex in _enemyGrid.AllTiles())
        {
            if (hex.Q == col)
            {
                Highlight(true, hex, HexTileView.HighlightState.Aim);
            }
        }
    }

    private void RenderPlacement(bool enemySide, IReadOnlyCollection<Hex> legalTiles)
    {
        ClearHighlights();
        foreach (var hex in legalTiles)
        {
            // Legal tiles are marked first; the previewed tile is then overwritten with Hovered or
            // Invalid.
            Highlight(enemySide, hex, HexTileView.HighlightState.Valid);
        }

        // A preview outside the side's tiles gets no highlight, though legal tiles still do.
        if (_hasPreview && Tiles(enemySide).ContainsKey(_previewHex))
        {
            Highlight(enemySide, _previewHex,
                _previewLegal ? HexTileView.HighlightState.Hovered : HexTileView.HighlightState.Invalid);
        }
    }

    private void Highlight(bool enemySide, Hex hex, HexTileView.HighlightState state)
    {
        // Missing tiles are not recorded, so ClearHighlights never looks up hexes that were not
        // drawn.
        if (!Tiles(enemySide).TryGetValue(hex, out var tile))
        {
            return;
        }

        tile.SetHighlight(state);
        _highlighted.Add((enemySide, hex));
    }

    private void ClearHighlights()
    {
        foreach (var (enemySide, hex) in _highlighted)
        {
            if (Tiles(enemySide).TryGetValue(hex, out var tile))
            {
                tile.SetHighlight(HexTileView.HighlightState.None);
            }
        }

        _highlighted.Clear();
    }

    private int SortingFor(Hex hex, HexGrid grid)
    {
        var offset = HexGrid.AxialToOffset(hex);
        // Reverses the offset row. With Height 4, row 0 gives 3 and row 3 gives 0.
        return grid.Height - 1 - offset.y;
    }
}
