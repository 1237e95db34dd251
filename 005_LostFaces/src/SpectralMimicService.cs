using System;
using R3;
using Norvatia.DI;

/// <summary>
/// run-scoped service. Keeps every spectral image card on the hand in
/// sync with whichever <b>non-spectral</b> character was most recently played.
/// </summary>
public sealed class SpectralMimicService : IDisposable
{
    [Inject] private CommandExecutor _commandExecutor;
    [Inject] private LevelState _levelState;

    private readonly CompositeDisposable _disposables = new();

    [Inject]
    private void Initialize()
    {
        // Subscribe only to emitted command.
        // Only emitted when a hand card is actually played.
        _commandExecutor.Commands<SetLastCharacterCommand>().Subscribe(_ => OnCharacterPlayed()).AddTo(_disposables);
    }

    private void OnCharacterPlayed()
    {
        CardDefinition lastCharacter = _levelState.LastCharacterPlayed;
        // Nothing is done until some character has been played.
        if (lastCharacter == null) return;

        foreach (CardInstance card in _levelState.Hand)
        {
            // Cards already showing the last character are skipped, so replaying the same
            // character queues no transforms.
            if (card.State.IsSpectral && card.Definition != lastCharacter)
            {
                // Push into the existing queue. Any further triggers the plays
                // may queue will drain after this command in FIFO order.
                _commandExecutor.EnqueueCommand(new TransformDefinitionOnlyCommand(card, lastCharacter));
            }
        }
    }

    public void Dispose()
    {
        _disposables.Dispose();
    }
}
