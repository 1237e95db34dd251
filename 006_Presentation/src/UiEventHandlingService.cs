/*
 * Turns executed game commands and scheduled-effect events into view animations. Each registered
 * command type goes to its Handle overload. Most overloads read the post-command state (health,
 * stats, mana) at once, then dispatch a closure to LaneAnimator: the card's own lane, the shared
 * hand lane, or a null lane via AnimateNow. Scheduler events drive projectiles: OnScheduled starts
 * tracking, OnLanded resolves the projectile and may flash the corruption meter, and OnCancelled
 * forwards to the VFX view. All subscriptions share one CompositeDisposable.
 */
using System;
using LostFaces.Application;
using LostFaces.Domain;
using R3;
using Norvatia.DI;
using UnityEngine;

public class UiEventHandlingService : IDisposable
{
    readonly CompositeDisposable _disposables = new();

    [Inject] CommandExecutor _commandExecutor;
    [Inject] LevelService _levelService;
    [Inject] LevelState _levelState;
    [Inject] CardViewsService _cardViews;
    [Inject] HexBoardView _boardView;
    [Inject] HandView _handView;
    [Inject] CombatVfxView _combatVfx;
    [Inject] CorruptionMeterView _corruptionMeter;
    [Inject] ManaCounterView _manaCounterView;
    [Inject] LaneAnimator _lanes;
    [Inject] CardDragController _cardDragController;
    [Inject] EnemyEffectIndicatorSpawner _enemyEffectIndicatorSpawner;
    [Inject] ScreenShakeService _screenShake;
    [Inject] ScheduledCommandService _scheduler;

    // Fixed projectile pacing, independent of the card's travel time.
    const float SummonProjectileSeconds = 0.4f;
    const float TrapProjectileSeconds = 0.4f;
    /// <summary>
    /// Trap reveals after an enemy projectile fade over TrapFadeSeconds, while traps removed by
    /// CardKillCommand fade faster over TrapSpringFadeSeconds.
    /// </summary>
    const float TrapShineSeconds = 0.5f;
    const float TrapFadeSeconds = 2.0f;
    const float TrapSpringFadeSeconds = 0.6f;

    /// <summary>
    /// Duration of the empty hand-lane step dispatched before a discovered card attaches.
    /// </summary>
    const float DiscoverSettleDelay = 0.1f;

    // Subscriptions to card commands are registered explicitly below, not
    // discovered.
    [Inject]
    public void Initialize()
    {
        // The type argument picks the Handle overload at compile time; a command type left out of
        // this list gets no UI response from this class.
        Register<CardHealCommand>(Handle);
        Register<CardMoveCommand>(Handle);
        Register<SetBoardPositionCommand>(Handle);
        Register<CardStatSetCommand>(Handle);
        Register<CardStatModifyCommand>(Handle);
        Register<DecayCardCostCommand>(Handle);
        Register<PlayerManaModifyCommand>(Handle);
        Register<BeginCombatCommand>(Handle);
        Register<CardDamageCommand>(Handle);
        Register<ModifyCorruptionCommand>(Handle);
        Register<CardSummonCommand>(Handle);
        Register<CardTransformCommand>(Handle);
        Register<TransformDefinitionOnlyCommand>(Handle);
        Register<ResolveDiscoverCommand>(Handle);
        Register<ResolveMulliganCommand>(Handle);
        Register<RaiseCardSelfTriggerCommand>(Handle);
        Register<RaiseCardReactiveTriggerCommand>(Handle);
        Register<RaiseEnemyPassiveCommand>(Handle);
        Register<PauseEnemyCommand>(Handle);
        Register<ResumeEnemyCommand>(Handle);
        Register<CardKillCommand>(Handle);

        // Victory/Defeat animations live in PhaseTransitionAnimationService —
        // it owns the state-machine response, this class owns the UI commands.

        _scheduler.OnScheduled.Subscribe(OnEffectScheduled).AddTo(_disposables);
        _scheduler.OnLanded.Subscribe(OnEffectLanded).AddTo(_disposables);
        // Cancelled entries go straight to the VFX view with no lane dispatch.
        _scheduler.OnCancelled.Subscribe(e => _combatVfx.Cancel(e)).AddTo(_disposables);

        // The flash is given the cost of the card the player could not afford.
        _levelService.OnNotEnoughMana.Subscribe(card =>
            _manaCounterView.FlashMissing(card.Cost)).AddTo(_disposables);
    }

    void Handle(BeginCombatCommand cmd)
    {
        // Dragging is switched on when combat begins; nothing in this class switches it off.
        _cardDragController.SetDragActive(true);
    }

