/*
 * Loads every LevelDefinition asset from the Resources "Levels" folder when constructed, keeping
 * load order, and looks levels up by Id.
 */
using System.Collections.Generic;
using System.Linq;
using Norvatia.Logging;
using UnityEngine;
using Logger = Norvatia.Logging.Logger;

public class LevelCatalog
{
    public List<LevelDefinition> All { get; } = new List<LevelDefinition>();

    public LevelCatalog()
    {
        LoadLevels();
    }

    private void LoadLevels()
    {
        LevelDefinition[] levels = Resources.LoadAll<LevelDefinition>("Levels");
        All.AddRange(levels);
        
        Logger.LogInfo($"LevelCatalog - loaded {All.Count} levels.");
    }
    
    public LevelDefinition GetLevelById(string id)
    {
        LevelDefinition level = All.FirstOrDefault(l => l.Id == id);
        // A miss returns null. The error is logged only for a non-empty id, so null or empty
        // lookups fail quietly.
        if (level == null && !string.IsNullOrEmpty(id))
        {
            Logger.LogError($"Failed to find level with id: {id}");
        }
        return level;
    }
}
