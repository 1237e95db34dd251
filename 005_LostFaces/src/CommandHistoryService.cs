/*
 * Records each executed command with the executor's CurrentDepth at that moment. When the executor
 * signals a finished run, it logs the batch as numbered lines indented two spaces per depth level,
 * or, outside debug builds, discards it. Subscriptions are made in Initialize and released in
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using R3;
using Norvatia.DI;
using Norvatia.Logging;
using UnityEngine;
using Logger = Norvatia.Logging.Logger;

/// <summary>
/// run-scoped service. Subscribes to the command executor, collects
/// every executed command (with its chain depth) and, in debug builds,
/// logs each finished batch as a summary.
/// </summary>
public sealed class CommandHistoryService : IDisposable
{
    [Inject] private CommandExecutor _commandExecutor;
    [Inject] private BuildConfig _buildConfig;

    private readonly List<(IGameCommand command, int depth)> _currentBatchCommands = new();
    private readonly CompositeDisposable _disposables = new();
    
    [Inject]
    public void Initialize()
    {
        _commandExecutor.OnCommandExecuted
                        .Subscribe(OnCommandExecuted)
                        .AddTo(_disposables);
        
        _commandExecutor.OnExecutionFinished
                        .Subscribe(_ => LogBatchSummary())
                        .AddTo(_disposables);
    }

    public void Dispose()
    {
        _disposables.Dispose();
    }

    private void OnCommandExecuted(IGameCommand command)
    {
        _currentBatchCommands.Add((command, _commandExecutor.CurrentDepth));
    }

    private void LogBatchSummary()
    {
        if (!_buildConfig.IsDebug || _currentBatchCommands.Count == 0)
        {
            // Clearing on this path too stops the list from growing across batches in non-debug
            // builds.
            _currentBatchCommands.Clear();
            return;
        }

        // Example: the third command at depth 2 becomes "003: " followed by four spaces and its
        // ToString text.
        var lines = _currentBatchCommands.Select((c, i) =>
            $"{i+1:000}: {new string(' ', c.depth * 2)}{c.command}");

        Logger.LogInfo($"Command batch ({_currentBatchCommands.Count} commands):\n" + string.Join("\n", lines));
        _currentBatchCommands.Clear();
    }
}
