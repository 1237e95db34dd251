/*
 * Creates new instances of one card definition, optionally copying an existing card's state, and
 * places each on a spawn tile the board chooses. Every card placed is recorded in Summoned and
 * gets OnSummoned plus the reactive OnOtherCardSummoned trigger.
 */
using System.Collections.Generic;


public class CardSummonCommand : IGameCommand
{
    public CardDefinition CardDefinition { get; }
    public CardState CopyStateFrom { get; }
    public readonly List<CardInstance> Summoned = new();
    /// <summary>
    /// One summon is tried for each entry in this list.
    /// </summary>
    public IReadOnlyList<int> Indices { get; }

    public CardSummonCommand(CardDefinition cardDefinition, IReadOnlyList<int> indices, CardState copyStateFrom = null)
    {
        CardDefinition = cardDefinition;
        Indices = indices;
        CopyStateFrom = copyStateFrom;
    }

    public void Execute(CommandContext ctx)
    {
        // A null definition or index list makes the command do nothing.
        if (CardDefinition == null || Indices == null) return;
        for (var i = 0; i < Indices.Count; ++i)
        {
            var instance = CardFactory.CreateInstance(CardDefinition, CopyStateFrom);
            // When no tile is found the new instance is dropped, so Summoned can end up shorter
            // than Indices.
            if (ctx.Board.TryChooseSpawnTile(instance, out var hex))
            {
                ctx.State.AddToBoard(instance);
                ctx.Board.SetBoardPosition(instance, hex);
                Summoned.Add(instance);
                ctx.Push(new RaiseCardSelfTriggerCommand(instance, SelfTrigger.OnSummoned));
                ctx.Push(new RaiseReactiveTriggerCommand(ReactiveTrigger.OnOtherCardSummoned, instance));
            }
        }
    }

    public override string ToString() => $"{GetType().Name} of {Summoned.Count} {CardDefinition?.DisplayName}";
}
