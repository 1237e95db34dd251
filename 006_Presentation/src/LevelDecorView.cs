/*
 * Spawns the level's decor prefab under this object and collects its seal flame views. In the
 * editor, it draws gizmo outlines of both board grids from a preview level and config. Each grid
 * is shifted by its own offset so the outlines line up with the scene.
 */
using UnityEngine;

public class LevelDecorView : MonoBehaviour
{
    [Header("Editor board preview")] [SerializeField]
    private Vector3 allyBoardOffset = new Vector3(0f, -0.37f, 0f);

    [SerializeField] private Vector3 enemyBoardOffset = new Vector3(0f, 1.84f, 0f);
    [SerializeField] private Color previewColor = new Color(0f, 1f, 0.3f, 1f);
    [SerializeField] private GameConfig previewConfig;
    [SerializeField] private LevelDefinition previewLevel;
    private GameObject _decor;
    public SealFlameView[] SealFlames { get; private set; }

    public void Setup(LevelDefinition level)
    {
        // The previous decor is destroyed first, so repeated Setup calls keep only one instance.
        if (_decor != null)
        {
            Destroy(_decor);
        }

        _decor = Instantiate(level.Decor, transform);
        // Searches only the new instance and includes inactive children, so flames that start
        // disabled are still found.
        SealFlames = _decor.GetComponentsInChildren<SealFlameView>(true);
    }

    private void OnDrawGizmos()
    {
        // Without both preview assets, nothing is drawn.
        if (previewConfig == null || previewLevel == null)
        {
            return;
        }

        Gizmos.color = previewColor;
        DrawGrid(new HexGrid(previewLevel.AllyColumns, previewConfig.HexSize, 0), allyBoardOffset);
        DrawGrid(new HexGrid(previewLevel.EnemyColumns, previewConfig.HexSize, 0), enemyBoardOffset);
    }

    private void DrawGrid(HexGrid grid, Vector3 offset)
    {
        foreach (var hex in grid.AllTiles())
        {
            var c = grid.Layout.Corners(hex);
            for (var i = 0; i < 6; i++)
            {
                // Joins each corner to the next, and the modulo joins corner 5 back to corner 0 to
                // close the hexagon. The offset is added in local space before TransformPoint, so
                // the outlines move with this object's transform.
                Vector2 a = c[i], b = c[(i + 1) % 6];
                Gizmos.DrawLine(
                    transform.TransformPoint(offset + new Vector3(a.x, a.y, 0f)),
                    transform.TransformPoint(offset + new Vector3(b.x, b.y, 0f)));
            }
        }
    }
}
