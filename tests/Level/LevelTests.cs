/*
 * Scene-level tests that load the full host scenes from App and then drive the game as a player
 * would. They click named buttons, drag and tap card views with a simulated mouse or touchscreen,
 * and read the rendered screen text. Root<T> resolves services from the bootstrap container, while
 * Level<T> resolves them from the Level scene's installer, found by reflection in
 * SceneFlowService's private map; Exec queues commands straight into the root CommandExecutor.
 * Boot resets the engine and the static popup state before loading, and Begin builds on it to
 * reach live combat past the goal and mulligan popups. Private view fields are read by reflection
 * where no public member exposes them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cysharp.Threading.Tasks;
using LostFaces.Domain;
using LostFaces.Presentation;
using Norvatia.DI.Extensions;
using Norvatia.DI.Installers;
using StandIn;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Tests in the Engine collection are not run in parallel with one another, since they share the
/// engine's global state.
/// </summary>
[Collection("Engine")]
public class LevelTests
{
    const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

    // The host's scenes with "App" loaded, up to the menu.
    internal static void Boot(System.Action setup = null)
    {
        // The engine is reset before setup runs, so changes made by setup, such as a data path or
        // an asset field, apply to the fresh start.
        Engine.Reset();
        // A fresh start of the program: no popup counted open from an earlier test.
        typeof(Popup).GetField("_nbOpened", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
        // The open queue is static too, so it is cleared along with the count.
        Popup._openQueue.Clear();
        setup?.Invoke();
        // Scenes are defined after setup and before App loads; the boot then waits until the Menu
        // scene is valid.
        Program.DefineScenes();
        SceneManager.LoadSceneAsync("App", LoadSceneMode.Single);
        Assert.True(Engine.RunUntil(() => SceneManager.GetSceneByName("Menu").IsValid()));
    }

    /// <summary>
    /// The bootstrap installer is looked up on every call, so each result comes from the current
    /// boot.
    /// </summary>
    static T Root<T>() where T : class => Object.FindFirstObjectByType<BootstrapInstaller>().DependencyContainer.Get<T>();

    // The "Level" scene's container, built by SceneFlowService from LevelSceneInstaller (root bindings fall back).
    internal static T Level<T>() where T : class =>
        ((Dictionary<string, Installer>)typeof(SceneFlowService).GetField("_activeInstallers", Private)
            .GetValue(Root<SceneFlowService>()))["Level"].DependencyContainer.Get<T>();

    static LevelState State => Root<LevelState>();
    static void Click(string name) => Program.Run("click " + name);
    static void Exec(IGameCommand cmd) => Root<CommandExecutor>().EnqueueCommand(cmd);

    // A level started as the deck-select popup starts it; the goal acknowledged, every offered card replaced.
    internal static void Begin(string levelId, System.Action setup = null)
    {
        Boot(setup);
        // The level is started without awaiting it, so the test follows its progress by waiting on
        // screen text and popup state.
        Root<GameTransitions>().StartLevelAsync(Root<LevelCatalog>().GetLevelById(levelId)).Forget();
        Assert.True(Engine.RunUntil(() => Program.Screen().Contains("button rightButton OK")));
        Click("OK");
        Assert.True(Engine.RunUntil(() => Level<MulliganPopupView>().IsOpen));
        Click("confirmButton");
        // Begin returns only once the combat clock flows.
        Assert.True(Engine.RunUntil(() => Level<CombatClockService>().Flowing));
    }

    static Vector2 Screen(Component c) => Program.ScreenPoint(c.gameObject);

    static void Drag(Component card, Vector2 to) => Program.Drag(Screen(card), to);

    static void Tap(Component card)
    {
        // A frame after each input step lets the move, press and release register before the 0.3 s
        // settle.
        Mouse.current.MoveTo(Screen(card)); Engine.Frame();
        Mouse.current.leftButton.Press(); Engine.Frame();
        Mouse.current.leftButton.Release(); Engine.Run(0.3f);
    }

    /// <summary>
    /// The level's view service maps a domain card to its view.
    /// </summary>
    static CardView View(CardInstance card) => Level<CardViewsService>().TryGet(card);

    [Fact]
    public void ALevelStartedFromTheMenuShowsBoardEnemyGoalAndMulliganThenCombatBegins()
    {
        Boot();
        // The tutorial is marked completed so that the chapter and level clicked below can be
        // reached.
        Root<GameState>().CompletedLevels.Add("tutorial");
        foreach (var name in new[] { "startGameButton", "The Hollow Court", "The Hollow King", "playButton", "Deck 1" }) Click(name);
        Assert.True(Engine.RunUntil(() => Program.Screen().Contains("contentText: Deal 40 damage to the Hollow King.")));
        Assert.Equal(15, Object.FindObjectsByType<HexTileView>(FindObjectsSortMode.None).Length);
        Assert.True(View(State.EnemyCard).gameObject.activeInHierarchy);
        Assert.False(Level<CombatClockService>().Flowing);

        Click("OK");
        Assert.True(Engine.RunUntil(() => Level<MulliganPopupView>().IsOpen));
        // Offered mulligan cards are the views in no zone.
        var offered = Object.FindObjectsByType<CardView>(FindObjectsSortMode.None).Where(v => v.CurrentZone == Zone.None).ToList();
        Assert.Equal(3, offered.Count);
        var cards = offered.Select(v => v.CardInstance).ToList();
        // Tapping the first offered card keeps it: after confirm it must be in the hand while the
        // second is not.
        Tap(offered[0]);
        Click("confirmButton");
        Engine.Run(2);
        Assert.True(State.Hand.Count >= 3);
        Assert.Contains(cards[0], State.Hand);
        Assert.DoesNotContain(cards[1], State.Hand);
        // Every hand card's view must have reached the hand zone, and the clock must be flowing.
        Assert.All(State.Hand, c => Assert.Equal(Zone.Hand, View(c).CurrentZone));
        Assert.True(Level<CombatClockService>().Flowing);
    }

    // A card by id into the hand, as the cheats console adds it.
    static CardInstance Give(string id)
    {
        Exec(new CardAddToHandCommand(State.PlayerCard, Root<CardService>().GetCardById(id), 1));
        // The card just added is read back as the hand's last entry.
        return State.Hand.Last();
    }

    static HexTileView Tile(int q, int r) =>
        Object.FindObjectsByType<HexTileView>(FindObjectsSortMode.None).First(t => t.Coord.Q == q && t.Coord.R == r);

    [Fact]
    public void HandCardsPlayOnAHexWithNoTargetThroughTheArrowAndOnAColumnAndUnpaidOnesFlashTheMana()
    {
        Begin("level_1");
        var hand = Object.FindFirstObjectByType<HandView>().transform;
        var rufus = Give("rufus");
        var bolt = Give("ember_bolt");
        var heal = Give("flash_heal");
        var sweep = Give("rift_sweep");
        Exec(new PlayerManaModifyCommand(10));
        Engine.Run(2);
        // All four views must sit under the hand's transform before any drag starts.
        Assert.All(new[] { rufus, bolt, heal, sweep }, c => Assert.Equal(hand, View(c).transform.parent));

        // Dropped on the tile (1001, -500) the character stays in hand; dropped on (1, 1) it lands
        // on the board at that hex.
        Drag(View(rufus), Screen(Tile(1001, -500)));
        Assert.Contains(rufus, State.Hand);
        Engine.Run(1);
        Drag(View(rufus), Screen(Tile(1, 1)));
        Assert.Contains(rufus, State.Board);
        Assert.Equal(new Hex(1, 1), rufus.State.BoardHex);

        // The bolt needs no target, so the same drop plays it into the graveyard.
        Drag(View(bolt), Screen(Tile(1001, -500)));
        Assert.Contains(bolt, State.Graveyard);

        // The hero is hurt first so the heal, dragged onto the hero's view, can raise health. The
        // targeting arrow must be hidden afterwards.
        Exec(new CardDamageCommand(State.PlayerCard, 5, State.EnemyCard));
        var health = State.PlayerCard.Health;
        Drag(View(heal), Screen(View(State.PlayerCard)));
        Assert.Contains(heal, State.Graveyard);
        Assert.True(State.PlayerCard.Health > health);
        Assert.False(Object.FindFirstObjectByType<TargetingArrowView>(FindObjectsInactive.Include).gameObject.activeSelf);

        Drag(View(sweep), Screen(Tile(1001, -500)));
        Assert.Contains(sweep, State.Graveyard);

        var keeper = Give("lantern_keeper");
        Engine.Run(2);
        // Mana is zeroed by adding its negative. The unaffordable keeper then stays in hand and
        // more mana views appear, the flash.
        Exec(new PlayerManaModifyCommand(-State.Mana));
        Engine.Run(0.5f);
        var crystals = Object.FindObjectsByType<ManaView>(FindObjectsSortMode.None).Length;
        Drag(View(keeper), FreeHex());
        Assert.Contains(keeper, State.Hand);
        Assert.True(Object.FindObjectsByType<ManaView>(FindObjectsSortMode.None).Length > crystals);
    }

    [Fact]
    public void TheClockFillsManaLandsEnemyProjectilesMovesCorruptionAndShowsEnemyPauses()
    {
        Begin("level_1");
        var mana = State.Mana;
        var health = State.PlayerCard.Health;
        Engine.Run(0.5f);
        var counter = Object.FindFirstObjectByType<ManaCounterView>();
        // Half a second into combat, one fill image of the counter is partly filled, between 0.2
        // and 1.
        Assert.Contains(counter.GetComponentsInChildren<UnityEngine.UI.Image>(), i => i.fillAmount > 0.2f && i.fillAmount < 1);
        // Waits up to 20 s for an enemy projectile view, then up to 5 s for the hero's health to
        // drop.
        Assert.True(Engine.RunUntil(() => Object.FindObjectsByType<AttackProjectileView>(FindObjectsSortMode.None).Length > 0, 20));
        Assert.True(Engine.RunUntil(() => State.PlayerCard.Health < health, 5));
        Assert.True(State.Mana > mana);
        Assert.Contains($"manaText: {State.Mana}", Program.Screen());

        Assert.True(Engine.RunUntil(() => State.Corruption > 0, 10));
        // The HUD shows corruption against 150.
        Assert.True(Engine.RunUntil(() => Program.Screen().Contains($"valueText: {State.Corruption}/150"), 3));

        var stop = Give("time_stop");
        Engine.Run(2);
        Drag(View(stop), Screen(Tile(1001, -500)));
        Assert.True(State.EnemyState.IsPaused);
        var indicator = Object.FindFirstObjectByType<EnemyAbilityIndicator>();
        Assert.True(indicator.GetComponentInChildren<CanvasGroup>().gameObject.activeInHierarchy);
        // Within 7 s the pause indicator has been destroyed and the enemy is no longer paused.
        Assert.True(Engine.RunUntil(() => indicator == null, 7));
        Assert.False(State.EnemyState.IsPaused);
    }

    [Fact]
    public void TheHudCountsTheDamageDealtToTheBossAgainstTheGoal()
    {
        Begin("level_1");
        Assert.Contains("progressText: 0/40", Program.Screen());
        Exec(new CardDamageCommand(State.EnemyCard, 3, State.PlayerCard));
        // The progress text must follow 3 damage on the boss within a second.
        Assert.True(Engine.RunUntil(() => Program.Screen().Contains("progressText: 3/40"), 1));
    }

    /// <summary>
    /// Being in the menu means Menu is loaded and Level is unloaded.
    /// </summary>
    static bool InMenu() => SceneManager.GetSceneByName("Menu").IsValid() && !SceneManager.GetSceneByName("Level").IsValid();

    [Fact]
    public void AVictoryOrADefeatShowsOnceThenTheMenuKeepsTheResultAndAVictoryUnlocksTheNextLevel()
    {
        Begin("level_1");
        Exec(new CardDamageCommand(State.EnemyCard, 40, State.PlayerCard));
        Assert.True(Engine.RunUntil(() => Program.Screen().Contains("titleText: Victory")));
        Click("Main Menu");
        Assert.True(Engine.RunUntil(InMenu));
        Engine.Run(2);
        // Two more seconds in the menu must not reopen the result popup.
        Assert.False(Object.FindFirstObjectByType<DisplayTextPopup>().IsOpen);
        Assert.True(Root<GameState>().IsLevelCompleted("level_1"));
        // Winning level_1 unlocks level_2; losing level_2 below leaves it not completed.
        Assert.True(Root<ProgressionService>().IsLevelUnlocked(Root<LevelCatalog>().GetLevelById("level_2")));

        Begin("level_2");
        Exec(new CardDamageCommand(State.PlayerCard, 40, State.EnemyCard));
        Assert.True(Engine.RunUntil(() => Program.Screen().Contains("contentText: Your hero has fallen.")));
        Assert.Contains("titleText: Defeat", Program.Screen());
        Click("Main Menu");
        Assert.True(Engine.RunUntil(InMenu));
        Engine.Run(2);
        Assert.False(Object.FindFirstObjectByType<DisplayTextPopup>().IsOpen);
        Assert.False(Root<GameState>().IsLevelCompleted("level_2"));
    }

    /// <summary>
    /// Fanned views are active card views in no zone, such as the cards offered by discover.
    /// </summary>
    static CardView[] Fanned() => Object.FindObjectsByType<CardView>(FindObjectsSortMode.None)
        .Where(v => v.CurrentZone == Zone.None && v.gameObject.activeInHierarchy).ToArray();

    [Fact]
    public void DiscoverFansTheOfferedCardsAndTheTappedOneJoinsTheHand()
    {
        Begin("level_1");
        var glimpse = Give("glimpse");
        Engine.Run(2);
        Drag(View(glimpse), Screen(Tile(1001, -500)));
        Assert.True(Engine.RunUntil(() => Level<DiscoverPopupView>().IsOpen, 3));
        // The combat clock stops while the discover popup is open and flows again after the pick.
        Assert.False(Level<CombatClockService>().Flowing);
        var offered = Fanned();
        Assert.Equal(3, offered.Length);
        // Three distinct x positions show that the offer is spread out rather than stacked.
        Assert.Equal(3, offered.Select(v => v.transform.position.x).Distinct().Count());
        var picked = offered[1].CardInstance;
        var rest = new[] { offered[0].CardInstance, offered[2].CardInstance };
        Tap(offered[1]);
        Engine.Run(2);
        Assert.False(Level<DiscoverPopupView>().IsOpen);
        Assert.Contains(picked, State.Hand);
        Assert.Equal(Zone.Hand, View(picked).CurrentZone);
        Assert.All(rest, c => Assert.DoesNotContain(c, State.Hand));
        // No fanned view stays active after the pick.
        Assert.Empty(Fanned());
        Assert.True(Level<CombatClockService>().Flowing);
    }

    [Fact]
    public void SettingsStopTimeAndReturnToTheMenuWhereContinueResumesTheLevel()
    {
        Begin("level_1");
        Engine.Run(3);
        Click("settingsButton");
        Assert.True(Level<LevelSettingsPopup>().IsOpen);
        // Combat time freezes while settings are open, and resumes once escape closes them.
        var elapsed = State.CombatElapsedSeconds;
        Engine.Run(2);
        Assert.Equal(elapsed, State.CombatElapsedSeconds);
        Program.Run("key escape");
        Assert.False(Level<LevelSettingsPopup>().IsOpen);
        Assert.True(State.CombatElapsedSeconds > elapsed);

        // Escape opens settings again, which hold the Return to Main Menu button.
        Program.Run("key escape");
        var hand = State.Hand.Select(c => c.Definition.Id).ToList();
        var corruption = State.Corruption;
        Click("Return to Main Menu");
        Assert.True(Engine.RunUntil(InMenu));
        // Leaving while settings had time stopped must still leave the time scale at 1 in the
        // menu.
        Assert.Equal(1f, Time.timeScale);
        Click("continueButton");
        Assert.True(Engine.RunUntil(() => SceneManager.GetSceneByName("Level").IsValid() && Root<LevelService>().IsResuming));
        Engine.Run(1);
        // The resumed hand has the same ids in the same order, and the hand view holds one child
        // per card.
        Assert.Equal(hand, State.Hand.Select(c => c.Definition.Id));
        Assert.Equal(hand.Count, Object.FindFirstObjectByType<HandView>().transform.childCount);
        // The tick timer carries over: the first tick lands one interval and its travel into combat.
        Assert.True(Engine.RunUntil(() => State.CombatElapsedSeconds > State.Config.CorruptionTickIntervalSeconds + State.Config.ProjectileTravelSeconds + 0.1f));
        // Exactly one tick's amount has been added to the value from before leaving.
        Assert.Equal(corruption + State.Config.CorruptionTickAmount, State.Corruption);
        Assert.True(Level<CombatClockService>().Flowing);
    }

    [Fact]
    public void TooltipsShowOnHoverAndHoldInTheHandAndOnTheBoardAndTheDeckButtonListsTheDeck()
    {
        Begin("level_1");
        var tooltip = Object.FindFirstObjectByType<CardTooltipView>().transform;
        var card = State.Hand.Last();
        Mouse.current.MoveTo(Screen(View(card)));
        // Hovering a hand card shows its name within 2 s; moving to the corner at (5, 5) hides it
        // again.
        Assert.True(Engine.RunUntil(() => Program.Screen().Contains("cardNameText: " + card.Definition.DisplayName), 2));
        Mouse.current.MoveTo(new Vector2(5, 5));
        Assert.True(Engine.RunUntil(() => !Program.Screen().Contains("cardNameText:"), 2));

        Mouse.current.MoveTo(Screen(View(State.EnemyCard)));
        Assert.True(Engine.RunUntil(() => Program.Screen().Contains("cardNameText: " + State.EnemyCard.Definition.DisplayName), 2));
        Mouse.current.MoveTo(new Vector2(5, 5));
        Engine.Run(1);

        // A held finger, on a touchscreen.
        var touch = Touchscreen.current = new Touchscreen();
        var held = State.Hand.First();
        touch.MoveTo(Screen(View(held)));
        touch.primaryTouch.press.Press();
        Assert.True(Engine.RunUntil(() => Program.Screen().Contains("cardNameText: " + held.Definition.DisplayName), 2));
        touch.primaryTouch.press.Release();
        Touchscreen.current = null;
        Engine.Run(1);

        Click("deckButton");
        var overlay = Object.FindFirstObjectByType<DeckOverlayView>();
        // The deck overlay holds one cell per card in the deck.
        Assert.Equal(State.Deck.Count, overlay.GetComponentsInChildren<DeckCardCell>().Length);
    }

    [Fact]
    public void CheatsGiveMaxManaACardByIdAndRestartTheLevelBesideTheFpsCounter()
    {
        // Debug is switched on in the loaded BuildConfig asset before boot, so the cheats console
        // and the FPS counter are drawn.
        Begin("level_1", () => Resources.Load<BuildConfig>("BuildConfig").IsDebug = true);
        Assert.Contains(Gui.Drawn, l => l.EndsWith(" FPS"));
        // Cheat buttons are pressed by label through Gui.Press, and Gui.Type gives the card id to
        // add.
        Gui.Press = "Cheats"; Engine.Frame();
        Gui.Press = " Max Mana = 99"; Engine.Run(0.5f);
        // Max Mana sets the base cap to 99 and fills mana up to the cap.
        Assert.Equal(99, State.BaseMaxMana);
        Assert.Equal(State.MaxMana, State.Mana);
        Gui.Type = "rufus"; Gui.Press = "Add"; Engine.Run(2);
        Assert.Equal("rufus", State.Hand.Last().Definition.Id);
        Assert.Equal(Zone.Hand, View(State.Hand.Last()).CurrentZone);

        var board = Object.FindFirstObjectByType<HexBoardView>();
        Gui.Press = "Reset Level";
        // Reset Level destroys the board view and shows the goal popup again, with base max mana
        // back at 10 and an empty hand.
        Assert.True(Engine.RunUntil(() => board == null && Program.Screen().Contains("button rightButton OK")));
        Assert.Equal(10, State.BaseMaxMana);
        Assert.Empty(State.Hand);
    }

    [Fact]
    public void LeavingTheLevelRemovesWhatItsInstallerCreated()
    {
        Begin("level_1");
        // Counts the cheats console, FPS counter and screen shake objects: three in the level and
        // after a restart, none once in the menu.
        int Left() => Object.FindObjectsByType<CheatsConsoleView>(FindObjectsSortMode.None).Length
            + Object.FindObjectsByType<FpsCounterView>(FindObjectsSortMode.None).Length
            + Object.FindObjectsByType<ScreenShakeService>(FindObjectsSortMode.None).Length;
        Assert.Equal(3, Left());
        Engine.Wait(Root<GameTransitions>().RestartLevelAsync());
        Engine.Frame();
        Assert.Equal(3, Left());
        Engine.Wait(Root<GameTransitions>().GoToMainMenuAsync());
        Engine.Frame();
        Assert.Equal(0, Left());
    }

    static CardInstance InHand(string id)
    {
        // Waits up to 20 s for a card with this id to be in the hand and its view in the hand
        // zone, then lets it settle for 1 s.
        Assert.True(Engine.RunUntil(() => State.Hand.Any(c => c.Definition.Id == id) && View(State.Hand.First(c => c.Definition.Id == id)).CurrentZone == Zone.Hand, 20));
        Engine.Run(1);
        return State.Hand.First(c => c.Definition.Id == id);
    }

    static Vector2 FreeHex()
    {
        // Sorting ascending by world y and taking the last gives the free ally tile placed highest
        // on screen.
        var free = Root<BoardService>().LegalPlacements(false).OrderBy(h => Tile(h.Q, h.R).transform.position.y).Last();
        return Screen(Tile(free.Q, free.R));
    }

    // The tutorial's speech bubble: its text while shown.
    static string Bubble()
    {
        var bubble = Object.FindFirstObjectByType<TutorialSpeechBubbleView>();
        // Both fields are private: the text is returned only while the root is active, and null
        // otherwise.
        var root = (RectTransform)typeof(TutorialSpeechBubbleView).GetField("root", Private).GetValue(bubble);
        return root.gameObject.activeSelf ? ((TMPro.TMP_Text)typeof(TutorialSpeechBubbleView).GetField("messageText", Private).GetValue(bubble)).text : null;
    }

    [Fact]
    public void TheTutorialRunsItsBeatsThroughTheStageThenGoesLive()
    {
        Boot();
        Click("tutorialButton");
        var lines = Root<GameConfig>().TutorialDialogue;
        var you = InHand("player");
        // The bubble follows the tutorial's beats. The intro shows until the hero card is placed,
        // then the heal prompt, which hovering hides; leaving the card then brings up the target
        // prompt.
        Assert.Equal(lines.Intro, Bubble());
        Drag(View(you), FreeHex());
        Assert.Contains(you, State.Board);

        var heal = InHand("flash_heal");
        Assert.Equal(lines.HealPrompt, Bubble());
        Mouse.current.MoveTo(Screen(View(heal)));
        Assert.True(Engine.RunUntil(() => Bubble() == null, 2));
        Mouse.current.MoveTo(new Vector2(5, 5));
        Assert.True(Engine.RunUntil(() => Bubble() == lines.TargetPrompt, 2));
        Drag(View(heal), Screen(View(you)));
        Assert.True(Engine.RunUntil(() => State.Graveyard.Contains(heal), 2));

        var rufus = InHand("rufus");
        Drag(View(rufus), FreeHex());
        Assert.Contains(rufus, State.Board);
        // Once rufus is placed, the tutorial ends within 30 s, after which the mana counter shows,
        // mana regenerates and the enemy clock runs.
        Assert.True(Engine.RunUntil(() => !State.IsTutorial, 30));
        Assert.True(Object.FindFirstObjectByType<ManaCounterView>().gameObject.activeSelf);
        var mana = State.Mana;
        Engine.Run(3);
        Assert.True(State.Mana > mana);
        Assert.False(State.EnemyClockSuspended);
    }

    [Fact]
    public void TheTutorialLevelChosenFromTheChapterRunsAsTheTutorial()
    {
        Boot();
        foreach (var name in new[] { "startGameButton", "The Hollow Court", "The Awakening", "playButton", "Deck 1" }) Click(name);
        InHand("player");
        // Chosen through the chapter, this level runs with the tutorial flag set and the intro
        // line showing.
        Assert.True(State.IsTutorial);
        Assert.Equal(Root<GameConfig>().TutorialDialogue.Intro, Bubble());
    }

    [Fact]
    public void LeavingTheTutorialBeforeItGoesLiveOffersNoContinueNorAfterAQuitAndANewStart()
    {
        // A fresh temporary directory as the data path lets this test's save carry over the quit
        // and the second boot.
        var save = System.IO.Directory.CreateTempSubdirectory().FullName;
        Boot(() => Engine.PersistentDataPath = save);
        Click("tutorialButton");
        InHand("player");
        Program.Run("key escape");
        Click("Return to Main Menu");
        Assert.True(Engine.RunUntil(InMenu));
        // No continue button is offered after leaving, nor after quitting and booting again on the
        // same path.
        Assert.DoesNotContain("continueButton", Program.Screen());
        Program.Run("quit");
        Boot(() => Engine.PersistentDataPath = save);
        Assert.DoesNotContain("continueButton", Program.Screen());
    }

    [Fact]
    public void HandAurasMultiplyAndARefusedPlayRecordsNoCost()
    {
        // No shipped card holds these auras: two cards that no deck holds are given them.
        Begin("level_1", () =>
        {
            // Both aura edits go onto the loaded card assets in setup, before boot.
            Resources.Load<LostFaces.CardDefinition>("Cards/ritual_stone").Aura = new ManaRegenSlowAura();
            Resources.Load<LostFaces.CardDefinition>("Cards/crawler").Aura = new CostDecaySpeedAura { Multiplier = 2 };
        });
        // Ally intervals are suspended, and two slowing auras are in hand. Over 9 s from zero
        // mana, mana must reach exactly 2.
        Exec(new SetAllyIntervalsSuspendedCommand(true));
        Give("ritual_stone"); Give("ritual_stone");
        // One frame between the fill and the drain lets the +10 apply before the full amount is
        // subtracted.
        Exec(new PlayerManaModifyCommand(10)); Engine.Frame();
        Exec(new PlayerManaModifyCommand(-State.Mana));
        Engine.Run(9);
        Assert.Equal(2, State.Mana);

        // With regeneration stopped and mana set to 1, purify is refused after the bolt.
        // LastPlayedCardCost must still be 1 from the earlier play, not from the refused one.
        Exec(new SetManaRegenSuspendedCommand(true));
        var bolt = Give("ember_bolt");
        var purify = Give("purify");
        Engine.Run(2);
        Exec(new PlayerManaModifyCommand(1 - State.Mana));
        Drag(View(bolt), Screen(Tile(1001, -500)));
        Drag(View(purify), Screen(Tile(1001, -500)));
        Assert.Contains(purify, State.Hand);
        Assert.Equal(1, State.LastPlayedCardCost);

        Give("crawler"); Give("crawler");
        var idol = Give("decaying_idol");
        var cost = idol.Cost;
        // With two crawlers speeding up decay, the idol's first cost drop comes within 0.75 s.
        Engine.Run(0.75f);
        Assert.Equal(cost - 1, idol.Cost);
    }

    /// <summary>
    /// Reads the private glow object to tell whether the view is shown as playable.
    /// </summary>
    static bool Glows(CardView view) => ((GameObject)typeof(CardView).GetField("playableGlowEffect", Private).GetValue(view)).activeSelf;

    [Fact]
    public void ABoardCardDroppedShortOrOffTheBoardGoesBackToItAndAChannellingCardJoinsTheHandUnlit()
    {
        Begin("level_1");
        var you = View(State.PlayerCard);
        // Dropped on itself or on the tile (1001, -500), the hero's view stays on the board.
        Drag(you, Screen(you));
        Assert.Equal(Zone.Board, you.CurrentZone);
        Drag(you, Screen(Tile(1001, -500)));
        Assert.Equal(Zone.Board, you.CurrentZone);
        Assert.Contains(State.PlayerCard, State.Board);

        Exec(new PlayerManaModifyCommand(10));
        Engine.Run(1);
        var storm = Give("gathering_storm");
        // The channelling storm is not lit within its first second, but it is lit within the next
        // three.
        Assert.False(Engine.RunUntil(() => Glows(View(storm)), 1));
        Assert.True(Engine.RunUntil(() => Glows(View(storm)), 3));
    }

    static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, Private).GetValue(o);

    [Fact]
    public void ATransformedBoardCardStaysOnTheBoardAndTwoQuickShakesLeaveTheCameraAtRest()
    {
        Begin("level_1");
        var boss = View(State.EnemyCard);
        // Transforming the boss into a fresh instance of its own definition keeps its view on the
        // board. The view is not draggable, its board collider is enabled and its other collider
        // is disabled.
        Exec(new CardTransformCommand(State.EnemyCard, new CardInstance(State.EnemyCard.Definition)));
        Engine.Run(1);
        Assert.Equal(Zone.Board, boss.CurrentZone);
        Assert.False(boss.IsDraggable);
        Assert.True(Field<Collider2D>(boss, "boardCol").enabled);
        Assert.False(Field<Collider2D>(boss, "col").enabled);

        var camera = Camera.main.transform;
        var rest = camera.localPosition;
        // Two medium shakes 0.1 s apart must leave the camera exactly at its earlier local
        // position after a second.
        Level<ScreenShakeService>().MediumShake();
        Engine.Run(0.1f);
        Level<ScreenShakeService>().MediumShake();
        Engine.Run(1);
        Assert.Equal(rest, camera.localPosition);
    }

    [Fact]
    public void ALaneThatPausesAllGoesOnWhenResumedAndATileWithoutHighlightCanBeSetPulsing()
    {
        Engine.Reset();
        var lanes = new LaneAnimator();
        var ran = new List<int>();
        // PauseAll called from inside a lane's action holds the next queued action; ResumeAll runs
        // it, giving 1 then 2.
        lanes.Dispatch("lane", () => { ran.Add(1); lanes.PauseAll(); });
        lanes.Dispatch("lane", () => ran.Add(2));
        lanes.ResumeAll();
        Assert.Equal(new[] { 1, 2 }, ran);
        // A pause from a lane's only action, then a resume, must leave the animator not busy.
        lanes.Dispatch("other", () => lanes.PauseAll());
        lanes.ResumeAll();
        Assert.False(lanes.IsBusy);

        // A tile whose optional highlight renderer is left out.
        var tile = Engine.Create<HexTileView>();
        // SetPulsing is called with the optional highlight renderer set to null, and a second of
        // frames runs after it.
        typeof(HexTileView).GetField("highlightRenderer", Private).SetValue(tile, null);
        tile.SetPulsing(true);
        Engine.Run(1);
    }
}
