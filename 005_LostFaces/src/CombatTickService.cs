/*
 * Advances a level's real-time clocks while it is in progress: mana regeneration, board interval
 * abilities, hand cost decay, charge and channel timers, scheduled commands, corruption ticks and
 * minion summons. The caller drives each Tick method separately with the frame's delta time. None
 * of them applies effects directly. They enqueue commands on the CommandExecutor, or delay them
 * through ScheduledCommandService, so results resolve through that queue. Timer state lives in the
 * injected LevelState. Only the held card and the clock-advanced subject are local, and the
 * subject fires when a TickCorruption call passes its in-progress and enemy-clock checks.
 */
using System.Collections.Generic;
using System.Linq;
using R3;
using Norvatia.DI;
using UnityEngine;

public sealed class CombatTickService
{
    [Inject] private LevelState _levelState;
    [Inject] private CommandExecutor _commandExecutor;
    [Inject] private GameConfig _gameConfig;
    [Inject] private ScheduledCommandService _scheduler;

    private readonly Subject<Unit> _onClockAdvanced = new();
    private CardInstance _heldCard;

    public float ManaChargeProgress01 => _levelState.ManaChargeAccumulator;
    public Observable<Unit> OnClockAdvanced => _onClockAdvanced;

    /// <summary>
    /// Switching to another card, or to null, resets the previous card's charge, so charge never
    /// carries between holds; reselecting the same card keeps it.
    /// </summary>
    public void SetHeldCard(CardInstance card)
    {
        if (_heldCard != null && !ReferenceEquals(_heldCard, card))
            _heldCard.State.ChargeElapsed = 0f;
        _heldCard = card;
    }

    public void TickMana(float deltaTime)
    {
        if (!_levelState.IsInProgress) return;
        if (_levelState.ManaRegenSuspended) return;
        int missingMana = _levelState.MaxMana - _levelState.Mana;
        if (missingMana <= 0)
        {
            _levelState.ManaChargeAccumulator = 0f;
            return;
        }

        // The accumulator holds fractional mana, and ManaRegenSpeed times the multiplier is the
        // seconds per point; e.g. speed 2, multiplier 1 and delta 0.5 add 0.25.
        _levelState.ManaChargeAccumulator += deltaTime / (_gameConfig.ManaRegenSpeed * _levelState.ManaRegenMultiplier);

        int manaToAdd = (int)_levelState.ManaChargeAccumulator;
        if (manaToAdd <= 0) return;
        // Capping at the missing amount and zeroing the remainder stops charge carrying past full.
        // E.g. an accumulator of 2.3 with 1 missing adds 1 and resets to 0. With 3 missing it adds
        // 2 and keeps 0.3.
        if (manaToAdd >= missingMana)
        {
            manaToAdd = missingMana;
            _levelState.ManaChargeAccumulator = 0f;
        }
        else
        {
            _levelState.ManaChargeAccumulator -= manaToAdd;
        }

        EnqueueCommand(new PlayerManaModifyCommand(manaToAdd));
    }

