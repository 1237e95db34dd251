using Cysharp.Threading.Tasks;
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using R3;
using Norvatia.DI;
using UnityEngine;

/// 튜토리얼 단계가 조작하는 실제 게임 오브젝트(느린 모드 레벨이 켜 둔 것)를
/// 풀면서 따른다. 보드도 손패도 진짜라서 토닥임·더블클릭 점멸·순서 선택이 그대로 통한다.
/// ConsumeDraw는 쓰지 않는다 — 튜토리얼에서는 내준 한 장을 그대로 들고 가게 한다.
/// 다중 카드는 메시지(BindHoverMessage)로 짚는다: 대사가 호버한 카드 곁에 뜨고,
/// 호버 중엔 대사를 숨겨 PC 툴팁과 겹치지 않게 한다.
public sealed class TutorialStage : ITutorialStage
{
    [Inject] private TutorialBubbleSpawner _bubbleSpawner; // 씬 배치 코드로 손패 옆에 배치한다
    [Inject] private CommandExecutor _executor;
    [Inject] private LevelState _levelState;
    [Inject] private LevelService _levelService;
    [Inject] private CardService _cardService;
    [Inject] private CardViewsService _cardViews;
    [Inject] private CardInputService _input;
    [Inject] private HexBoardView _boardView;
    [Inject] private ManaCounterView _manaCounter;
    [Inject] private CorruptionMeterView _corruptionMeter;
    [Inject] private CardTooltipPresenter _tooltipPresenter;
    [Inject] private ScheduledCommandService _scheduler;
    [Inject] private GameConfig _gameConfig;
    [Inject] private LevelHudView _hudView;

    public CardInstance PlayerCard => _levelState.PlayerCard;
    public CardInstance EnemyCard => _levelState.EnemyCard;

    /// 어떤 카드든 드래그가 시작되면 한 번씩 알린다.
    public Observable<Unit> OnCardDragStarted => _input.OnDragCard.Where(c => c != null).Select(_ => Unit.Default);

    private const float ContinueCooldownSeconds = 0.5f; // "다음"을 누른 직후 배치된 다음 대사
    private const float EnemyRevealScale = 6f;
    private const float FragmentRevealScale = 1.3f;
    private const float FragmentAppearStagger = 0.05f;
    private const float FragmentAppearDuration = 0.25f;
    private const float FragmentFlyDuration = 0.4f;
    private TutorialSpeechBubbleView _primary;   // 스폰 뷰는 씬에 살아남으므로 받아서 돌려쓴다
    private TutorialSpeechBubbleView _secondary; // 손 카드와 보드 카드를 동시에 짚는 대사

    /// 카드 둘레 대사. 플레이어 카드는 슬롯 위, 적 카드는 슬롯 아래 — 가리지 않는 쪽.
    /// 손패 카드는 손패 라벨로 분기해 손패 위에 배치한다.
    public void ShowMessage(CardInstance speaker, string text)
    {
        GetPrimary()?.Show(text, ResolveAnchor(speaker), ResolvePlacement(speaker));
    }

    /// 보드 카드 공용 대사 자리 — 화자와 무관하게 플레이어 보드 슬롯 아래.
    public void ShowMessageBelow(CardInstance speaker, string text)
    {
        GetPrimary()?.Show(text, ResolveAnchor(speaker), TutorialSpeechBubbleView.BubbleAnchor.PlayerBoardBelow);
    }

    /// 기본 발화선 옆에 별도 말풍선(카드 툴팁처럼 손패-보드에 걸치는 발화).
    public void ShowSecondaryMessage(CardInstance speaker, string text)
    {
        GetSecondary()?.Show(text, ResolveAnchor(speaker), ResolvePlacement(speaker));
    }

    private TutorialSpeechBubbleView.BubbleAnchor ResolvePlacement(CardInstance speaker)
    {
        if (speaker == null)
            return TutorialSpeechBubbleView.BubbleAnchor.Hand;
        if (speaker.IsEnemySide())
            return TutorialSpeechBubbleView.BubbleAnchor.EnemyBoard;
        var view = _cardViews.TryGet(speaker);
        // A player card not on the board, or with no view yet, is treated as in hand.
        if (view != null && view.CurrentZone == Zone.Board)
            return TutorialSpeechBubbleView.BubbleAnchor.PlayerBoard;
        return TutorialSpeechBubbleView.BubbleAnchor.Hand;
    }