    void Handle(PauseEnemyCommand cmd)
    {
        // Both hops are null-conditional, so a pause with no source still shows an indicator, with
        // a null sprite.
        Sprite sprite = cmd.Source?.Definition?.Artwork;
        Color color = cmd.FillColor;
        AnimateNow(() =>
        {
            // ShowSustained pairs with HideSustained in the ResumeEnemyCommand handler; otherwise
            // the indicator is timed by cmd.Seconds.
            if (cmd.UntilCardPlayed)
            {
                _enemyEffectIndicatorSpawner.ShowSustained(sprite, color);
            }
            else
            {
                _enemyEffectIndicatorSpawner.ShowTimed(sprite, cmd.Seconds, color);
            }
        });
    }

    void Handle(ResumeEnemyCommand cmd)
    {
        AnimateNow(() => _enemyEffectIndicatorSpawner.HideSustained());
    }

    void Handle(CardDamageCommand cmd)
    {
        // Health and health state are captured when the command is handled, so the lane shows this
        // hit's result even if it runs after later commands.
        var newHealth = cmd.Target.Health;
        var newHealthState = cmd.Target.GetHealthState();
        AnimateCard(cmd.Target, () =>
        {
            // GetOrCreate, unlike the TryGet paths, builds a view if the card has none.
            CardView view = _cardViews.GetOrCreate(cmd.Target);
            _combatVfx.ShowDamageIndicator(view, cmd.Damages);
            view.TakeDamagesAnimation(newHealth, newHealthState);
        });
    }

    void OnEffectLanded(ScheduledCommandService.Entry entry)
    {
        _combatVfx.Land(entry);
        // Only corruption effects flash the meter on landing; a player reduction's Purify comes
        // separately from Handle(ModifyCorruptionCommand).
        if (entry.Command is ModifyCorruptionCommand)
            _corruptionMeter.Flash();
    }

    void OnEffectScheduled(ScheduledCommandService.Entry entry)
    {
        // Scheduled commands of any type not matched below get no visual here.
        switch (entry.Command)
        {
            // Bending damage is tracked as indirect, while the other two kinds are always direct.
            // Destroy shows the target's health at scheduling time as its damage, so a target at 7
            // health shows 7.
            case CardDamageCommand d:
                TrackDamageProjectile(entry, d.Source, d.Target, d.Damages, direct: !d.Bending);
                break;
            case DamageAndRewardCommand r:
                TrackDamageProjectile(entry, r.Owner, r.Target, r.Damages, direct: true);
                break;
            case DestroyAndPurifyCommand kill:
                TrackDamageProjectile(entry, kill.Source, kill.Target, kill.Target.Health, direct: true);
                break;
            case ModifyCorruptionCommand c:
                TrackCorruptionProjectile(entry, c);
                break;
            case CrosshairStrikeCommand:
                _combatVfx.BeginCrosshair(entry);
                break;
        }
    }

    void TrackDamageProjectile(ScheduledCommandService.Entry entry, CardInstance source, CardInstance target,
        int damages, bool direct)
    {
        // A missing source, target or either view drops the projectile without error.
        if (source == null || target == null)
            return;

        // The side comes from the real source, not the body card, so a player spell still flies as
        // a player projectile.
        bool enemySource = source.IsEnemySide();
        // Player spells have no card body; the projectile flies from the player card.
        CardInstance bodyCard = !enemySource && source.Definition.Type == CardType.Spell
            ? _levelState.PlayerCard
            : source;
        var sourceView = _cardViews.TryGet(bodyCard);
        var targetView = _cardViews.TryGet(target);
        if (sourceView == null || targetView == null)
            return;

        _combatVfx.TrackProjectile(entry, sourceView.transform.position, targetView.transform, damages,
            enemySource, direct);
    }

    void TrackCorruptionProjectile(ScheduledCommandService.Entry entry, ModifyCorruptionCommand corruption)
    {
        // With no source, the change has no projectile and lands without one.
        if (corruption.Source == null)
            return;

        // The same substitution as for damage: a player spell's corruption change starts from the
        // player card.
        CardInstance bodyCard = !corruption.Source.IsEnemySide() && corruption.Source.Definition.Type == CardType.Spell
            ? _levelState.PlayerCard
            : corruption.Source;
        var sourceView = _cardViews.TryGet(bodyCard);
        if (sourceView == null)
            return;

        // The sign picks the side and the magnitude is rounded: a Modifier of -2.6 gives amount 3
        // from the player side, and any positive value is an enemy projectile.
        bool enemySource = corruption.Modifier > 0f;
        int amount = Mathf.RoundToInt(Mathf.Abs(corruption.Modifier));
        _combatVfx.TrackCorruptionProjectile(entry, sourceView.transform.position, BarWorldPosition(),
            amount, enemySource);
    }

