/*
 * Decides which chapters and levels are open. Free mode opens everything. Otherwise a chapter
 * opens when the previous chapter's final level is completed, and the first chapter or one missing
 * from the catalog is always open. A level needs its chapter open and, in linear chapters, the
 * previous level completed. A level in no chapter is open.
 */
using Norvatia.DI;

namespace LostFaces.Domain;

public class ProgressionService
{
    [Inject]
    private ChapterCatalog _chapterCatalog;

    [Inject]
    private GameState _gameState;

    public bool IsChapterUnlocked(ChapterDefinition chapter)
    {
        if (_gameState.FreeMode)
            return true;
        var index = _chapterCatalog.All.IndexOf(chapter);
        if (index <= 0)
            return true;
        var prev = _chapterCatalog.All[index - 1];
        return prev.FinalLevel != null && _gameState.IsLevelCompleted(prev.FinalLevel.Id);
    }

    public bool IsLevelUnlocked(LevelDefinition level)
    {
        if (_gameState.FreeMode)
            return true;
        var chapter = _chapterCatalog.GetChapterOf(level);
        if (chapter == null)
            return true;
        if (!IsChapterUnlocked(chapter))
            return false;
        if (!chapter.IsLinear)
            return true;
        var levelIndex = chapter.Levels.IndexOf(level);
        return levelIndex <= 0 || _gameState.IsLevelCompleted(chapter.Levels[levelIndex - 1].Id);
    }
}
