/*
 * Settings popup that reports each open and close through OnOpenChanged and builds a button for
 * every action added to it.
 */
using R3;
using UnityEngine;

public class LevelSettingsPopup : PopupExtension
{
    [SerializeField] private RectTransform buttonsRoot;
    [SerializeField] private CustomButton buttonPrefab;

    private readonly Subject<bool> _onOpenChanged = new();

    public Observable<bool> OnOpenChanged => _onOpenChanged;

    public override void Open()
    {
        base.Open();
        // The event is raised after the base call, so listeners see the popup already opened or
        // closed.
        _onOpenChanged.OnNext(true);
    }

    public override void Close()
    {
        base.Close();
        _onOpenChanged.OnNext(false);
    }

    public Observable<Unit> AddAction(string label)
    {
        // Each call creates a new button, so adding one label twice gives two buttons.
        var button = Instantiate(buttonPrefab, buttonsRoot);
        button.SetText(label);
        return button.OnClickObservable;
    }

    private void OnDestroy()
    {
        _onOpenChanged.Dispose();
    }
}