    void Handle(ModifyCorruptionCommand cmd)
    {
        if (cmd.Source == null || cmd.Modifier >= 0f)
            return; // only player purification animates here; enemy purification has no impact flash
        // Purify runs at once, outside any lane, with the meter's current normalized value.
        _corruptionMeter.Purify(_levelState.Corruption01);
    }

    Vector3 BarWorldPosition()
    {
        var cam = Camera.main;
        // With no main camera, the world origin becomes the impact point.
        if (cam == null)
            return Vector3.zero;
        // For a camera facing along +z, this depth lands the point on the z=0 plane; a camera at
        // z=-10 gives depth 10.
        float depth = -cam.transform.position.z;
        Vector2 screen = _corruptionMeter.RandomImpactScreenPosition();
        return cam.ScreenToWorldPoint(new Vector3(screen.x, screen.y, depth));
    }

    void Handle(RaiseCardSelfTriggerCommand cmd)
    {
        // A sprung trap shakes the screen right away, outside the card's lane, as well
        // as running the ability animation.
        if (cmd.Triggered && cmd.Kind == SelfTrigger.OnSprung)
        {
            AnimateNow(() => _screenShake.MediumShake());
        }

        AnimateCardAbility(cmd.Triggered, cmd.Card);
    }

    void Handle(RaiseCardReactiveTriggerCommand cmd)
    {
        AnimateCardAbility(cmd.Triggered, cmd.Card);
    }

    void AnimateCardAbility(bool triggered, CardInstance card)
    {
        // Untriggered raises and dead cards animate nothing, and the lane uses TryGet, so a card
        // whose view is gone by then is skipped.
        if (!triggered || card.IsDead)
            return;

        AnimateCard(card, () =>
        {
            CardView view = _cardViews.TryGet(card);
            if (view != null)
                view.TriggerAbilityAnimation();
        });
    }

    void Handle(RaiseEnemyPassiveCommand cmd)
    {
        if (!cmd.Triggered)
            return;

        // The passive always animates on the level's enemy card, whatever card the command refers
        // to.
        AnimateCard(_levelState.EnemyCard, () =>
        {
            CardView view = _cardViews.TryGet(_levelState.EnemyCard);
            if (view != null)
                view.TriggerAbilityAnimation();
        });
    }

    void Handle(CardStatModifyCommand cmd)
    {
        var newStat = cmd.Target.State.GetStat(cmd.Stat);
        var state = cmd.Target.GetStatState(cmd.Stat);
        // Cost changes bypass the lanes and update only an existing view, with no buff flourish.
        // Other stats queue on the card's lane and play BuffAnimation only when Modifier is
        // positive.
        if (cmd.Stat == CardStat.Cost)
        {
            var view = _cardViews.TryGet(cmd.Target);
            if (view != null) view.ModifyStatAnimation(cmd.Stat, newStat, state);
            return;
        }
        AnimateCard(cmd.Target, () =>
        {
            CardView view = _cardViews.GetOrCreate(cmd.Target);
            view.ModifyStatAnimation(cmd.Stat, newStat, state);
            if (cmd.Modifier > 0) view.BuffAnimation();
        });
    }

    void Handle(DecayCardCostCommand cmd)
    {
        // Cost decay, like a cost modify, animates at once and only if a view already exists.
        var newCost = cmd.Target.State.GetStat(CardStat.Cost);
        var state = cmd.Target.GetCostState();
        var view = _cardViews.TryGet(cmd.Target);
        if (view != null) view.CostDecayAnimation(newCost, state);
    }

    void Handle(CardStatSetCommand cmd)
    {
        var newStat = cmd.Target.State.GetStat(cmd.Stat);
        var state = cmd.Target.GetStatState(cmd.Stat);
        // Setting a stat never plays the buff animation, whatever the new value.
        AnimateCard(cmd.Target, () => { _cardViews.GetOrCreate(cmd.Target).ModifyStatAnimation(cmd.Stat, newStat, state); });
    }

    void Handle(CardHealCommand cmd)
    {
        var newHealth = cmd.Target.Health;
        var healthState = cmd.Target.GetHealthState();
        // The shown amount is the command's EffectiveHeal, not a difference computed here.
        AnimateCard(cmd.Target,
            () => _cardViews.GetOrCreate(cmd.Target).HealAnimation(newHealth, cmd.EffectiveHeal, healthState));
    }

