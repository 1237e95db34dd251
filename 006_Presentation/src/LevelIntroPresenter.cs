/*
 * Plays the opening sequence of a level on start, skipping tutorials and resumed levels. It waits
 * one frame, animates the enemy half of the hex board in and then the ally half, reveals the enemy
 * card, and then shows the level's goal text, or goes straight on if there is none. After the goal
 * is acknowledged, a collect-fragments win condition gets a showcase: its fragment cards are laid
 * out in two rows on screen and then flown to the HUD deck. Play begins after that showcase, or at
 * once for any other level. The awaited steps share one cancellation source, which Dispose
 * cancels, and cancellation ends the sequence silently.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using R3;
using Norvatia.DI;
using UnityEngine;

public sealed class LevelIntroPresenter : IDisposable
{
	private readonly CompositeDisposable _disposables = new CompositeDisposable();
	/// <summary>
	/// Its token is passed to every await in the intro sequence, so disposing the presenter stops a
	/// sequence that is still running.
	/// </summary>
	private readonly CancellationTokenSource _cts = new CancellationTokenSource();

	[Inject] private LevelService _levelService;
	[Inject] private LevelState _levelState;
	[Inject] private DisplayTextPresenter _displayText;
	[Inject] private CardViewsService _cardViews;
	[Inject] private LevelHudView _hudView;
	[Inject] private HexBoardView _boardView;

	private const float RevealScale = 1.3f;
	private const float AppearStagger = 0.05f;
	private const float AppearDuration = 0.25f;
	private const float HoldSeconds = 1.0f;
	private const float FlyDuration = 0.4f;
	/// <summary>
	/// World-space gaps between neighbouring fragment cards in a row and between the centres of the
	/// two rows, used by LayoutPosition.
	/// </summary>
	private const float ColumnSpacing = 1.5f;
	private const float RowSpacing = 1.8f;
	private const float FlyStagger = 0.05f;
	/// <summary>
	/// Passed to the enemy card's summoning animation; it is unrelated to the fragment reveal
	/// scale.
	/// </summary>
	private const float EnemyRevealScale = 6f;

	[Inject]
	private void Initialize()
	{
		_levelService.OnLevelStarted
			.Subscribe(_ => OnLevelStarted())
			.AddTo(_disposables);
	}

	private void OnLevelStarted()
	{
		// Tutorials and resumed levels skip the whole intro, so this class never calls BeginPlay
		// for them.
		if (_levelState.IsTutorial || _levelService.IsResuming)
		{
			return;
		}

		IntroSequenceAsync(_cts.Token).Forget();
	}

	private async UniTask IntroSequenceAsync(CancellationToken ct)
	{
		try
		{
			// Deferring one frame lets other OnLevelStarted subscribers finish their synchronous
			// setup first, whatever the subscription order. One of these is LevelPresenter
			// building the board and preparing its halves to appear.
			await UniTask.NextFrame(ct);
			await _boardView.AnimateAppearAsync(enemySide: true, ct);
			// Each half is fully awaited, so the ally side starts only after the enemy side
			// finishes.
			await _boardView.AnimateAppearAsync(enemySide: false, ct);
			await RevealEnemyAsync(ct);

			// A null current level or empty goal text skips the popup and acknowledges
			// immediately.
			var goalText = _levelState.CurrentLevel?.GoalText;
			if (string.IsNullOrEmpty(goalText))
			{
				OnGoalAcknowledged();
			}
			else
			{
				// Play only moves on once the display invokes this callback.
				_displayText.OpenLevelIntro(goalText, OnGoalAcknowledged);
			}
		}
		catch (OperationCanceledException)
		{
		}
	}

	private async UniTask RevealEnemyAsync(CancellationToken ct)
	{
		var view = _cardViews.TryGet(_levelState.EnemyCard);
		if (view == null)
		{
			return;
		}

		// On a fresh start LevelPresenter deactivates the enemy card view, so it must be
		// re-enabled before it can animate.
		if (!view.gameObject.activeSelf)
		{
			view.gameObject.SetActive(true);
		}

		// SummoningAnimation returns its length in seconds. The wait uses scaled time, so it
		// stretches with Time.timeScale and can be cancelled through ct.
		await UniTask.Delay(
			TimeSpan.FromSeconds(view.SummoningAnimation(EnemyRevealScale)),
			ignoreTimeScale: false,
			PlayerLoopTiming.Update,
			ct);
	}

	private void OnGoalAcknowledged()
	{
		// BeginPlay is deferred to the end of the fragment reveal only when the condition has a
		// fragment card to show.
		if (_levelState.WinCondition is CollectFragmentsWinCondition collectFragments
		    && collectFragments.FragmentCard != null)
		{
			PlayFragmentReveal(collectFragments, _levelService.BeginPlay);
			return;
		}

		_levelService.BeginPlay();
	}

	private void PlayFragmentReveal(CollectFragmentsWinCondition condition, Action onComplete)
	{
		var count = condition.FragmentCount;
		var screenCenter = ScreenCenter();
		var views = new List<CardView>(count);

		for (int i = 0; i < count; i++)
		{
			var instance = CardFactory.CreateInstance(condition.FragmentCard);
			// Each fragment is a new instance whose BaseCost is its 1-based position, e.g. four
			// fragments get costs 1 to 4.
			instance.State.BaseCost = i + 1;

			var view = _cardViews.GetOrCreate(instance);
			// Unparenting makes the world position from LayoutPosition apply directly.
			view.transform.SetParent(null, worldPositionStays: false);
			view.transform.position = LayoutPosition(screenCenter, i, count);
			view.transform.localScale = Vector3.one * RevealScale;
			view.SetZone(Zone.None);
			// Order 1 + i on the Hud layer draws later fragments above earlier ones.
			view.SetBaseSorting("Hud", order: 1 + i);
			view.AppearAnimation(i * AppearStagger, AppearDuration);
			views.Add(view);
		}

		// This is the moment the last card finishes appearing. For 4 fragments that is 3 × 0.05 +
		// 0.25 = 0.4 s, and the fly-out then starts after a further HoldSeconds, at 1.4 s.
		var flyStart = (count - 1) * AppearStagger + AppearDuration;
		var deck = DeckTarget();

		DOVirtual.DelayedCall(flyStart + HoldSeconds, () =>
		{
			for (int i = 0; i < views.Count; i++)
			{
				var view = views[i];
				float delay = i * FlyStagger;
				// Each card moves to the deck and shrinks to 0.1 over FlyDuration. Each one starts
				// FlyStagger after the one before it.
				view.transform.DOMove(deck, FlyDuration).SetEase(Ease.InBack).SetDelay(delay);
				view.transform.DOScale(0.1f, FlyDuration).SetEase(Ease.InBack).SetDelay(delay);
			}

			// This waits until the last card lands, e.g. 3 × 0.05 + 0.4 = 0.55 s for 4 cards. It
			// then returns every view to the service before signalling completion.
			DOVirtual.DelayedCall((views.Count - 1) * FlyStagger + FlyDuration, () =>
			{
				foreach (var view in views)
				{
					_cardViews.Release(view);
				}

				onComplete();
			});
		});
	}

	/// <summary>
	/// Puts ceil(count / 2) cards in the top row and the rest in the bottom row, each row centred
	/// on center.x. For count 5, the top row's x offsets are -1.5, 0 and 1.5, the bottom row's are
	/// -0.75 and 0.75, and the rows sit 0.9 above and below center.
	/// </summary>
	private static Vector3 LayoutPosition(Vector3 center, int index, int count)
	{
		int row0Count = Mathf.CeilToInt(count / 2f);
		bool topRow = index < row0Count;
		int col = topRow ? index : index - row0Count;
		int rowCount = topRow ? row0Count : count - row0Count;

		float x = center.x + (col - (rowCount - 1) * 0.5f) * ColumnSpacing;
		float y = center.y + (topRow ? RowSpacing * 0.5f : -RowSpacing * 0.5f);
		return new Vector3(x, y, center.z);
	}

	private static Vector3 ScreenCenter()
	{
		var camera = Camera.main;
		if (camera == null)
		{
			return Vector3.zero;
		}

		// The camera's distance to the world z = 0 plane is used as the depth, so for a camera
		// looking along +z the result lies on that plane. With no main camera the result is the
		// origin.
		float z = -camera.transform.position.z;
		var screen = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, z);
		return camera.ScreenToWorldPoint(screen);
	}

	private Vector3 DeckTarget()
	{
		var camera = Camera.main;
		if (camera == null)
		{
			return Vector3.zero;
		}

		float z = -camera.transform.position.z;
		// Same projection as ScreenCenter, applied to the HUD's deck position on screen.
		var screen = new Vector3(_hudView.DeckScreenPosition.x, _hudView.DeckScreenPosition.y, z);
		return camera.ScreenToWorldPoint(screen);
	}

	public void Dispose()
	{
		// The source is cancelled before it is disposed so a running intro observes cancellation.
		_cts.Cancel();
		_cts.Dispose();
		_disposables.Dispose();
	}
}
