using System.Linq;
using Cysharp.Threading.Tasks;
using Norvatia.DI;
using R3;

namespace LostFaces.Presentation
{
    /// <summary>
    /// Lists the player's decks for a level; the chosen deck is selected and the level started with
    /// it, and dismissing the list is reported.
    /// </summary>
    public class DeckSelectPresenter
    {
        [Inject] private ListSelectPresenter _listSelect;
        [Inject] private PlayerDeckRepository _decks;
        [Inject] private GameTransitions _gameTransitions;
        [Inject] private GameConfig _gameConfig;

        private readonly Subject<Unit> _onDismissed = new Subject<Unit>();
        public Observable<Unit> OnDismissed => _onDismissed;

        public void Open(LevelDefinition level)
        {
            _listSelect.Open(new ListPopupRequest
            {
                Title = "Choose a deck",
                Items = _decks.Decks.Select((d, i) => new ListPopupItem(i.ToString(), d.Name, highlighted: d == _decks.Selected)).ToList(),
                OnSelected = id => Play(level, int.Parse(id)),
                OnDismissed = () => _onDismissed.OnNext(Unit.Default)
            });
        }

        private void Play(LevelDefinition level, int index)
        {
            // GameFlowService builds the level's deck from the selected one.
            _decks.Select(_decks.Decks[index]);
            _gameTransitions.StartLevelAsync(level, isTutorial: level == _gameConfig.TutorialLevel).Forget();
        }
    }
}
