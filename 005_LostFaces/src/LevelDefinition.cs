/*
 * Asset describing one level: corruption limits, enemy card, board columns, reward, win condition,
 * and enemy spawn lists and passives. CombatTickService reads the hero draw interval and the Sbire
 * pool and interval. LevelCatalog and ChapterCatalog locate levels by Id or reference.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Level Definition")]
public class LevelDefinition : ScriptableObject
{
    [SerializeField] public string Id;
    [SerializeField] public string DisplayName;
    [SerializeField][TextArea] public string GoalText;
    
    [SerializeField] public float MaxCorruption;
    [SerializeField] public float InitialCorruption;
    
    [SerializeField] public GameObject Decor;
    
    [SerializeField] public CardDefinition Enemy;
    [SerializeField] public float HeroDrawIntervalSeconds;
    [SerializeField] public BoardColumn[] AllyColumns;
    [SerializeField] public BoardColumn[] EnemyColumns;
    [SerializeField] public CardDefinition RewardCard;
    
    /// <summary>
    /// SerializeReference lets this field hold any WinCondition subclass instance, chosen per
    /// level.
    /// </summary>
    [SerializeReference] public WinCondition WinCondition;

    [SerializeField] public List<CardDefinition> StartingMinions = new();
    [SerializeField] public List<CardDefinition> Sbires = new();
    /// <summary>
    /// Zero or less turns off timed Sbire summons in CombatTickService.
    /// </summary>
    [SerializeField] public float SbireSummonIntervalSeconds = 10f;
    [SerializeField] public List<EnemyPassiveAbility> PassiveAbilities = new();
    [SerializeField] public List<CardDefinition> ConnectedCards = new();
}
