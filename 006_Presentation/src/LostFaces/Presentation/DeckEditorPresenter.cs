using System;
using System.Linq;
using Norvatia.DI;
using R3;

namespace LostFaces.Presentation
{
    /// <summary>
    /// Edits the selected deck: a palette card clicked is added, a deck card clicked is removed, and
    /// every change is saved in the active profile.
    /// </summary>
    public class DeckEditorPresenter : IDisposable
    {
        [Inject] private DeckEditorPopup _popup;
        [Inject] private PlayerDeckRepository _decks;

        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        [Inject]
        public void Initialize()
        {
            _popup.OnPaletteCardClicked.Subscribe(i => Change(d => d.CardIds.Add(_decks.Collection[i].Id))).AddTo(_disposables);
            _popup.OnDeckCardClicked.Subscribe(i => Change(d => d.CardIds.RemoveAt(i))).AddTo(_disposables);
            _popup.OnCloseClicked.Subscribe(_ => _popup.Close()).AddTo(_disposables);
        }

        public void Open()
        {
            _popup.ShowPalette(_decks.Collection);
            ShowDeck();
            _popup.Open();
        }

        private void Change(Action<PlayerDeck> edit)
        {
            edit(_decks.Selected);
            _decks.Save();
            ShowDeck();
        }

        private void ShowDeck() => _popup.ShowDeck(_decks.Cards(_decks.Selected).ToList());

        public void Dispose() => _disposables.Dispose();
    }
}
