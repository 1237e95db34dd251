/// <summary>
/// A level-owned ability with no source card, raised with the board's Self triggers.
/// </summary>
[System.Serializable]
public sealed class EnemyPassiveAbility : AbilityDefinition
{
    public SelfTrigger Trigger;
}
