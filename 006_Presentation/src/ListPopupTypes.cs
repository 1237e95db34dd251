/*
 * Defines what a list popup needs: immutable item rows with display flags, and a request holding a
 * title, the items and callbacks that receive item ids.
 */
using System.Collections.Generic;

public readonly struct ListPopupItem
{
    public readonly string Id;
    public readonly string Label;
    public readonly bool Enabled;
    public readonly bool Marked;
    public readonly bool Highlighted;
    public readonly bool Deletable;

    public ListPopupItem(string id, string label, bool enabled = true, bool marked = false,
                         bool highlighted = false, bool deletable = false)
    {
        Id = id;
        Label = label;
        Enabled = enabled;
        Marked = marked;
        Highlighted = highlighted;
        Deletable = deletable;
    }
}

public class ListPopupRequest
{
    public string Title;
    public IReadOnlyList<ListPopupItem> Items;
    public System.Action<string> OnSelected;
    public System.Action<string> OnDeleted;
    /// <summary>
    /// When this is null, the presenter hides the create button.
    /// </summary>
    public System.Action OnCreate;
    public System.Action OnDismissed;
}
