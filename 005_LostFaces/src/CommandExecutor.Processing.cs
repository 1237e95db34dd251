using System;
using R3;
using Logger = Norvatia.Logging.Logger;

public sealed partial class CommandExecutor
{
    /// <summary>
    /// Runs the queue to the end. The commands a command pushes run right after it, in push order
    /// and one level deeper, before the commands queued earlier; a command that throws is logged
    /// and the batch goes on.
    /// </summary>
    private void ProcessAll()
    {
        _isProcessing = true;
        while (_commands.Count > 0)
        {
            var cmd = _commands.First.Value;
            _commands.RemoveFirst();
            _depths.Remove(cmd, out _currentDepth);
            _onCommandStart.OnNext(cmd);

            _pushed.Clear();
            var context = new CommandContext(_state, _cardService, _boardService, _pushed.Add,
                (c, delay, target) => _scheduler.Schedule(c, delay, target));
            try
            {
                cmd.Execute(context);
            }
            catch (Exception e)
            {
                Logger.LogError($"{cmd.GetType().Name} failed: {e}");
            }

            for (var i = _pushed.Count - 1; i >= 0; i--)
            {
                _commands.AddFirst(_pushed[i]);
                _depths[_pushed[i]] = _currentDepth + 1;
            }
            _pushed.Clear();
            _onCommandExecuted.OnNext(cmd);
        }

        _isProcessing = false;
        _onExecutionFinished.OnNext(Unit.Default);
    }
}