    void Handle(CardMoveCommand cmd)
    {
        // Moves with no target card are ignored.
        if (cmd.Target == null)
            return;
        switch (cmd.ToZone)
        {
            case Zone.Hand:
                AnimateHand(() =>
                {
                    CardView view = _cardViews.GetOrCreate(cmd.Target);
                    // Unlike the captured stat values elsewhere, affordability is checked inside
                    // the closure, so the glow reflects mana when the lane runs.
                    _handView.AttachToHand(view, cmd.InsertIndex);
                    view.UpdatePlayableGlow(_levelState.CanAfford(cmd.Target));
                });
                break;
            case Zone.Board:
                if (!cmd.Target.Definition.CanPlayCardOnTop)
                {
                    AnimateCard(cmd.Target, () =>
                    {
                        CardView cardView = _cardViews.GetOrCreate(cmd.Target);
                        if (cardView.CurrentZone == Zone.Board)
                            return; // no re-parent/snap for an already-on-board view (e.g. a spawn-ahead swap)
                        // The spawn tile is assigned inside the lane, just before attaching, so it
                        // is chosen when the card actually appears.
                        _levelService.AssignSpawnTile(cmd.Target);
                        _boardView.Attach(cardView, _levelState.Board);
                    });
                }
                // A card summoned on top of a board card (spell trap / hidden
                // swap) arrives through CardSummonCommand, not as a move.
                break;
            case Zone.Graveyard:
                // Non-character cards are removed at once, outside the lane. The view is
                // unparented while keeping its world position, starts its disappear animation and
                // is released in the same call.
                if (cmd.Target.Definition.Type != CardType.Character)
                {
                    // Played spells are gone.
                    if (_cardViews.TryGet(cmd.Target) is CardView spellView)
                    {
                        spellView.transform.SetParent(null, true);
                        spellView.SpellDisappearAnimation();
                        _cardViews.Release(spellView);
                    }
                    break;
                }

                // Characters leave through their own lane, after whatever is already dispatched on
                // it.
                AnimateCard(cmd.Target, () =>
                {
                    CardView view = _cardViews.GetOrCreate(cmd.Target);
                    view.DisappearAnimation();
                    _cardViews.Release(view);
                });
                break;
        }
    }

    void Handle(CardSummonCommand cmd)
    {
        foreach (CardInstance card in cmd.Summoned)
        {
            // Cards that can hold another card on top take the projectile-then-reveal path
            // instead.
            if (card.Definition.CanPlayCardOnTop)
            {
                SummonTrap(card);
                continue;
            }
            // Hide the view before the lane runs, so it can't flash for a
            // frame at its spawn tile near the enemy's side.
            var cardView = _cardViews.GetOrCreate(card);
            cardView.gameObject.SetActive(false);
            AnimateCard(card, () =>
            {
                // The hidden view is attached when the lane runs. FireEnemySpawnProjectile returns
                // early for player-side cards and for the enemy card itself.
                _levelService.AssignSpawnTile(card);
                _boardView.Attach(cardView, _levelState.Board);
                FireEnemySpawnProjectile(card);
                cardView.SummoningAnimation();
            });
        }
    }

    void SummonTrap(CardInstance card)
    {
        AnimateCard(card, () =>
        {
            // The view is only attached at the impact — nothing shows
            // before the projectile arrives.
            _levelService.AssignSpawnTile(card);
            var enemyView = _cardViews.TryGet(_levelState.EnemyCard);
            if (enemyView == null)
            {
                RevealTrap(card);
                return;
            }
            // Traps always target the ally side of the hex, unlike enemy spawns, which use
            // the card's own side.
            Vector3 target = _boardView.HexToWorld(card.State.BoardHex, enemySide: false);
            // RevealTrap is the projectile's completion callback; with no enemy view it ran
            // immediately above instead.
            _combatVfx.FlyEnemyProjectile(enemyView.transform.position, target,
                TrapProjectileSeconds, () => RevealTrap(card));
        });
    }

    void RevealTrap(CardInstance card)
    {
        // The view is created, attached and released right after ShineAndVanish starts.
        var cardView = _cardViews.GetOrCreate(card);
        _boardView.Attach(cardView, _levelState.Board);
        cardView.ShineAndVanish(TrapShineSeconds, TrapFadeSeconds);
        _cardViews.Release(cardView);
    }

