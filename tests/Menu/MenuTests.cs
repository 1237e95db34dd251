/*
 * Menu tests boot the whole app with Boot, click objects by name through Program.Run, and read the
 * text dump from Program.Screen. Get pulls services from the BootstrapInstaller's container, so a
 * test can change GameState or the selected deck before it clicks. Boot returns only once the Menu
 * scene is valid and the splash is gone. Booting again with the same save folder acts as a
 * restart, and the continue and deck-editor tests use that to check what was kept on disk.
 */
using System.Linq;
using Cysharp.Threading.Tasks;
using LostFaces.Domain;
using LostFaces.Infrastructure;
using LostFaces.Presentation;
using Norvatia.DI.Extensions;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[Collection("Engine")]
public class MenuTests
{
    // The host's scenes, "App" loaded: BootstrapInstaller builds the boot container, then the "Menu" scene's
    // MenuSceneInstaller on it; the splash is destroyed once the menu is up. A save folder given twice is a restart.
    static string Boot(string save = null)
    {
        Engine.Reset();
        if (save != null) Engine.PersistentDataPath = save;
        Program.DefineScenes();
        SceneManager.LoadSceneAsync("App", LoadSceneMode.Single);
        Assert.True(Engine.RunUntil(() => SceneManager.GetSceneByName("Menu").IsValid() && Object.FindFirstObjectByType<SplashScreenView>() == null));
        return Engine.PersistentDataPath;
    }

    static T Get<T>() where T : class => Object.FindFirstObjectByType<BootstrapInstaller>().DependencyContainer.Get<T>();
    static void Click(string name) => Program.Run("click " + name);
    static string Screen => Program.Screen();
    static bool Open<T>() where T : PopupExtension => Object.FindFirstObjectByType<T>().IsOpen;

    /// <summary>
    /// Reads the text of every descendant named label and appends "+" when a sibling "checkmark" is
    /// active, so a completed level reads as "The Awakening+". When there is no checkmark, the
    /// null-conditional compares false and nothing is appended.
    /// </summary>
    static string[] Labels(Component list, string label) => list.GetComponentsInChildren<Transform>()
        .Where(t => t.name == label).Select(t => t.GetComponent<TMP_Text>().text
            + (t.parent.Find("checkmark")?.gameObject.activeSelf == true ? "+" : "")).ToArray();

    static string[] Items() => Labels(Object.FindFirstObjectByType<ListSelectPopup>(), "labelText");

    static void OpenLevel(string chapter, string level)
    {
        Click("startGameButton");
        Click(chapter);
        Click(level);
    }

    [Fact]
    public void MainMenuButtonsDoWhatTheyNameAndFollowTheSavedState()
    {
        // A new empty temp folder holds no save, so no continue button is offered.
        var save = Boot(System.IO.Directory.CreateTempSubdirectory().FullName);
        Assert.DoesNotContain("continueButton", Screen);
        Click("startGameButton");
        Assert.Contains("titleText: Chapters", Screen);
        Click("profilesButton");
        Assert.Contains("titleText: Profiles", Screen);
        Click("deckEditorButton");
        Assert.True(Open<DeckEditorPopup>());
        var quit = false;
        // quitButton is judged only by whether Application.quitting is raised.
        UnityEngine.Application.quitting += () => quit = true;
        Click("quitButton");
        Assert.True(quit);

        // Starts level_1 directly through GameTransitions, not through the menu, and sets a
        // pending corruption choice. The restart below expects a continue button and the "Absorb"
        // choice, so both must be saved by the time of the pause.
        Get<GameTransitions>().StartLevelAsync(Get<LevelCatalog>().GetLevelById("level_1")).Forget();
        Assert.True(Engine.RunUntil(() => SceneManager.GetSceneByName("Level").IsValid()));
        Get<GameState>().HasPendingCorruptionChoice = true;
        Engine.Pause(true);

        Boot(save);
        Assert.Contains("continueButton", Screen);
        Assert.Contains("Absorb", Screen);
        Click("continueButton");
        // Continue resumes the saved level: LevelService reports IsResuming and the level id
        // matches the one started before the restart.
        Assert.True(Engine.RunUntil(() => Get<LevelService>().IsResuming));
        Assert.Equal("level_1", Get<LevelState>().LevelId);
    }

    [Fact]
    public void LevelsShowLocksAndCompletedMarksFromProgressionAllOpenInFreeMode()
    {
        Boot();
        Click("startGameButton");
        // The chapter list has one entry. With no progress only its first level is named, and the
        // other four show "?".
        Assert.Equal(new[] { "The Hollow Court" }, Items());
        Click("The Hollow Court");
        Assert.Equal(new[] { "The Awakening", "?", "?", "?", "?" }, Items());

        // Marking "tutorial" as completed shows up as the check on The Awakening and names The
        // Hollow King. The popup that OpenLevel opens is closed so that the list can be read
        // again.
        Get<GameState>().CompletedLevels.Add("tutorial");
        OpenLevel("The Hollow Court", "The Awakening");
        Click("closeButton");
        Assert.Equal(new[] { "The Awakening+", "The Hollow King", "?", "?", "?" }, Items());

        // Free mode lifts every lock, so once the chapter is reopened no "?" is left.
        Get<GameState>().FreeMode = true;
        Click("startGameButton");
        Click("The Hollow Court");
        Assert.DoesNotContain("?", Items());
    }