    public void TickCardTimers(float deltaTime)
    {
        if (!_levelState.IsInProgress) return;

        EnemyState enemyState = _levelState.EnemyState;
        // Enemy-side cards stop ticking while the enemy clock is suspended or the enemy is paused;
        // the pause itself only drains while the clock runs.
        bool enemyFrozen = _levelState.EnemyClockSuspended || (enemyState != null && enemyState.IsPaused);

        if (enemyState != null && !_levelState.EnemyClockSuspended && enemyState.PauseSecondsRemaining > 0f)
            enemyState.PauseSecondsRemaining = Mathf.Max(0f, enemyState.PauseSecondsRemaining - deltaTime);

        List<(CardInstance, SelfAbility)> firedIntervals = null;
        foreach (CardInstance card in _levelState.Board)
        {
            if (card == null) continue;

            // Health floor and invisibility timers count down even on dead or frozen cards,
            // because they run before those cards are skipped.
            if (card.State.HealthFloorSecondsRemaining > 0f)
                card.State.HealthFloorSecondsRemaining = Mathf.Max(0f, card.State.HealthFloorSecondsRemaining - deltaTime);

            if (card.State.InvisibleSecondsRemaining > 0f)
                card.State.InvisibleSecondsRemaining = Mathf.Max(0f, card.State.InvisibleSecondsRemaining - deltaTime);

            if (card.IsDead || (enemyFrozen && card.IsEnemySide())) continue;
            if (_levelState.AllyIntervalsSuspended && !card.IsEnemySide()) continue;

            // Heroes only use the level's draw interval.
            float heroDrawInterval = card.IsHero() ? (_levelState.CurrentLevel?.HeroDrawIntervalSeconds ?? 0f) : 0f;

            foreach (SelfAbility intervalAbility in card.IntervalAbilities)
            {
                // Fired abilities are only collected here and are enqueued last, after the hand
                // pass.
                if (!card.TickInterval(intervalAbility, deltaTime, heroDrawInterval)) continue;
                (firedIntervals ??= new List<(CardInstance, SelfAbility)>()).Add((card, intervalAbility));
            }
        }

        // Charging is hold-driven: only the held card gains charge, only while it is still in hand.
        if (_heldCard != null && _heldCard.IsCharging && _levelState.Hand.Contains(_heldCard))
            _heldCard.State.ChargeElapsed += deltaTime;

        // Collected first, then executed, so nothing changes the hand while its timers are updated.
        List<CardInstance> refundsDue = null;
        List<CardInstance> channelsComplete = null;
        // Cost decay scales with the level's speed multiplier, while channel time uses raw delta.
        float speedMultiplier = _levelState.CostDecaySpeedMultiplier;
        foreach (CardInstance card in _levelState.Hand)
        {
            if (card == null) continue;

            if (card.HasCostDecay)
            {
                card.State.DecayElapsed += deltaTime * speedMultiplier;
                if (card.State.DecayElapsed >= card.Definition.CostDecay.IntervalSeconds)
                {
                    // Subtracting the interval keeps the overshoot; e.g. interval 3 and elapsed
                    // 3.4 leave 0.4. At most one refund is queued per tick, even if delta spans
                    // several intervals.
                    card.State.DecayElapsed -= card.Definition.CostDecay.IntervalSeconds;
                    (refundsDue ??= new List<CardInstance>()).Add(card);
                }
            }

            if (!card.IsChannelling) continue;
            card.State.ChannelElapsed += deltaTime;
            // IsChannelling is checked again after adding time, so a card is reported complete
            // only on the tick its channel runs out.
            if (!card.IsChannelling) (channelsComplete ??= new List<CardInstance>()).Add(card);
        }

        // Commands are enqueued as refunds, then channel completions, then interval triggers.
        if (refundsDue != null)
            foreach (CardInstance card in refundsDue)
                EnqueueCommand(new DecayCardCostCommand(card));

        if (channelsComplete != null)
            foreach (CardInstance card in channelsComplete)
                EnqueueCommand(new ChannelCompleteCommand(card));

        if (firedIntervals == null) return;
        foreach ((CardInstance card, SelfAbility intervalAbility) in firedIntervals)
            EnqueueCommand(new RaiseCardSelfTriggerCommand(card, SelfTrigger.OnInterval, intervalAbility));
    }

    public void TickScheduled(float deltaTime)
    {
        if (!_levelState.IsInProgress) return;
        _scheduler.Tick(deltaTime, Land);
    }

    private void Land(ScheduledCommandService.Entry entry)
    {
        EnqueueCommand(new ResolveScheduledCommand(entry.Command));
    }

    public void TickCorruption(float deltaTime)
    {
        if (!_levelState.IsInProgress) return;
        if (_levelState.EnemyClockSuspended) return;
        // Combat time keeps advancing while the enemy is paused, but not while its clock is
        // suspended.
        _levelState.CombatElapsedSeconds += deltaTime;

        EnemyState enemyState = _levelState.EnemyState;
        bool enemyPaused = enemyState != null && enemyState.IsPaused;

        float corruptionInterval = _gameConfig.CorruptionTickIntervalSeconds;
        if (corruptionInterval > 0f && !enemyPaused)
        {
            _levelState.CorruptionTickElapsed += deltaTime;
            if (_levelState.CorruptionTickElapsed >= corruptionInterval)
            {
                _levelState.CorruptionTickElapsed -= corruptionInterval;
                // Corruption does not apply immediately. It lands after ProjectileTravelSeconds,
                // when TickScheduled hands it back through Land.
                _scheduler.Schedule(new ModifyCorruptionCommand(_gameConfig.CorruptionTickAmount, _levelState.EnemyCard), _gameConfig.ProjectileTravelSeconds);
            }
        }

        // A missing level or a non-positive interval disables timed summons.
        float sbireInterval = _levelState.CurrentLevel?.SbireSummonIntervalSeconds ?? 0f;
        if (sbireInterval > 0f && !enemyPaused)
        {
            _levelState.SbireSummonElapsed += deltaTime;
            if (_levelState.SbireSummonElapsed >= sbireInterval)
            {
                _levelState.SbireSummonElapsed -= sbireInterval;
                SummonSbire();
            }
        }

        _onClockAdvanced.OnNext(Unit.Default);
    }

    private void SummonSbire()
    {
        List<CardDefinition> pool = _levelState.CurrentLevel?.Sbires;
        if (pool == null || pool.Count == 0) return;

        List<CardDefinition> available = pool
            .Where(d => d != null && _levelState.CanSpawn(d))
            .ToList();
        // By this point the interval has already been consumed, so a tick with no spawnable
        // definition summons nothing until the next interval.
        if (available.Count == 0) return;

        // The int Range excludes the max, so every available entry can be picked.
        CardDefinition definition = available[Random.Range(0, available.Count)];
        // Summoned at the end of the board.
        EnqueueCommand(new CardSummonCommand(definition, new[] { _levelState.Board.Count }));
    }

    private void EnqueueCommand(IGameCommand cmd)
    {
        _commandExecutor.EnqueueCommand(cmd);
    }
}
