/*
 * Moves a card to the graveyard, hand or board through the game state's zone helpers, and raises
 * OnAddedToHand only when the hand accepts the card. Any other zone throws.
 */
using System;


public class CardMoveCommand : IGameCommand
{
    public CardInstance Target { get; }
    public Zone ToZone { get; }

    /// <summary>
    /// The default -1 is passed to AddToHand as is, and only the Hand case reads it.
    /// </summary>
    public int InsertIndex { get; }

    public CardMoveCommand(CardInstance target, Zone toZone, int insertIndex = -1)
    {
        Target = target;
        ToZone = toZone;
        InsertIndex = insertIndex;
    }

    public void Execute(CommandContext ctx)
    {
        var s = ctx.State;
        switch (ToZone)
        {
            case Zone.Graveyard:
                // The card is removed from both board and hand before it is added, so the move
                // works from either zone.
                s.RemoveFromBoard(Target);
                s.RemoveFromHand(Target);
                s.AddToGraveyard(Target);
                break;
            case Zone.Hand:
                // AddToHand returns false when it refuses the card, and then no trigger fires.
                if (s.AddToHand(Target, InsertIndex))
                    ctx.Push(new RaiseCardSelfTriggerCommand(Target, SelfTrigger.OnAddedToHand));
                break;
            case Zone.Board:
                s.RemoveFromHand(Target);
                s.AddToBoard(Target);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    public override string ToString() => $"{GetType().Name} {Target.Definition.DisplayName} {ToZone}";
}
