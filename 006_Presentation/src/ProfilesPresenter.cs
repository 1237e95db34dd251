/*
 * Manages save profiles: it picks one at boot and backs the profile list popup with select, create
 * and delete actions. Every switch goes through Apply, which sets the active profile and reloads
 * the save and deck data, but does nothing when that name is already active. Selecting or creating
 * moves to the Menu scene only when Apply reports a change.
 */
using System.Linq;
using Cysharp.Threading.Tasks;

public class ProfilesPresenter
{
    [Norvatia.DI.Inject] private ListSelectPresenter _listSelect;
    [Norvatia.DI.Inject] private SaveProfileService _profiles;
    [Norvatia.DI.Inject] private LocalSaveService _saveService;
    [Norvatia.DI.Inject] private PlayerDeckRepository _deckRepository;
    [Norvatia.DI.Inject] private DisplayTextPresenter _displayTextPresenter;
    [Norvatia.DI.Inject] private SceneFlowService _sceneFlow;

    public void RunBootChoice()
    {
        // Free-testing mode uses a profile named Tester and skips the progression profiles.
        if (TESTER_MODE.Value == TesterMode.FreeTesting)
        {
            Apply("Tester");
            return;
        }

        EnterProgression();
    }

    public void Open()
    {
        _listSelect.Open(new ListPopupRequest
        {
            Title = "Profiles",
            Items = BuildItems(),
            OnSelected = Select,
            OnDeleted = ConfirmDelete,
            OnCreate = Create,
        });
    }

    private void EnterProgression()
    {
        // Makes sure at least one profile exists before the last progression profile is applied.
        if (_profiles.Profiles.Count == 0)
        {
            CreateNumberedProfile();
        }
        Apply(_profiles.LastProgressionProfile);
    }

    private System.Collections.Generic.List<ListPopupItem> BuildItems()
    {
        return _profiles.Profiles
            .Select(name => new ListPopupItem(
                id: name,
                label: name,
                enabled: true,
                highlighted: _profiles.ActiveProfile == name,
                deletable: true))
            .ToList();
    }

    private void Select(string name)
    {
        if (Apply(name))
        {
            _sceneFlow.TransitionAsync("Menu").Forget();
        }
    }

    private bool Apply(string name)
    {
        // Returning false lets callers skip both the reload and the scene change when nothing
        // changed.
        if (name == _profiles.ActiveProfile)
        {
            return false;
        }
        _profiles.SetActive(name);
        ReloadProfileState();
        return true;
    }

    private void ReloadProfileState()
    {
        _saveService.ReloadActiveProfile();
        _deckRepository.Reload();
    }

    private void Create()
    {
        var created = CreateNumberedProfile();
        if (Apply(created))
        {
            _sceneFlow.TransitionAsync("Menu").Forget();
            return;
        }
        // With no change, the open list is rebuilt so the new profile appears.
        _listSelect.Refresh(BuildItems());
    }

    private string CreateNumberedProfile()
    {
        var n = 1;
        // Tries Profile 1, Profile 2 and so on until CreateProfile accepts a name; if it rejects
        // Profile 1 and Profile 2, the result is Profile 3.
        while (!_profiles.CreateProfile("Profile " + n))
        {
            n++;
        }
        return "Profile " + n;
    }

    private void ConfirmDelete(string name)
    {
        _displayTextPresenter.OpenConfirmation(
            $"Delete profile '{name}'?",
            () =>
            {
                // Captured before deletion, because it decides whether another profile must be
                // applied afterward.
                var wasActive = _profiles.ActiveProfile == name;
                _profiles.DeleteProfile(name);
                // Deleting the last profile at once creates a numbered replacement, so the list is
                // not left empty.
                if (_profiles.Profiles.Count == 0)
                {
                    CreateNumberedProfile();
                }
                if (wasActive)
                {
                    Apply(_profiles.LastProgressionProfile);
                    _sceneFlow.TransitionAsync("Menu").Forget();
                }
                // A delete leaves the list popup open, so it is filled again with the remaining
                // profiles.
                _listSelect.Refresh(BuildItems());
            });
    }
}
