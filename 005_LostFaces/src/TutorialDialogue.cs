/*
 * Holds editable text for every tutorial message bubble, one TextArea string per prompt, created
 * as an asset through the Tutorial/Dialogue menu.
 */
using UnityEngine;

/// <summary>
/// Source-of-truth text for the tutorial's message bubbles.
/// </summary>
[CreateAssetMenu(menuName = "Tutorial/Dialogue")]
public class TutorialDialogue : ScriptableObject {

    [TextArea] public string Intro;
    [TextArea] public string HealPrompt;
    [TextArea] public string TargetPrompt;
    [TextArea] public string EnemyTaunt;

    /// <summary>
    /// The Rufus lines are shown during beat four of the script.
    /// </summary>
    [TextArea] public string RufusMeow;
    [TextArea] public string RufusIntro;
    [TextArea] public string RufusPlayPrompt;
    [TextArea] public string RitualPrompt;

    [TextArea] public string CombatStart;
}