    private Transform ResolveAnchor(CardInstance speaker)
    {
        if (speaker == null)
            return null;
        return _cardViews.TryGet(speaker)?.visualRoot;
    }

    /// 대사만 숨겨 다른 카드로 넘어간다 — 대화가 끝나면 Done()이 대신 거둔다.
    public void HideMessage()
    {
        if (_primary != null)
            _primary.Hide();
    }

    /// 다중 카드 모두 끝나면 대사·바운스를 함께 거두어 발별 Done()이 적용된다.
    public IDisposable BindHoverMessage(CardInstance hoverCard, CardInstance speaker, string text)
    {
        var hovering = false;
        return _input.MouseOnCard.Subscribe(v =>
        {
            // The hover card's view is looked up on each change, so a view created after binding
            // is still matched.
            var isHover = v != null && v == _cardViews.TryGet(hoverCard);
            // Reacts only to enter and leave, not to every pointer move over the same card.
            if (isHover == hovering) return;
            hovering = isHover;
            if (isHover)
                HideMessage();
            else
                ShowMessage(speaker, text);
        });
    }

    /// 보드 카드 설명 — 대사와 보드 페이저 펄싱을 함께 건다. PC/모바일은 카드 툴팁이 설명.
    public IDisposable BindHoverFeedback(CardInstance card, string text)
    {
        return BindHoverFeedback(card, card, text);
    }

    /// 대사는 hoverCard 호버 기준으로 speaker 카드 곁에 띄운다(보드 펄스는 speaker에 유지).
    public IDisposable BindHoverFeedback(CardInstance hoverCard, CardInstance speaker, string text)
    {
        // Card tooltips stay off while bound; disposing the result turns them back on and stops
        // the pulsing.
        _tooltipPresenter.SetSuppressed(true);
        var hovering = false;
        var sub = _input.MouseOnCard.Subscribe(v =>
        {
            var isHover = v != null && v == _cardViews.TryGet(hoverCard);
            if (isHover == hovering) return;
            hovering = isHover;
            if (isHover)
                HideMessage();
            else
                ShowMessage(speaker, text);
            _boardView.SetPulsing(false, isHover);
        });
        return Disposable.Create(() =>
        {
            sub.Dispose();
            _boardView.SetPulsing(false, false);
            _tooltipPresenter.SetSuppressed(false);
        });
    }

    public void HideSecondaryMessage()
    {
        if (_secondary != null)
            _secondary.Hide();
    }

    /// "다음"을 누르거나 terminate되면 종료. 뷰는 스포너가 영속으로 소유한다(윈도우가 신문 뷰를 보유).
    /// 배치 직후 짧게 터치를 무시해, 지나가던 클릭으로 대사가 넘어가지 않게 한다.
    public async UniTask WaitForContinueAsync(CancellationToken ct)
    {
        var bubble = GetPrimary();
        try
        {
            // Continue is enabled only after this cooldown, so a click that was already on its way
            // does not skip the new line.
            await UniTask.Delay(TimeSpan.FromSeconds(ContinueCooldownSeconds), cancellationToken: ct);
            bubble.SetContinueEnabled(true);
            await bubble.OnContinue.FirstAsync(ct);
        }
        catch (InvalidOperationException)
        {
            // Continue is awaited with FirstAsync on the bubble's stream; an
            // InvalidOperationException from it is rethrown as cancellation, so callers handle it
            // like any other cancelled wait.
            throw new OperationCanceledException(ct);
        }
        finally
        {
            // Always turns Continue back off, even on cancellation, so a stale bubble cannot
            // advance the next line.
            bubble.SetContinueEnabled(false);
        }
    }

