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

[Collection("Engine")]
public class LevelRestTests
{
    // The host's scenes with "App" loaded, up to the menu.
    static void Boot()
    {
        Engine.Reset();
        // A fresh start of the program: no popup counted open from an earlier test.
        typeof(Popup).GetField("_nbOpened", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
        Popup._openQueue.Clear();
        Program.DefineScenes();
        SceneManager.LoadSceneAsync("App", LoadSceneMode.Single);
        Assert.True(Engine.RunUntil(() => SceneManager.GetSceneByName("Menu").IsValid()));
    }

    static T Root<T>() where T : class => Object.FindFirstObjectByType<BootstrapInstaller>().DependencyContainer.Get<T>();

    // The "Level" scene's container, as SceneFlowService built it from LevelSceneInstaller.
    static T Level<T>() where T : class =>
        ((Dictionary<string, Installer>)typeof(SceneFlowService).GetField("_activeInstallers", BindingFlags.NonPublic | BindingFlags.Instance)
            .GetValue(Root<SceneFlowService>()))["Level"].DependencyContainer.Get<T>();

    static LevelState State => Root<LevelState>();
    static string Screen => Program.Screen();
    static bool Says(string text) => Screen.Contains("messageText: " + text);
    static CardView View(CardInstance card) => Level<CardViewsService>().TryGet(card);

    static Vector2 At(Component c) => ((Camera)typeof(CardInputService).GetField("raycastCamera", BindingFlags.NonPublic | BindingFlags.Instance)
        .GetValue(Level<CardInputService>())).WorldToScreenPoint(c.transform.position);

    [Fact]
    public void TheTutorialRunsItsBeatsFromTheMenuThenGoesLive()
    {
        Boot();
        var dialogue = Root<GameConfig>().TutorialDialogue;
        Program.Run("click tutorialButton");
        Assert.True(Engine.RunUntil(() => Says(dialogue.Intro)));
        Assert.True(State.IsTutorial);
        var you = State.Hand.Single();
        Program.Run("drag You tile 1,1");
        Assert.Equal(Zone.Board, View(you).CurrentZone);
        Assert.True(Engine.RunUntil(() => Says(dialogue.HealPrompt)));
        var hurt = you.Health;
        // The heal is drawn after the prompt and takes input once it has settled in the hand.
        Engine.Run(2);
        Program.Run("drag Flash Heal You");
        Assert.True(you.Health > hurt);

        Assert.True(Engine.RunUntil(() => Says(dialogue.EnemyTaunt)));
        Assert.True(State.Corruption > 0);
        Assert.True(Engine.RunUntil(() => Says(dialogue.RufusIntro)));
        var rufus = View(State.Hand.Single());
        Mouse.current.MoveTo(At(rufus)); Engine.Run(0.3f);
        Assert.DoesNotContain("messageText", Screen);
        Mouse.current.MoveTo(Vector2.zero); Engine.Run(0.3f);
        Assert.True(Says(dialogue.RufusPlayPrompt));
        Program.Run("drag Rufus tile 1,0");
        Assert.Equal(Zone.Board, rufus.CurrentZone);
        Assert.True(Engine.RunUntil(() => Says(dialogue.RitualPrompt)));

        Assert.True(Engine.RunUntil(() => !State.IsTutorial && Level<CombatClockService>().Flowing));
        Assert.Single(State.Hand);
        Assert.True(Engine.RunUntil(() => State.Mana > 0, 10));
    }

    [Fact]
    public void ATouchHoldShowsTheCardsTooltipAndATapOnEmptySpaceHidesIt()
    {
        Boot();
        Root<GameTransitions>().StartLevelAsync(Root<LevelCatalog>().GetLevelById("level_1")).Forget();
        Assert.True(Engine.RunUntil(() => Screen.Contains("button rightButton OK")));
        Program.Run("click OK");
        Assert.True(Engine.RunUntil(() => Level<MulliganPopupView>().IsOpen));
        Program.Run("click confirmButton");
        Assert.True(Engine.RunUntil(() => Level<CombatClockService>().Flowing));
        var touch = Touchscreen.current = new Touchscreen();
        var card = State.Hand[0];
        touch.MoveTo(At(View(card)));
        touch.primaryTouch.press.Press(); Engine.Frame();
        Assert.DoesNotContain("cardNameText", Screen);
        Engine.Run(0.3f);
        Assert.Contains("cardNameText: " + card.Definition.DisplayName, Screen);
        touch.primaryTouch.press.Release(); Engine.Frame();
        touch.MoveTo(Vector2.zero);
        touch.primaryTouch.press.Press(); Engine.Frame();
        Assert.DoesNotContain("cardNameText", Screen);
    }
}
