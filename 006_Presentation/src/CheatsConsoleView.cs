/*
 * Draws a cheats panel with immediate-mode OnGUI, but only when the injected BuildConfig reports
 * IsDebug. A corner button toggles the panel, and any mouse press outside both the panel and the
 * button closes it. Its controls become commands on the CommandExecutor: a max mana toggle and
 * adding a card by id to the end of the player's hand. A level restart goes through
 * GameTransitions instead. The mana cheat stores the delta it applied, so switching it off
 * enqueues exactly the opposite change.
 */
using Cysharp.Threading.Tasks;
using Norvatia.DI;
using UnityEngine;

public class CheatsConsoleView : MonoBehaviour
{
    [Inject]
    private LevelState _levelState;
    [Inject]
    private CommandExecutor _commandExecutor;
    [Inject]
    private CardService _cardService;
    [Inject]
    private GameTransitions _gameTransitions;
    [Inject]
    private BuildConfig _buildConfig;

    private static readonly Color PanelBackground = new(0.12f, 0.12f, 0.14f, 1f);

    private bool _isOpen;
    private string _cardIdInput = "";
    private bool _maxManaActive;
    /// <summary>
    /// Amount added to max mana while the cheat is on; it is negated to undo the change.
    /// </summary>
    private int _maxManaDelta;
    private GUIStyle _titleStyle;
    private GUIStyle _sectionStyle;

    private const float PanelWidth = 480f;
    private const float PanelHeight = 360f;

    private void OnGUI()
    {
        var config = _buildConfig;
        if (config == null || !config.IsDebug)
        {
            return;
        }

        var openButton = new Rect(20f, 20f, 140f, 36f);
        var panelRect = new Rect(
            (Screen.width - PanelWidth) * 0.5f,
            (Screen.height - PanelHeight) * 0.5f,
            PanelWidth,
            PanelHeight);

        // The outside-press check runs before the button is drawn and excludes the button rect, so
        // a press on the button toggles the panel rather than counting as outside.
        if (_isOpen
            && Event.current.type == EventType.MouseDown
            && !panelRect.Contains(Event.current.mousePosition)
            && !openButton.Contains(Event.current.mousePosition))
        {
            _isOpen = false;
            return;
        }

        if (GUI.Button(openButton, _isOpen ? "Close Cheats" : "Cheats"))
        {
            _isOpen = !_isOpen;
        }

        if (!_isOpen)
        {
            return;
        }

        EnsureStyles();
        // A solid fill is painted under the box so the panel has an opaque background.
        DrawOpaqueRect(panelRect, PanelBackground);
        GUI.Box(panelRect, GUIContent.none);

        // The layout area is inset 24 px on the left and right and 20 px at the top and bottom,
        // hence the width minus 48 and the height minus 40.
        GUILayout.BeginArea(new Rect(panelRect.x + 24f, panelRect.y + 20f, PanelWidth - 48f, PanelHeight - 40f));

        GUILayout.Label("Cheats Console", _titleStyle);
        GUILayout.Space(16f);

        GUILayout.Label("Mana", _sectionStyle);
        // Toggle returns the new state, so a mismatch with the stored flag means a click;
        // ToggleMaxManaCheat flips the flag itself.
        if (GUILayout.Toggle(_maxManaActive, " Max Mana = 99", GUILayout.Height(22f)) != _maxManaActive)
        {
            ToggleMaxManaCheat();
        }

        GUILayout.Space(16f);
        GUILayout.Label("Add card to hand", _sectionStyle);
        GUILayout.BeginHorizontal();
        GUILayout.Label("Card id", GUILayout.Width(60f));
        _cardIdInput = GUILayout.TextField(_cardIdInput, GUILayout.Height(24f));
        if (GUILayout.Button("Add", GUILayout.Width(80f), GUILayout.Height(24f)))
        {
            AddCardToHand();
        }

        GUILayout.EndHorizontal();

        GUILayout.Space(16f);
        GUILayout.Label("Level", _sectionStyle);
        if (GUILayout.Button("Reset Level", GUILayout.Height(28f)))
        {
            // The restart is started and not awaited; the panel's open state is left as it is.
            _gameTransitions.RestartLevelAsync().Forget();
        }

        GUILayout.FlexibleSpace();
        if (GUILayout.Button("Close", GUILayout.Height(28f)))
        {
            _isOpen = false;
        }

        GUILayout.EndArea();
    }

    private void ToggleMaxManaCheat()
    {
        if (_maxManaActive)
        {
            // Switching off subtracts the stored delta rather than recomputing it, so a change to
            // BaseMaxMana in between does not change what is undone.
            _commandExecutor.EnqueueCommand(new PlayerManaMaxModifyCommand(-_maxManaDelta));
            _maxManaDelta = 0;
            _maxManaActive = false;
        }
        else
        {
            // The delta is measured from BaseMaxMana: with a base of 10 the command adds 89, which
            // reaches 99 only if the current max equals the base.
            _maxManaDelta = 99 - _levelState.BaseMaxMana;
            _commandExecutor.EnqueueCommand(new PlayerManaMaxModifyCommand(_maxManaDelta));
            _commandExecutor.EnqueueCommand(new PlayerManaRefillCommand());
            _maxManaActive = true;
        }
    }

    private void AddCardToHand()
    {
        if (string.IsNullOrWhiteSpace(_cardIdInput))
        {
            return;
        }

        // Input is trimmed before lookup; an unknown id enqueues nothing and leaves the text in
        // the field.
        var definition = _cardService.GetCardById(_cardIdInput.Trim());
        if (definition == null)
        {
            return;
        }

        var playerCard = _levelState.PlayerCard;
        _commandExecutor.EnqueueCommand(new CardAddToHandCommand(
            playerCard,
            definition,
            copies: 1,
            copyStateFrom: null,
            insertPosition: HandInsertPosition.End));
    }

    private void EnsureStyles()
    {
        // Styles are built once, inside OnGUI, where GUI.skin is available.
        if (_titleStyle != null)
        {
            return;
        }

        _titleStyle = new GUIStyle(GUI.skin.label)
        {
            fontSize = 18,
            fontStyle = FontStyle.Bold,
            alignment = TextAnchor.MiddleCenter
        };
        _sectionStyle = new GUIStyle(GUI.skin.label)
        {
            fontSize = 13,
            fontStyle = FontStyle.Bold
        };
    }

    private static void DrawOpaqueRect(Rect rect, Color color)
    {
        // GUI.color tints the white texture, and it is restored afterwards so later controls are
        // drawn untinted.
        var previousColor = GUI.color;
        GUI.color = color;
        GUI.DrawTexture(rect, Texture2D.whiteTexture);
        GUI.color = previousColor;
    }
}
