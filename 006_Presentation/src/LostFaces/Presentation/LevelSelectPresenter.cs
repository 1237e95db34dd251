/*
 * Opens the shared list popup with the levels of one chapter and passes a chosen level on to the
 * pre-level popup. The chapter is remembered so that closing the pre-level popup reopens the same
 * list. Each opening rebuilds the items, so the unlock and completion flags are read again at that
 * moment.
 */
using System;
using System.Collections.Generic;
using R3;
using Norvatia.DI;
using UnityEngine;

namespace LostFaces.Presentation
{
    public class LevelSelectPresenter : IDisposable
    {
        [Inject] private ListSelectPresenter _listSelect;
        [Inject] private LevelCatalog _levelCatalog;
        [Inject] private ProgressionService _progression;
        [Inject] private GameState _gameState;
        [Inject] private PreLevelPopup _preLevelPopup; 
        [Inject] private PreLevelPresenter _preLevelPresenter;
        
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private ChapterDefinition _currentChapter;

        [Inject]
        public void Initialize()
        {
            // This subscription lives until Dispose; Reopen does nothing before the first Open has
            // set a chapter.
            _preLevelPopup.OnCloseClicked.Subscribe(_ => Reopen()).AddTo(_disposables);
        }

        public void Open(ChapterDefinition chapter)
        {
            _currentChapter = chapter;
            var request = new ListPopupRequest
            {
                Title = chapter.DisplayName,
                Items = BuildItems(chapter),
                OnSelected = Select
            };
            _listSelect.Open(request);
        }

        private void Reopen()
        {
            if (_currentChapter != null) Open(_currentChapter);
        }

        private List<ListPopupItem> BuildItems(ChapterDefinition chapter)
        {
            var items = new List<ListPopupItem>();
            foreach (var level in chapter.Levels)
            {
                // Rows follow the chapter's level order; locked levels are still listed, marked
                // through the unlocked argument.
                items.Add(CreateItem(level, _progression.IsLevelUnlocked(level)));
            }
            return items;
        }
        
        private ListPopupItem CreateItem(LevelDefinition level, bool unlocked)
        {
            return new ListPopupItem(level.Id, level.DisplayName, unlocked, _gameState.IsLevelCompleted(level.Id));
        }

        private void Select(string levelId)
        {
            // The list reports only the level id, so the definition is looked up again in the
            // catalog.
            var level = _levelCatalog.GetLevelById(levelId);
            _preLevelPresenter.Open(level);
        }

        public void Dispose() => _disposables.Dispose();
    }
}
