/*
 * Asset holding one chapter's identity, sort Order, level list, linearity flag and final level;
 * ChapterCatalog sorts chapters by Order and searches their Id and Levels.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Chapter Definition")]
public class ChapterDefinition : ScriptableObject
{
    [SerializeField] public string Id;
    [SerializeField] public string DisplayName;
    [SerializeField] public int Order;
    [SerializeField] public List<LevelDefinition> Levels = new();
    [SerializeField] public bool IsLinear;
    [SerializeField] public LevelDefinition FinalLevel;
}
