/*
 * Builds the chapter list in the catalog's order, each item with its unlock state and a completion
 * mark, and opens the chosen chapter's level list.
 */
using System.Linq;
using Norvatia.DI;

namespace LostFaces.Presentation
{
    /// <summary>
    /// Lists the chapters in order with their locks; a chosen chapter opens its level list.
    /// </summary>
    public class ChapterSelectPresenter
    {
        [Inject] private ListSelectPresenter _listSelect;
        [Inject] private ChapterCatalog _chapterCatalog;
        [Inject] private ProgressionService _progression;
        [Inject] private GameState _gameState;
        [Inject] private LevelSelectPresenter _levelSelect;

        public void Open()
        {
            // A chapter with no final level never shows as completed. The selected id is looked up
            // again in the catalog.
            _listSelect.Open(new ListPopupRequest
            {
                Title = "Chapters",
                Items = _chapterCatalog.All.Select(c => new ListPopupItem(c.Id, c.DisplayName,
                    _progression.IsChapterUnlocked(c), c.FinalLevel != null && _gameState.IsLevelCompleted(c.FinalLevel.Id))).ToList(),
                OnSelected = id => _levelSelect.Open(_chapterCatalog.GetById(id))
            });
        }
    }
}
