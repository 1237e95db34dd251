/*
 * Runs game commands from one queue: EnqueueCommand appends at depth 0 and calls ProcessAll only
 * when no processing is under way, so commands enqueued mid-run wait in the queue instead of
 * recursing. Listeners observe the start and execution of each command and the end of a run, and
 * read CurrentDepth to know the chain depth of the command being reported.
 */
using R3;
using Norvatia.DI;
using UnityEngine;
using Logger = Norvatia.Logging.Logger;

public sealed partial class CommandExecutor : MonoBehaviour
{
    public Observable<IGameCommand> OnCommandStart => _onCommandStart;
    public Observable<IGameCommand> OnCommandExecuted => _onCommandExecuted;
    public Observable<Unit> OnExecutionFinished => _onExecutionFinished;
    
    public int CurrentDepth => _currentDepth;
    
    [Inject] private LevelState _state;
    [Inject] private CardService _cardService;
    [Inject] private BoardService _boardService;
    [Inject] private ScheduledCommandService _scheduler;
    
    private readonly Subject<IGameCommand> _onCommandStart = new();
    private readonly Subject<IGameCommand> _onCommandExecuted = new();
    private readonly Subject<Unit> _onExecutionFinished = new();

    private bool _isProcessing;
    private int _currentDepth;
    
    // Chain depth of each queued command, parallel to _commands.
    private readonly System.Collections.Generic.LinkedList<IGameCommand> _commands = new();
    /// <summary>
    /// Keyed by command instance, so the same instance enqueued twice shares one depth entry.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<IGameCommand, int> _depths = new();

    private readonly System.Collections.Generic.List<IGameCommand> _pushed = new();

    public void EnqueueCommand(IGameCommand cmd)
    {
        _commands.AddLast(cmd);
        _depths[cmd] = 0;

        if (!_isProcessing)
            ProcessAll();
    }
    
    /// <summary>
    /// Empties the queue and its depth map together so no depth is left behind for a command that
    /// is no longer queued.
    /// </summary>
    public void Clear()
    {
        _commands.Clear();
        _depths.Clear();
    }

    /// <summary>
    /// Fires <paramref name="cmd"/> on <see cref="OnCommandExecuted"/> without running it.
    /// </summary>
    public void RaiseEvent(IGameCommand cmd)
    {
        // Lets a command reach subscribers, including Commands<T> filters and the history log,
        // without Execute being called.
        _onCommandExecuted.OnNext(cmd);
    }
}

public static class CommandExecutorExtensions
{
    /// <summary>
    /// Subscribes to commands executed.
    /// </summary>
    public static Observable<T> Commands<T>(this CommandExecutor executor) where T : IGameCommand
    {
        // Filters by runtime type, so subscribers also receive commands of types derived from T.
        return executor.OnCommandExecuted.OfType<IGameCommand, T>();
    }
}
