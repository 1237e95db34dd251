/*
 * Shows a titled list of selectable cells with optional create and close buttons, and turns each
 * cell's clicks into item-id events. Populate replaces every existing cell with one new cell per
 * item, so calling it again refreshes the list in place; an empty list leaves no cells.
 */
using System.Collections.Generic;
using R3;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ListSelectPopup : PopupExtension
{
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private RectTransform cellsRoot;
    [SerializeField] private ListSelectCell cellPrefab;
    [SerializeField] private CustomButton createButton;
    [SerializeField] private CustomButton closeButton;

    private readonly List<ListSelectCell> _cells = new();
    private readonly Subject<string> _onItemSelected = new();
    private readonly Subject<string> _onItemDeleted = new();

    public Observable<string> OnItemSelected => _onItemSelected;
    public Observable<string> OnItemDeleted => _onItemDeleted;
    public Observable<Unit> OnCreateClicked => createButton.OnClickObservable;
    public Observable<Unit> OnCloseClicked => closeButton.OnClickObservable;

    public void SetTitle(string title)
    {
        titleText.text = title;
    }

    public void SetCreateVisible(bool visible)
    {
        createButton.gameObject.SetActive(visible);
    }

    public void Populate(IReadOnlyList<ListPopupItem> items)
    {
        foreach (var cell in _cells)
        {
            // A cell may already be destroyed, and Unity's null check catches that case.
            if (cell != null)
            {
                Destroy(cell.gameObject);
            }
        }
        _cells.Clear();

        foreach (var item in items)
        {
            var cell = Instantiate(cellPrefab, cellsRoot);
            cell.Bind(item);
            // The subscriptions are tied to the cell, so destroying it in a later Populate ends
            // them; cell.Id is read when the click happens.
            cell.OnClicked.Subscribe(_ => _onItemSelected.OnNext(cell.Id)).AddTo(cell);
            cell.OnDeleteClicked.Subscribe(_ => _onItemDeleted.OnNext(cell.Id)).AddTo(cell);
            _cells.Add(cell);
        }
    }
}
