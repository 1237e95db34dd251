using UnityEngine;

/// <summary>
/// Global tuning, loaded once as an asset.
/// </summary>
[CreateAssetMenu(menuName = "Game Config")]
public class GameConfig : ScriptableObject
{
    [SerializeField] public bool ShowSplashScreen;
    [SerializeField] public LevelDefinition FirstLevel;
    [SerializeField] public LevelDefinition TutorialLevel;
    [SerializeField] public TutorialDialogue TutorialDialogue;

    [SerializeField] public int InitialMaxMana = 10;
    /// <summary>
    /// Seconds per mana point; must not be 0.
    /// </summary>
    [SerializeField] public float ManaRegenSpeed = 1f;

    /// <summary>
    /// Cards offered by the mulligan.
    /// </summary>
    [SerializeField] public int HandSize = 3;
    /// <summary>
    /// 0 or less means no limit.
    /// </summary>
    [SerializeField] public int MaxHandSize = 10;

    [SerializeField] public float HexSize = 1f;

    [SerializeField] public float ProjectileTravelSeconds = 0.5f;
    [SerializeField] public float MultiProjectileStaggerSeconds = 0.1f;

    /// <summary>
    /// 0 or less turns the corruption tick off.
    /// </summary>
    [SerializeField] public float CorruptionTickIntervalSeconds = 5f;
    [SerializeField] public float CorruptionTickAmount = 10f;
}