    void Handle(CardKillCommand cmd)
    {
        // Only cards that can hold another card on top are handled; kills of any other card draw
        // nothing here.
        if (cmd.Target == null || !cmd.Target.Definition.CanPlayCardOnTop)
            return;

        var cardView = _cardViews.GetOrCreate(cmd.Target);
        _boardView.Attach(cardView, _levelState.Board);
        cardView.ShineAndVanish(TrapShineSeconds, TrapSpringFadeSeconds);
        _cardViews.Release(cardView);
        // The shake fires directly, not through AnimateNow as in the sprung-trigger handler.
        _screenShake.MediumShake();
    }

    void FireEnemySpawnProjectile(CardInstance card)
    {
        // Only enemy-side summons other than the enemy card get a projectile, from the enemy's
        // view to the hex on the card's own board side.
        if (card == null || !card.IsEnemySide() || card == _levelState.EnemyCard)
            return;

        var enemyView = _cardViews.TryGet(_levelState.EnemyCard);
        if (enemyView == null)
            return;

        Vector3 target = _boardView.HexToWorld(card.State.BoardHex, card.IsEnemyBoardSide());
        _combatVfx.FlyEnemyProjectile(enemyView.transform.position, target, SummonProjectileSeconds);
    }

    void Handle(SetBoardPositionCommand cmd)
    {
        // The whole board is laid out again at once, outside any lane, with the moved card's view
        // passed along, or null if it has none.
        _boardView.LayoutAll(_levelState.Board, _cardViews.TryGet(cmd.Card));
    }

    void Handle(CardTransformCommand cmd)
    {
        AnimateCard(cmd.Target, () => _cardViews.GetOrCreate(cmd.Target).TransformAnimation());
    }

    void Handle(TransformDefinitionOnlyCommand cmd)
    {
        AnimateCard(cmd.Target, () =>
        {
            CardView view = _cardViews.GetOrCreate(cmd.Target);
            view.TransformAnimation();
            // A hand card evolved into a spectral form rejoins the ghosted,
            // non-draggable look its ethereal siblings have.
            if (view.CurrentZone == Zone.Hand && cmd.Target.State.IsSpectral)
                view.SetSpectral(true);
        });
    }

    void Handle(ResolveDiscoverCommand cmd)
    {
        // Declined: nothing to attach.
        if (cmd.Chosen == null)
        {
            return;
        }

        // This empty hand-lane step comes before the attach, so the chosen card joins the hand
        // only after DiscoverSettleDelay on that lane.
        AnimateHand(() => { }, DiscoverSettleDelay);
        AnimateHand(() =>
        {
            CardView view = _cardViews.GetOrCreate(cmd.Chosen);
            _handView.AttachToHand(view);
            view.UpdatePlayableGlow(_levelState.CanAfford(cmd.Chosen));
        });
    }

    void Handle(ResolveMulliganCommand cmd)
    {
        // Kept cards only: discarded cards already left the hand via CardMoveCommand,
        // and attaching them here would race the shared hand lane.
        foreach (CardInstance card in cmd.Kept)
        {
            // Each kept card gets its own hand-lane step, in Kept order, attached with no insert
            // index.
            AnimateHand(() =>
            {
                CardView view = _cardViews.GetOrCreate(card);
                _handView.AttachToHand(view);
            });
        }
    }

    void Handle(PlayerManaModifyCommand cmd)
    {
        // Mana is read from level state, not from the command, and shown outside any lane.
        var newValue = _levelState.Mana;
        AnimateNow(() => { _manaCounterView.UpdateMana(newValue); });
    }

    /// <summary>
    /// The three dispatch helpers differ only in lane: the card itself, the shared HandLane, or
    /// null for AnimateNow.
    /// </summary>
    void AnimateCard(CardInstance card, System.Action action, float duration = 0f)
    {
        _lanes.Dispatch(card, action, duration);
    }

    void AnimateHand(System.Action action, float duration = 0f)
    {
        _lanes.Dispatch(LaneAnimator.HandLane, action, duration);
    }

    void AnimateNow(System.Action action)
    {
        _lanes.Dispatch(null, action);
    }

    public void Dispose()
    {
        _disposables.Dispose();
    }

    // Adapter for the generic commands stream.
    void Register<TCommand>(System.Action<TCommand> handler) where TCommand : IGameCommand
    {
        // Every subscription joins _disposables, so Dispose ends them together with the scheduler
        // and mana subscriptions.
        _commandExecutor.Commands<TCommand>().Subscribe(handler).AddTo(_disposables);
    }
}
