using System;
using Norvatia.DI;

/// <summary>
/// A run-scoped container for all state services shared by the pure-logic
/// commands. Commands hold no references to the whole state object: they declare
/// exactly which services they need. Commands that need the visual layer directly
/// go through separate bridges rather than this context.
/// </summary>
public sealed class CommandContext
{
    public LevelState State { get; }
    public CardService CardService { get; }
    public BoardService Board { get; }
    
    private readonly Action<IGameCommand> _push;
    /// <summary>
    /// The schedule callback takes the delay and the card the command is bound to.
    /// </summary>
    private readonly Action<IGameCommand, float, CardInstance> _schedule;

    public CommandContext(
        LevelState state,
        CardService cardService,
        BoardService board,
        Action<IGameCommand> push,
        Action<IGameCommand, float, CardInstance> schedule)
    {
        State = state;
        CardService = cardService;
        Board = board;

        _push = push;
        _schedule = schedule;
    }

    /// <summary>
    /// Queues a command for immediate execution in FIFO order.
    /// </summary>
    public void Push(IGameCommand cmd) => _push(cmd);

    /// <summary>
    /// Parks a command to run <paramref name="delaySeconds"/> from now, bound to
    /// <paramref name="target"/>: it silently no-ops if the target is replaced or a new
    /// definition is applied before time elapses.
    /// </summary>
    public void Schedule(IGameCommand cmd, float delaySeconds, CardInstance target)
        => _schedule(cmd, delaySeconds, target);
}
