using System.Collections.Generic;
using Norvatia.DI;
using UnityEngine;

/// <summary>
/// Enemy ability indicator manager. Spawns an <see cref="EnemyAbilityIndicator"/> over the
/// enemy card: timed ones destroy themselves once their charge completes; a sustained one
/// persists until it is hidden or replaced by the next sustained one. The active list is
/// shared by both kinds: they all pause while combat is not flowing.
/// </summary>
public class EnemyEffectIndicatorSpawner : MonoBehaviour
{
    [SerializeField] private EnemyAbilityIndicator indicatorPrefab;

    [Inject] private CardViewsService _cardViews;
    [Inject] private LevelState _levelState;
    [Inject] private CombatClockService _clock;

    private readonly List<EnemyAbilityIndicator> _active = new();
    private EnemyAbilityIndicator _sustained;

    public void ShowTimed(Sprite icon, float duration, Color fillColor)
    {
        SpawnAt().Show(icon, duration, fillColor);
    }

    public void ShowSustained(Sprite icon, Color fillColor)
    {
        // Unique effect per whole enemy actions, if a new one arrives, while previous is still running,
        // kill previous and let the new one to overwrite it
        HideSustained();
        _sustained = SpawnAt();
        _sustained.ShowSustained(icon, fillColor);
    }

    public void HideSustained()
    {
        if (_sustained == null)
        {
            return;
        }

        EnemyAbilityIndicator indicator = _sustained;
        _sustained = null;
        indicator.Hide();
        // The one-second delay outlasts the default 0.25s fade in Hide, so the fade can finish
        // before removal.
        Destroy(indicator.gameObject, 1f);
        // Note: still occupies an _active list slot until destroyed, harmless
    }

    // The indicator is placed at the enemy CardView's world position, if that view exists
    private EnemyAbilityIndicator SpawnAt()
    {
        EnemyAbilityIndicator indicator = Instantiate(indicatorPrefab, transform);

        // With no view for the enemy card, the indicator stays at the spawner's position.
        CardView card = _cardViews.TryGet(_levelState.EnemyCard);
        if (card != null)
        {
            indicator.transform.position = card.transform.position;
        }

        _active.Add(indicator);
        return indicator;
    }

    private void Update()
    {
        bool paused = !_clock.Flowing;
        // Walks backwards so RemoveAt does not skip the next entry; destroyed indicators compare
        // equal to null through Unity's overloaded equality.
        for (int i = _active.Count - 1; i >= 0; i--)
        {
            if (_active[i] == null)
            {
                _active.RemoveAt(i);
            }
            else
            {
                _active[i].SetPaused(paused);
            }
        }
    }
}
