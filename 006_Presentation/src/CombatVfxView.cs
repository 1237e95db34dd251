/*
 * Spawns and moves combat visuals. Projectiles tied to a scheduled entry are stored in _tracked
 * under that entry and placed each frame from the entry's own Progress01, so their flight follows
 * the combat clock rather than a tween. Land or Cancel removes the record. Crosshairs share the
 * same table but have no projectile, so Update skips them. Timed projectiles and damage numbers
 * run on DOTween alone and are never stored.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Norvatia.DI;
using TMPro;
using UnityEngine;

/// <summary>
/// Projectiles that follow scheduled entries until they land or are cancelled, timed projectiles
/// with an arrival callback, crosshair telegraphs and damage numbers.
/// </summary>
public class CombatVfxView : MonoBehaviour
{
    [SerializeField] private AttackProjectileView projectilePrefab;
    [SerializeField] private AttackProjectileView corruptionProjectilePrefab;
    [SerializeField] private AttackProjectileView sealProjectilePrefab;
    [SerializeField] private GameObject crosshairPrefab;
    [SerializeField] private TextMeshPro damageTextPrefab;
    [SerializeField] private AttackIndicatorAnimationConfig indicatorConfig;

    [Inject] private CardViewsService _cardViews;

    /// <summary>
    /// A record holds either a projectile with its endpoints and optional moving target, or only a
    /// crosshair, depending on which call created it.
    /// </summary>
    private sealed class Tracked
    {
        public AttackProjectileView View;
        public GameObject Crosshair;
        public Vector3 From, To;
        public Transform Target;
    }

    private readonly Dictionary<ScheduledCommandService.Entry, Tracked> _tracked = new();

    /// <summary>
    /// Direct projectiles keep Target so Update re-aims them at its current position. Corruption
    /// shots at 108 fly to a fixed point with no target.
    /// </summary>
    public void TrackProjectile(ScheduledCommandService.Entry e, Vector3 from, Transform target, int damages,
        bool enemySource, bool direct) =>
        Track(e, projectilePrefab, from, target.position, target, damages, direct);

    public void TrackCorruptionProjectile(ScheduledCommandService.Entry e, Vector3 from, Vector3 to, int amount,
        bool enemySource) =>
        Track(e, corruptionProjectilePrefab, from, to, null, amount, false);

    private void Track(ScheduledCommandService.Entry e, AttackProjectileView prefab, Vector3 from, Vector3 to,
        Transform target, int amount, bool direct)
    {
        var view = Instantiate(prefab, transform);
        view.Init(amount, direct);
        // Placing it at the entry's current progress keeps a projectile tracked mid-flight from
        // popping in at its source.
        view.SetProgress(from, to, e.Progress01);
        _tracked[e] = new Tracked { View = view, From = from, To = to, Target = target };
    }

    public void BeginCrosshair(ScheduledCommandService.Entry e)
    {
        // Only crosshair strikes get a marker. A missing card view leaves nothing tracked, so the
        // later Land or Cancel for this entry returns early.
        if (e.Command is not CrosshairStrikeCommand strike) return;
        CardView view = _cardViews.TryGet(strike.Target);
        if (view == null) return;
        // Parented to the card so the marker moves with it.
        _tracked[e] = new Tracked { Crosshair = Instantiate(crosshairPrefab, view.transform) };
    }

    public void Land(ScheduledCommandService.Entry e)
    {
        // Land lets the projectile play its arrival, while Cancel destroys it outright. Both do
        // nothing for an entry that was never tracked or was already removed.
        if (!_tracked.Remove(e, out Tracked t)) return;
        if (t.View != null) t.View.Arrive();
        if (t.Crosshair != null) Destroy(t.Crosshair);
    }

    public void Cancel(ScheduledCommandService.Entry e)
    {
        if (!_tracked.Remove(e, out Tracked t)) return;
        if (t.View != null) Destroy(t.View.gameObject);
        if (t.Crosshair != null) Destroy(t.Crosshair);
    }

    private void Update()
    {
        foreach ((ScheduledCommandService.Entry e, Tracked t) in _tracked)
        {
            if (t.View == null) continue;
            // A target destroyed in flight leaves the projectile heading to its last position.
            if (t.Target != null) t.To = t.Target.position;
            t.View.SetProgress(t.From, t.To, e.Progress01);
        }
    }

    public void ShowDamageIndicator(CardView view, int damages)
    {
        // Zero or negative damage shows no number. Damage 7 shows "-7", which is punched, then
        // faded after fadeDelay and destroyed when the fade ends.
        if (damages <= 0) return;
        var text = Instantiate(damageTextPrefab, view.transform.position, Quaternion.identity);
        text.text = $"-{damages}";
        text.transform.DOPunchScale(Vector3.one * indicatorConfig.punchScale, indicatorConfig.punchDuration,
            indicatorConfig.punchVibrato, 1f);
        text.DOFade(0f, indicatorConfig.fadeDuration).SetDelay(indicatorConfig.fadeDelay)
            .OnComplete(() => Destroy(text.gameObject));
    }

    public void FlyEnemyProjectile(Vector3 from, Vector3 to, float seconds, Action onArrive = null) =>
        Fly(projectilePrefab, from, to, seconds, onArrive);

    public void FlySealProjectile(Vector3 from, Vector3 to, float seconds, Action onArrive) =>
        Fly(sealProjectilePrefab, from, to, seconds, onArrive);

    private void Fly(AttackProjectileView prefab, Vector3 from, Vector3 to, float seconds, Action onArrive)
    {
        var view = Instantiate(prefab, transform);
        // Timed projectiles always show an amount of 1 as direct. A DOVirtual tween from 0 to 1
        // over seconds moves them, and onArrive, which may be null, runs after Arrive.
        view.Init(1, true);
        view.SetProgress(from, to, 0f);
        DOVirtual.Float(0f, 1f, seconds, t => view.SetProgress(from, to, t)).OnComplete(() =>
        {
            view.Arrive();
            onArrive?.Invoke();
        });
    }
}
