/*
 * Sets up the level scene each time a level starts: it builds the hex board from the ally and
 * enemy grids, prepares decor and the mana counter, attaches the enemy card view to the board, and
 * fades in from black. On a fresh start it hides the enemy card and both board halves so
 * LevelIntroPresenter can animate them in. Clicking the HUD deck opens an overlay of the current
 * deck.
 */
using System;
using Cysharp.Threading.Tasks;
using R3;
using Norvatia.DI;
using UnityEngine;

public class LevelPresenter : IDisposable
{
	[Inject] private LevelHudView _hudView;
	[Inject] private LevelDecorView _decorView;
	[Inject] private HexBoardView _boardView;
	[Inject] private CardViewsService _cardViews;
	[Inject] private ManaCounterView _manaCounter;
	[Inject] private LevelService _levelService;
	[Inject] private LevelState _levelState;
	[Inject] private DeckOverlayView _deckOverlay;
	[Inject] private ScreenFader _screenFader;

	private readonly CompositeDisposable _disposables = new CompositeDisposable();

	[Inject]
	public void Initialize()
	{
		_levelService.OnLevelStarted
			.Subscribe(_ => SetupForLevel())
			.AddTo(_disposables);

		_hudView.OnDeckClicked
			.ThrottleFirst(TimeSpan.FromSeconds(0.2f))
			.Subscribe(_ => _deckOverlay.Show(_levelState.Deck))
			.AddTo(_disposables);
	}

	private void SetupForLevel()
	{
		_boardView.Build(_levelState.AllyGrid, _levelState.EnemyGrid);
		_decorView.Setup(_levelState.CurrentLevel);
		_manaCounter.InitMaxMana(_levelState.MaxMana);

		var enemyCardView = _cardViews.GetOrCreate(_levelState.EnemyCard);
		_boardView.Attach(enemyCardView, _levelState.Board);

		// A resumed level keeps the board and enemy card visible, matching LevelIntroPresenter
		// skipping its intro for resumes.
		if (!_levelService.IsResuming)
		{
			enemyCardView.gameObject.SetActive(false);
			_boardView.PrepareAppear(enemySide: false);
			_boardView.PrepareAppear(enemySide: true);
		}

		if (_levelState.IsTutorial)
		{
			_manaCounter.SetVisible(false);
		}

		_screenFader.FadeFromBlackAsync(0.35f).Forget();
	}

	public void Dispose()
	{
		_disposables.Dispose();
	}
}
