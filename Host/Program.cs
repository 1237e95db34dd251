// The start: does Unity's part and no more. It names each scene's root objects, loads "App" (whose
// BootstrapInstaller starts the game), runs frames on the simulated clock and turns typed lines into input.
// Arguments are lines run before the start (e.g. "online", "tester", "debug").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using LostFaces.Presentation;
using LostFaces.Presentation.Unity;
using Norvatia.DI.Installers;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public static class Program
{
    public static void Main(string[] args)
    {
        Engine.Reset();
        Engine.PersistentDataPath = System.IO.Path.Combine(AppContext.BaseDirectory, "save");
        DefineScenes();
        foreach (var line in args) Run(line);
        SceneManager.LoadSceneAsync("App", LoadSceneMode.Single);
        Engine.Run(4);
        Console.WriteLine("ready (wait <s>, click <name>, drag <a> <b|x y>, move <a|x y>, press <a|x y>, release, key <key>, gui <label>, type <text>, screen, online, pause, quit)");
        // The game's own quit (Application.Quit) ends the program, as it ends the player.
        var quit = false;
        UnityEngine.Application.quitting += () => quit = true;
        string input;
        while (!quit && (input = Console.ReadLine()) != null)
        {
            if (!Run(input.Trim())) break;
        }
    }

    public static void DefineScenes()
    {
        Engine.DefineScene("App", () =>
        {
            var boot = Engine.Create<BootstrapInstaller>("App");
            typeof(MonoInstaller).GetField("_initializeOnStart", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(boot, true);
            Engine.Create<Camera>("Main Camera").gameObject.tag = "MainCamera";
            Engine.Create<SplashScreenView>();
            Engine.Create<CardTooltipUiView>();
            View<DisplayTextPopup>();
            View<ListSelectPopup>();
        });
        Engine.DefineScene("Menu", () =>
        {
            View<MainMenuView>();
            var preLevel = View<PreLevelPopup>();
            var editor = View<DeckEditorPopup>();
            // The card lists lay out their cells as the scene's layout groups do: the deck editor's palette on the left,
            // its deck on the right.
            foreach (var (owner, name, x) in new (Component, string, float)[] { (preLevel, "cardsRoot", -4), (editor, "paletteRoot", -8), (editor, "deckRoot", 1) })
            {
                var list = (Transform)Field(owner, name);
                list.position = new Vector3(x, 3, 0);
                list.gameObject.AddComponent<CellRows>();
            }
        });
        Engine.DefineScene("Level", () =>
        {
            var camera = Engine.Create<Camera>("Level Camera");
            camera.transform.position = new Vector3(0, 0, -10);
            var input = View<CardInputService>();
            typeof(CardInputService).GetField("raycastCamera", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(input, camera);
            foreach (var t in new[] { typeof(CardTooltipView), typeof(CardViewsService), typeof(HexBoardView), typeof(HandView),
                         typeof(CombatVfxView), typeof(LevelHudView), typeof(LevelDecorView), typeof(EnemyEffectIndicatorSpawner),
                         typeof(CorruptionMeterView), typeof(WinConditionView), typeof(ManaCounterView), typeof(CardRendersRoot),
                         typeof(OverlayView), typeof(DeckOverlayView), typeof(LevelSettingsPopup), typeof(DiscoverPopupView),
                         typeof(MulliganPopupView), typeof(TutorialBubbleSpawner) })
                typeof(Program).GetMethod(nameof(View)).MakeGenericMethod(t).Invoke(null, null);
            // The layout of the scene: the enemy board above the player's, apart, the hand at the bottom.
            var board = UnityEngine.Object.FindFirstObjectByType<HexBoardView>();
            Transform Tiles(string side) => (Transform)typeof(HexBoardView).GetField(side, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(board);
            Tiles("allyTilesRoot").position = new Vector3(0, -2, 0);
            Tiles("enemyTilesRoot").position = new Vector3(0, 1.5f, 0);
            Tiles("allyTilesRoot").localScale = Tiles("enemyTilesRoot").localScale = new Vector3(0.6f, 0.6f, 1);
            UnityEngine.Object.FindFirstObjectByType<HandView>().transform.position = new Vector3(0, -4.2f, 0);
            // The card prefab holds its colliders on the card's own object.
            var card = (CardView)Field(UnityEngine.Object.FindFirstObjectByType<CardViewsService>(), "cardPrefab");
            foreach (var name in new[] { "col", "boardCol" })
            {
                UnityEngine.Object.Destroy(((Collider2D)Field(card, name)).gameObject);
                typeof(CardView).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(card, card.gameObject.AddComponent<Collider2D>());
            }
            // The speech bubble prefab holds its text, backgrounds and continue button under its root.
            var bubble = (Component)Field(UnityEngine.Object.FindFirstObjectByType<TutorialBubbleSpawner>(), "bubblePrefab");
            var bubbleRoot = (Transform)Field(bubble, "root");
            foreach (var child in bubble.transform.Cast<Transform>().Where(c => c != bubbleRoot).ToList()) child.SetParent(bubbleRoot, false);
        });
    }

    static object Field(object owner, string name) =>
        owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

    /// <summary>
    /// A scene object; a popup gets its Popup. A view with a root (a popup's is its Popup's) holds its content under
    /// that root, closed, as its prefab does.
    /// </summary>
    public static T View<T>() where T : Component
    {
        var view = typeof(PopupExtension).IsAssignableFrom(typeof(T)) ? Engine.Create<T>(null, typeof(Popup)) : Engine.Create<T>();
        // UI buttons take clicks through the EventSystem: the scene leaves their world collider empty.
        foreach (var button in view.GetComponentsInChildren<CustomButton>(true))
            typeof(CustomButton).GetField("buttonCollider", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(button, null);
        Component owner = (Component)view.GetComponent<Popup>() ?? view;
        GameObject Field(string name) => owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(owner) switch
        {
            GameObject g => g,
            Component c => c.gameObject,
            _ => null,
        };
        var root = Field("root");
        if (root == null) return view;
        var backgrounds = new[] { "darkBG", "blurBG", "saturationBG" }.Select(Field).Where(b => b != null).ToList();
        foreach (var child in view.transform.Cast<Transform>().ToList())
            if (child.gameObject != root && !backgrounds.Contains(child.gameObject)) child.SetParent(root.transform, false);
        foreach (var label in root.GetComponentsInChildren<TMP_Text>(true))
        {
            var button = root.transform.Find(label.name.Replace("Text", ""));
            if (label.name.EndsWith("ButtonText") && button != null) label.transform.SetParent(button, false);
        }
        root.SetActive(false);
        backgrounds.ForEach(b => b.SetActive(false));
        return view;
    }

    /// <summary>
    /// One typed line; false on quit.
    /// </summary>
    public static bool Run(string line)
    {
        var words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        var rest = words.Length > 1 ? words[1].Trim() : "";
        try
        {
            switch (words.FirstOrDefault())
            {
                case null: break;
                case "wait": Engine.Run(float.Parse(rest, CultureInfo.InvariantCulture)); break;
                case "click": StandIn.Pointer.Click(Find(rest)); Engine.Run(0.5f); break;
                case "drag": Drag(rest); break;
                case "move": Move(Point(rest)); Engine.Run(0.5f); break;
                case "press": Press(Point(rest)); break;
                case "release": Release(); break;
                case "key":
                    Keyboard.current[rest].Press(); Engine.Frame();
                    Keyboard.current[rest].Release(); Engine.Run(0.5f); break;
                case "gui": Gui.Press = rest; Engine.Run(0.5f); break;
                case "type": Gui.Type = rest; Engine.Run(0.5f); break;
                case "screen": Console.Write(Screen()); break;
                case "online": Engine.InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork; break;
                case "tester": TESTER_MODE.Value = TesterMode.FreeTesting; break;
                case "debug": Resources.Load<BuildConfig>("BuildConfig").IsDebug = true; break;
                case "pause": Engine.Pause(true); Engine.Frame(); Engine.Pause(false); Engine.Run(0.5f); break;
                case "quit": UnityEngine.Application.Quit(); Engine.Frame(); return false;
                default: Console.WriteLine("? " + line); break;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("? " + e.Message);
        }
        return true;
    }

    /// <summary>
    /// Presses the mouse on an object, moves it in steps onto another object or a screen point, and releases.
    /// </summary>
    static void Drag(string rest)
    {
        // The first words that name an object, then an object or a point.
        var words = rest.Split(' ');
        Vector2 from = default, to = default;
        var k = Enumerable.Range(1, Math.Max(1, words.Length - 1)).FirstOrDefault(n =>
            TryPoint(string.Join(' ', words.Take(n)), out from) && TryPoint(string.Join(' ', words.Skip(n)), out to));
        if (k == 0) throw new ArgumentException("drag what onto what? " + rest);
        Drag(from, to);
    }

    public static void Drag(Vector2 from, Vector2 to)
    {
        Press(from);
        Move(to);
        Release();
    }

    static void Press(Vector2 at)
    {
        Mouse.current.MoveTo(at); Engine.Frame();
        Mouse.current.leftButton.Press(); Engine.Run(0.2f);
    }

    /// <summary>
    /// Moves the mouse in steps of at most 16 pixels, so that it leaves one card before it enters the next, as a hand
    /// does; a held press drags the card under it once it moves, as a hand moves a few pixels first.
    /// </summary>
    static void Move(Vector2 to)
    {
        var mouse = Mouse.current;
        var from = mouse.position.ReadValue();
        var steps = Mathf.Max(10, Mathf.CeilToInt(Vector2.Distance(from, to) / 16));
        mouse.MoveTo(from + new Vector2(0, 2)); Engine.Frame();
        for (var i = 1; i <= steps; i++) { mouse.MoveTo(from + (to - from) * ((float)i / steps)); Engine.Frame(); }
    }

    static void Release()
    {
        Mouse.current.leftButton.Release(); Engine.Run(0.5f);
    }

    static Vector2 Point(string name) => TryPoint(name, out var point) ? point : throw new ArgumentException("where? " + name);

    static bool TryPoint(string name, out Vector2 point)
    {
        var xy = name.Split(' ');
        if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var x) &&
            float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
        {
            point = new Vector2(x, y);
            return true;
        }
        try { point = ScreenPoint(Find(name)); return true; }
        catch (ArgumentException) { point = default; return false; }
    }

    public static Vector2 ScreenPoint(GameObject target)
    {
        var input = UnityEngine.Object.FindFirstObjectByType<CardInputService>();
        var camera = input != null
            ? (Camera)typeof(CardInputService).GetField("raycastCamera", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(input)
            : Camera.main;
        return camera.WorldToScreenPoint(target.transform.position);
    }

    static IEnumerable<GameObject> Roots()
    {
        for (var i = 0; i < SceneManager.sceneCount; i++)
            foreach (var root in SceneManager.GetSceneAt(i).GetRootGameObjects())
                yield return root;
    }

    static IEnumerable<Transform> Active(Transform t)
    {
        if (!t.gameObject.activeInHierarchy) yield break;
        yield return t;
        foreach (Transform child in t)
            foreach (var a in Active(child))
                yield return a;
    }

    /// <summary>
    /// An active object by its name, or the button of a text; "a/b" is the object b nearest above or beside a.
    /// </summary>
    public static GameObject Find(string name)
    {
        var parts = name.Split('/');
        var all = Roots().SelectMany(r => Active(r.transform)).ToList();
        var named = all.FirstOrDefault(t => t.name == parts[0] || Label(t) == parts[0]);
        if (named != null && parts.Length == 1) return named.gameObject;
        var found = named ?? all.FirstOrDefault(t => t.GetComponent<TMP_Text>()?.text == parts[0])
                    ?? throw new ArgumentException("nothing on screen is named " + parts[0]);
        var near = parts.Length > 1 ? parts[1] : null;
        for (var t = found; t != null; t = t.parent)
        {
            if (near == null && t.GetComponent<CustomButton>() != null) return t.gameObject;
            var beside = t.Cast<Transform>().FirstOrDefault(c => c.gameObject.activeInHierarchy &&
                (near == null ? c.GetComponent<CustomButton>() != null : c.name == near));
            if (beside != null) return beside.gameObject;
        }
        return found.gameObject;
    }

    /// <summary>
    /// What a player sees on a card or a board tile.
    /// </summary>
    static string Label(Transform t) =>
        t.GetComponent<CardView>()?.CardInstance?.Definition.DisplayName
        ?? (t.TryGetComponent<HexTileView>(out var tile) ? $"tile {tile.Coord.Q},{tile.Coord.R}" : null);

    /// <summary>
    /// The active objects of the loaded scenes with their texts and buttons; a card with its cost and health.
    /// </summary>
    public static string Screen()
    {
        var text = new System.Text.StringBuilder();
        foreach (var root in Roots().Where(r => r.activeInHierarchy))
        {
            var tiles = new List<string>();
            foreach (var t in Active(root.transform))
            {
                var depth = 0;
                for (var p = t.parent; p != null; p = p.parent) depth++;
                var line = t == root.transform ? $"[{root.scene.name}] {root.name}" : null;
                var label = t.GetComponent<TMP_Text>()?.text;
                var card = t.GetComponentInParent<CardView>();
                if (card != null && card.transform != t) continue;
                if (t.GetComponent<HexTileView>() != null) tiles.Add(Label(t).Substring(5));
                else if (card != null) line = $"card {Label(t)} ({card.CurrentZone}) cost {card.CardInstance?.Cost} health {card.CardInstance?.Health}";
                else if (t.GetComponent<CustomButton>() != null)
                    line = $"button {t.name} {t.GetComponentsInChildren<TMP_Text>().FirstOrDefault(l => !string.IsNullOrEmpty(l.text))?.text}";
                else if (t.GetComponentInParent<CustomButton>() == null && t.GetComponentInParent<HexTileView>() == null && !string.IsNullOrEmpty(label))
                    line = $"{t.name}: {label}";
                if (line != null) text.AppendLine(new string(' ', depth * 2) + line);
            }
            if (tiles.Count > 0) text.AppendLine("  tiles " + string.Join(' ', tiles));
        }
        if (Gui.Drawn.Count > 0) text.AppendLine("[GUI] " + string.Join(" ", Gui.Drawn));
        return text.ToString();
    }
}

/// <summary>
/// A card list's layout group: its active cells in rows of seven, a cell apart.
/// </summary>
public sealed class CellRows : MonoBehaviour
{
    void LateUpdate()
    {
        var i = 0;
        foreach (Transform cell in transform)
            if (cell.gameObject.activeSelf) { cell.localPosition = new Vector3(i % 7 * 1.2f, -(i / 7) * 1.2f, 0); i++; }
    }
}
