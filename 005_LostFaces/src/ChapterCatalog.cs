/*
 * Loads every ChapterDefinition asset from the Resources "Chapters" folder when constructed and
 * keeps them sorted by Order. Lookups scan that sorted list and return the first match, or null
 * when nothing matches.
 */
using System.Collections.Generic;
using System.Linq;
using Norvatia.Logging;
using UnityEngine;
using Logger = Norvatia.Logging.Logger;

public class ChapterCatalog
{
    public List<ChapterDefinition> All { get; } = new List<ChapterDefinition>();

    public ChapterCatalog()
    {
        ChapterDefinition[] chapters = Resources.LoadAll<ChapterDefinition>("Chapters");
        All.AddRange(chapters.OrderBy(c => c.Order));
        Logger.LogInfo($"ChapterCatalog - loaded {All.Count} chapters.");
    }

    public ChapterDefinition GetChapterOf(LevelDefinition level)
    {
        // If a level sits in several chapters, the one with the lowest Order wins.
        return All.FirstOrDefault(c => c.Levels.Contains(level));
    }

    public ChapterDefinition GetById(string id)
    {
        return All.FirstOrDefault(c => c.Id == id);
    }
}