    /// 최대 seconds까지 대기하되 "다음" 탭 시 즉시 종료한다.
    public async UniTask WaitForContinueOrDelayAsync(float seconds, CancellationToken ct)
    {
        var bubble = GetPrimary();
        try
        {
            await UniTask.Delay(TimeSpan.FromSeconds(ContinueCooldownSeconds), cancellationToken: ct);
            // The linked source is cancelled either by the caller's token or by a Continue tap;
            // both end the delay early, and the tap is not an error.
            using var skip = CancellationTokenSource.CreateLinkedTokenSource(ct);
            using var continueSub = bubble.OnContinue.Subscribe(_ => skip.Cancel());
            bubble.SetContinueEnabled(true);
            // Cancellation from the skip is swallowed here; a real cancellation from ct is
            // rethrown after the finally below has disabled Continue.
            await UniTask.Delay(TimeSpan.FromSeconds(seconds), cancellationToken: skip.Token)
                .SuppressCancellationThrow();
        }
        finally
        {
            bubble.SetContinueEnabled(false);
        }
        // Throws only if the caller cancelled, not when the player tapped Continue.
        ct.ThrowIfCancellationRequested();
    }

    private TutorialSpeechBubbleView GetPrimary()
    {
        if (_bubbleSpawner == null)
            return null;
        // The spawned bubble is kept and reused; a spawner is only asked again when the stored
        // view has been destroyed.
        return _primary != null ? _primary : (_primary = _bubbleSpawner.Spawn());
    }

    private TutorialSpeechBubbleView GetSecondary()
    {
        if (_bubbleSpawner == null)
            return null;
        return _secondary != null ? _secondary : (_secondary = _bubbleSpawner.Spawn());
    }

    /// 느린 전용 — 플레이어 영웅 보정 젤을 지금 한 번 돌게 한다. 자연 타이밍까지 기다리지 않는다.
    public void TriggerHeroInterval()
    {
        var hero = _levelState.PlayerCard;
        if (hero != null)
            _executor.EnqueueCommand(new RaiseCardSelfTriggerCommand(hero, SelfTrigger.OnInterval));
    }

    /// 느린 전용 — 카드를 멈춰세워 레벨이 그리는 상태를 가르친 채 발동시킨다(적 위협 등, 동결 참고).
    public void TriggerCardInterval(CardInstance card)
    {
        if (card != null)
            _executor.EnqueueCommand(new RaiseCardSelfTriggerCommand(card, SelfTrigger.OnInterval));
    }

    public CardInstance DrawPlayerToHand()
    {
        return DrawCardToHand("player");
    }

    public CardInstance DrawCardToHand(string cardId)
    {
        var c = _cardService.CreateCardInstance(cardId);
        _executor.EnqueueCommand(new CardMoveCommand(c, Zone.Hand));
        return c;
    }

    public CardInstance DrawFreeCardToHand(string cardId)
    {
        var c = _cardService.CreateCardInstance(cardId);
        c.State.BaseCost = 0;
        c.State.CostMod = 0;
        // A zero cost is not meaningful here, so the cost is hidden instead of shown as 0.
        c.State.HideCost = true; // 뒷길이라 0이 정보가 아니다 — 정령처럼 비용을 감춘다
        _executor.EnqueueCommand(new CardMoveCommand(c, Zone.Hand));
        return c;
    }

    public void DrawFromDeck(int count)
    {
        _executor.EnqueueCommand(new DrawCardsCommand(count));
    }

    public void GoLive()
    {
        _levelService.GoLive();
    }

