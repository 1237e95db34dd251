/*
 * Connects the single list popup to one ListPopupRequest at a time and routes popup events to that
 * request's callbacks. Open stores the request and fills the popup. Selecting, creating or
 * dismissing closes the popup and ends the request, while deleting leaves both open.
 */
using Norvatia.DI;
using R3;

public class ListSelectPresenter : System.IDisposable
{
    private readonly CompositeDisposable _disposables = new();

    [Inject] private ListSelectPopup _popup;

    private ListPopupRequest _request;

    [Inject]
    public void Initialize()
    {
        _popup.OnItemSelected .Subscribe(Select) .AddTo(_disposables);
        _popup.OnItemDeleted  .Subscribe(Delete) .AddTo(_disposables);
        _popup.OnCreateClicked.Subscribe(_ => Create()) .AddTo(_disposables);
        _popup.OnCloseClicked .Subscribe(_ => Dismiss()).AddTo(_disposables);
    }

    public void Dispose()
    {
        _disposables.Dispose();
    }

    public void Open(ListPopupRequest request)
    {
        _request = request;
        _popup.SetTitle(request.Title);
        // The create button is shown only when the request supplies OnCreate.
        _popup.SetCreateVisible(request.OnCreate != null);
        _popup.Populate(request.Items);
        _popup.Open();
    }

    public void Refresh(System.Collections.Generic.IReadOnlyList<ListPopupItem> items)
    {
        // The current request is kept, so later clicks still go to its callbacks.
        _popup.Populate(items);
    }

    private void Select(string id)
    {
        // The request is cleared before closing and invoking, so a callback that calls Open again
        // keeps its new request.
        var request = _request;
        _request = null;
        _popup.Close();
        request?.OnSelected?.Invoke(id);
    }

    private void Delete(string id)
    {
        _request?.OnDeleted?.Invoke(id);
    }

    private void Create()
    {
        var request = _request;
        _request = null;
        _popup.Close();
        request?.OnCreate?.Invoke();
    }

    private void Dismiss()
    {
        var request = _request;
        _request = null;
        _popup.Close();
        request?.OnDismissed?.Invoke();
    }
}