    [Fact]
    public void PreLevelPopupListsTheLevelsCardsWithTooltipsAndClosesBackToTheItems()
    {
        Boot();
        Get<GameState>().FreeMode = true;
        // Free mode comes first because The Cleansing is shown as "?" without progress.
        OpenLevel("The Hollow Court", "The Cleansing");
        var popup = Object.FindFirstObjectByType<PreLevelPopup>();
        var level = Get<LevelCatalog>().GetLevelById("level_4");
        // The expected names run in this order: the enemy, then Sbires, then ConnectedCards.
        // Duplicates are dropped with Distinct, keeping the first occurrence.
        Assert.Equal(new[] { level.Enemy }.Concat(level.Sbires).Concat(level.ConnectedCards).Select(c => c.DisplayName).Distinct(),
            Labels(popup, "nameText"));

        // Cell 1 comes right after the enemy, so it holds Sbires[0]. Hovering its button shows
        // that card's name in the tooltip, and leaving the button removes the tooltip.
        var cell = popup.GetComponentsInChildren<CardPaletteCell>()[1];
        Pointer.Enter(cell.transform.Find("button").gameObject);
        Assert.Contains("cardNameText: " + level.Sbires[0].DisplayName, Screen);
        Pointer.Exit(cell.transform.Find("button").gameObject);
        Assert.DoesNotContain("cardNameText", Screen);

        // Closing the preview goes back to the chapter's level list. Picking the level again and
        // pressing play leads on to the deck choice.
        Click("closeButton");
        Assert.False(Open<PreLevelPopup>());
        Assert.Contains("titleText: The Hollow Court", Screen);
        Click("The Cleansing");
        Click("playButton");
        Assert.Contains("titleText: Choose a deck", Screen);
    }

    [Fact]
    public void ChosenDeckStartsTheLevelAndDismissingReopensThePreview()
    {
        Boot();
        Get<GameState>().FreeMode = true;
        // The selected deck is filled with five copies of "rufus", so the level's cards can be
        // traced back to it.
        var deck = Get<PlayerDeckRepository>().Selected.CardIds;
        deck.Clear();
        deck.AddRange(Enumerable.Repeat("rufus", 5));
        OpenLevel("The Hollow Court", "The Hollow King");
        Click("playButton");
        // Dismissing the deck choice goes back to the pre-level popup rather than to the menu.
        Click("closeButton");
        Assert.True(Open<PreLevelPopup>());

        Click("playButton");
        Click("Deck 1");
        // Waits until Level is loaded and Menu has been unloaded.
        Assert.True(Engine.RunUntil(() => SceneManager.GetSceneByName("Level").IsValid() && !SceneManager.GetSceneByName("Menu").IsValid()));
        var state = Get<LevelState>();
        // In this catalogue "The Hollow King" starts level_1, and every card in the deck and hand
        // must come from the rufus-only deck.
        Assert.Equal("level_1", state.LevelId);
        Assert.All(state.Deck.Concat(state.Hand), c => Assert.Equal("rufus", c.Definition.Id));
    }

    [Fact]
    public void DeckEditorAddsAndRemovesCardsKeptAcrossARestart()
    {
        var save = Boot(System.IO.Directory.CreateTempSubdirectory().FullName);
        Click("deckEditorButton");
        var editor = Object.FindFirstObjectByType<DeckEditorPopup>();
        Transform Root(string name) => editor.GetComponentsInChildren<Transform>().First(t => t.name == name);
        GameObject Cell(string root, int i) => Root(root).GetChild(i).Find("button").gameObject;
        var deck = Get<PlayerDeckRepository>().Selected.CardIds;
        // The first card and the size are kept to compare after the restart.
        var (first, count) = (deck[0], deck.Count);

        Pointer.Enter(Cell("paletteRoot", 2));
        Assert.Contains("cardNameText: " + Get<PlayerDeckRepository>().Collection[2].DisplayName, Screen);
        // Clicking palette cell 2 adds that card, and clicking deck cell 0 removes the first card,
        // so the count is unchanged. One frame lets the tooltip hide.
        Pointer.Click(Cell("paletteRoot", 2));
        Pointer.Click(Cell("deckRoot", 0));
        Engine.Frame();
        Assert.DoesNotContain("cardNameText", Screen);
        Assert.Equal(count, Root("deckRoot").childCount);

        // A restart with the same folder must bring the edited deck back: same size, a different
        // first card, and palette card 2 at the end.
        Boot(save);
        deck = Get<PlayerDeckRepository>().Selected.CardIds;
        Assert.Equal(count, deck.Count);
        Assert.NotEqual(first, deck[0]);
        Assert.Equal(Get<PlayerDeckRepository>().Collection[2].Id, deck[^1]);
    }
}