    /// 수집 레벨 조각이 놓이는 자리 — 화면 중앙. 좌표는 정면 카메라 기준으로 잡으니 z가 높아도 보는 쪽은 한가운데다.
    private static Vector3 FragmentScreenCenter()
    {
        var cam = Camera.main;
        if (cam == null) return Vector3.zero;
        // Depth is the distance from camera to the z = 0 plane, so the point lands on that plane
        // when the camera looks along +z.
        var depth = -cam.transform.position.z;
        return cam.ScreenToWorldPoint(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, depth));
    }

    /// 조각을 나란히 놓는 컬럼 간격, 중앙에서 들어올리는 높이, 날아드는 시차.
    private const float FragmentColumnSpacing = 1.5f;
    private const float FragmentRaise = 1.3f;
    private const float FragmentFlyStagger = 0.05f;

    private readonly List<CardView> _fragmentViews = new();

    /// 태초의 조각을 화면 한가운데 나란히 놓아 보여준다 — 조각 보상이 흩뿌려지던 화면을 흉내 낸다.
    public async UniTask RevealFragmentsAsync(CancellationToken ct)
    {
        // 조각 보상의 카드와 수·배치를 읽는다.
        if (_levelState.WinCondition is not CollectFragmentsWinCondition c || c.FragmentCard == null)
            return;

        var fragmentCard = c.FragmentCard;
        var count = c.FragmentCount;
        var center = FragmentScreenCenter();
        _fragmentViews.Clear();
        for (var i = 0; i < count; i++)
        {
            var instance = CardFactory.CreateInstance(fragmentCard);
            // 카드마다 1..N을 비용에 박는다.
            instance.State.BaseCost = i + 1;
            var view = _cardViews.GetOrCreate(instance);
            // Detaches from any parent so the world position below is not offset by a hand or
            // board transform.
            view.transform.SetParent(null, false);
            view.transform.position = FragmentLayout(center, i, count);
            view.transform.localScale = Vector3.one * FragmentRevealScale;
            view.SetZone(Zone.None);
            view.SetBaseSorting("Hud", 1 + i);
            view.AppearAnimation(i * FragmentAppearStagger, FragmentAppearDuration);
            _fragmentViews.Add(view);
        }
        // Waits until the last fragment has finished appearing: with 4 fragments, 3 × 0.05 + 0.25
        // = 0.4 seconds.
        await UniTask.Delay(TimeSpan.FromSeconds((count - 1) * FragmentAppearStagger + FragmentAppearDuration),
            cancellationToken: ct);
    }

    /// 조각이 수집함(HUD 카드 더미)으로 날아든다. RevealFragmentsAsync로 만든 뷰를 옮긴 뒤 돌려준다.
    public async UniTask SendFragmentsToDeckAsync(CancellationToken ct)
    {
        // Does nothing unless RevealFragmentsAsync left views to send.
        if (_fragmentViews.Count == 0)
            return;

        var deckPosition = FragmentDeckTarget();
        for (var i = 0; i < _fragmentViews.Count; i++)
        {
            var view = _fragmentViews[i];
            var t = view.transform;
            var delay = i * FragmentFlyStagger;
            t.DOMove(deckPosition, FragmentFlyDuration).SetEase(Ease.InBack).SetDelay(delay);
            t.DOScale(0.1f, FragmentFlyDuration).SetEase(Ease.InBack).SetDelay(delay);
        }

        // 마지막 조각이 도착할 때까지 기다린다.
        await UniTask.Delay(
            TimeSpan.FromSeconds((_fragmentViews.Count - 1) * FragmentFlyStagger + FragmentFlyDuration),
            cancellationToken: ct);

        // Views go back to the card views service only after the fly tweens have had time to
        // finish.
        foreach (var view in _fragmentViews)
            _cardViews.Release(view);
        _fragmentViews.Clear();
    }

    /// i번째 조각의 자리 — 나란히 잡은 컬럼을 화면 한가운데로 옮긴다.
    private static Vector3 FragmentLayout(Vector3 center, int index, int count)
    {
        // Centres the row: with 3 fragments, offsets are -1, 0 and +1 columns, i.e. -1.5, 0 and
        // +1.5 units.
        var x = center.x + (index - (count - 1) * 0.5f) * FragmentColumnSpacing;
        var y = center.y + FragmentRaise;
        return new Vector3(x, y, center.z);
    }

    /// 날아드는 데스티네이션은 조각이 모이는 곳 — HUD의 카드 더미 자리다.
    private Vector3 FragmentDeckTarget()
    {
        var cam = Camera.main;
        if (cam == null) return Vector3.zero;
        var depth = -cam.transform.position.z;
        var point = _hudView.DeckScreenPosition;
        return cam.ScreenToWorldPoint(new Vector3(point.x, point.y, depth));
    }

    /// 적이 플레이어 영웅을 한 번 공격한다 — 느린 페이스에서는 자동 타이머를 멈춰 두므로 직접 쏜다. 착탄까지 기다린다.
    public async UniTask EnemyAttackHeroAsync(int damage, CancellationToken ct)
    {
        var hero = _levelState.PlayerCard;
        // Subscribe to the hit before scheduling it, so a damage command that runs quickly cannot
        // fire before anyone listens.
        var hit = _executor.Commands<CardDamageCommand>()
            .Where(c => c.Target == hero)
            .FirstAsync(ct).AsUniTask();
        // The damage lands after the projectile travel time; the await below waits for the first
        // damage command on the hero from any source.
        _scheduler.Schedule(new CardDamageCommand(hero, damage, _levelState.EnemyCard),
            _gameConfig.ProjectileTravelSeconds, hero);
        await hit;
    }

    /// 적이 부식을 비율까지 대포로 찬다. 한 발이 비율의 projectileCount으로 나눠져 intervalSeconds마다
    /// 쏘인다. 모든 포탄 착탄까지 기다린다.
    public async UniTask EnemyChannelCorruptionAsync(float target01, int projectileCount, float intervalSeconds, CancellationToken ct)
    {
        var enemy = _levelState.EnemyCard;

        // Fills only the gap up to the target: with max 100, current 20 and target01 0.5,
        // remaining is 30, and with 3 projectiles each adds 10.
        var remaining = _levelState.MaxCorruption * Mathf.Clamp01(target01) - _levelState.Corruption;
        // Nothing is fired when the meter is already at or above the target, or with no
        // projectiles.
        if (projectileCount <= 0 || remaining <= 0f)
            return;
        var step = remaining / projectileCount;

        // Listens before the first shot and completes after projectileCount enemy-sourced
        // corruption commands, which is the last landing.
        var allLanded = _executor.Commands<ModifyCorruptionCommand>()
            .Where(c => c.Source == enemy)
            .Take(projectileCount)
            .LastAsync(ct)
            .AsUniTask();

        for (var i = 0; i < projectileCount; i++)
        {
            _scheduler.Schedule(new ModifyCorruptionCommand(step, enemy),
                _gameConfig.ProjectileTravelSeconds);
            // The interval delay also runs after the last shot; the wait for allLanded covers the
            // remaining travel time.
            await UniTask.Delay(TimeSpan.FromSeconds(intervalSeconds), cancellationToken: ct);
        }
        await allLanded;
    }

    public UniTask AnimateBoardAsync(bool enemySide, CancellationToken ct)
    {
        return _boardView.AnimateAppearAsync(enemySide, ct);
    }

    public void ShowBoards()
    {
        _boardView.FinishAppear();
    }

    public void LockInput()
    {
        if (_input != null)
            _input.RestrictTo(Array.Empty<CardView>());
    }

    /// 허용한 뷰만 드래그 가능 — 그 밖(예: 적 손패)은 비활성. 조각 배치 단계에서 적 손패만 막을 때 쓴다.
    public void RestrictInputTo(params CardInstance[] cards)
    {
        // Cards without a view are dropped; if none remain, input is restricted to nothing, as in
        // LockInput.
        var views = cards.Select(c => _cardViews.TryGet(c)).Where(v => v != null).ToArray();
        _input.RestrictTo(views);
    }

    /// 말풍선 카드의 호버 연출을 끄고 켠다(Clickable.HoverSuppressed) — 손 조각에 적용하기
    public void SetHoverEnabled(CardInstance card, bool enabled)
    {
        if (card == null)
            return;
        var view = _cardViews.TryGet(card);
        if (view != null)
            view.HoverSuppressed = !enabled;
    }

    public void Unlock()
    {
        if (_input != null)
            _input.ClearRestriction();
    }

    public void SuspendEnemyClock(bool suspended)
    {
        if (_executor != null)
            _executor.EnqueueCommand(new SetEnemyClockSuspendedCommand(suspended));
    }

    public void SuspendAllyIntervals(bool suspended)
    {
        if (_executor != null)
            _executor.EnqueueCommand(new SetAllyIntervalsSuspendedCommand(suspended));
    }

    public void RevealEnemy()
    {
        var view = _cardViews.TryGet(_levelState.EnemyCard);
        if (view != null)
            view.gameObject.SetActive(true);
    }

    /// "드르륵 솟아"오는 연출로 적을 드러낸다 — AppearAnimation(솟음) 대신 SummoningAnimation(6배 확대). 연출 길이만큼 기다린다.
    public async UniTask RevealEnemyAsync(CancellationToken ct)
    {
        var view = _cardViews.TryGet(_levelState.EnemyCard);
        if (view == null)
            return;
        // Activated before the summoning animation, since an inactive object would not animate.
        if (!view.gameObject.activeSelf)
            view.gameObject.SetActive(true);
        var length = view.SummoningAnimation(EnemyRevealScale);
        await UniTask.Delay(TimeSpan.FromSeconds(length), cancellationToken: ct);
    }

    /// 마나 카운터를 화면에 연다.
    public void ShowManaCounter()
    {
        if (_manaCounter != null)
            _manaCounter.SetVisible(true);
    }

    /// 부식 계측기를 화면에 연다.
    public void ShowCorruptionMeter()
    {
        if (_corruptionMeter != null)
            _corruptionMeter.SetRevealed(true);
    }

    /// 부식 계측기가 target01(0~1)까지 차오른다 — 채움을 ModifyCorruption 명령으로 올려 다른 적과 같은 신호 위에 얹는다.
    public async UniTask AnimateCorruptionToAsync(float target01, float durationSeconds, CancellationToken ct)
    {
        if (_corruptionMeter == null)
            return;
        if (_executor != null)
        {
            // The delta may be negative, which lowers the meter to the target; it is skipped when
            // too small to matter.
            var v = _levelState.MaxCorruption * Mathf.Clamp01(target01) - _levelState.Corruption;
            if (Mathf.Abs(v) > 0.0001f)
                _executor.EnqueueCommand(new ModifyCorruptionCommand(v, null));
        }
        // The meter is animated directly as well as changed through the command, so its fill
        // follows the given duration.
        await _corruptionMeter.AnimateCorruptionToAsync(target01, durationSeconds, ct);
    }

    public void GrantMana(int amount)
    {
        if (_executor != null)
            _executor.EnqueueCommand(new PlayerManaModifyCommand(amount));
    }

    public void ResumeManaRegen()
    {
        if (_executor != null)
            _executor.EnqueueCommand(new SetManaRegenSuspendedCommand(false));
    }

    /// 손패에 처음 들어온 카드를 돌려준다.
    public async UniTask<CardInstance> WaitForCardDrawnAsync(CancellationToken ct)
    {
        // 손패에 더해진 카드도 손패 도착이다 — 첫 카드를 넘긴다.
        var drawn = _executor.Commands<CardMoveCommand>()
            .Where(c => c.ToZone == Zone.Hand)
            .Select(c => c.Target);
        // Cards added to hand without a move command also count; only the first added card is
        // returned.
        var cloned = _executor.Commands<CardAddToHandCommand>()
            .Where(c => c.Summoned.Count > 0)
            .Select(c => c.Summoned[0]);
        return await Observable.Merge(drawn, cloned).FirstAsync(ct).AsUniTask();
    }

    public UniTask WaitForCardDraggedAsync(CardInstance card, CancellationToken ct)
    {
        return _input.OnDragCard
            .Where(v => v != null && v == _cardViews.TryGet(card))
            .FirstAsync(ct).AsUniTask();
    }

    public UniTask WaitForCardPlayedAsync(CardInstance card, CancellationToken ct)
    {
        return _executor.Commands<CardMoveCommand>()
            .Where(c => c.Target == card && c.ToZone == Zone.Board)
            .FirstAsync(ct).AsUniTask();
    }

    public UniTask WaitForSpellCastAsync(CardInstance card, CancellationToken ct)
    {
        return _executor.Commands<CardMoveCommand>()
            .Where(c => c.Target == card && c.ToZone == Zone.Graveyard)
            .FirstAsync(ct).AsUniTask();
    }
}
