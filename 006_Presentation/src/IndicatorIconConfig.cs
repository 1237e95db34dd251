/*
 * Maps each indicator type to a sprite through a serialized list set up as an asset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Indicator Icon Config")]
public class IndicatorIconConfig : ScriptableObject
{
    [Serializable]
    public struct Entry
    {
        public IndicatorIconType Type;
        public Sprite Icon;
    }

    [SerializeField] private List<Entry> entries = new();

    /// <summary>
    /// Scans entries in order and returns the first match, so a duplicate type uses its earliest
    /// entry. A type with no entry yields null.
    /// </summary>
    public Sprite GetIcon(IndicatorIconType type)
    {
        foreach (var entry in entries)
        {
            if (entry.Type == type)
            {
                return entry.Icon;
            }
        }

        return null;
    }
}
