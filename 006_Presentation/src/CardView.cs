/*
 * Drives the on-screen look of one card by drawing it through its own camera into a private render
 * texture that a quad displays. Awake builds that texture and wraps it in a renderer, a material
 * controller and an animator. Bind resets the view and attaches a CardInstance. Each frame, Update
 * polls the instance's channel and charge state to drive material effects, and LateUpdate ticks
 * the renderer. Gameplay code calls the public methods to set zone, glows, board token and tweened
 * animations. The disappear paths end in NotifyDisappeared, which hides the object and fires
 * Disappeared once.
 */
using System;
using DG.Tweening;
using R3;
using TMPro;
using UnityEngine;

public class CardView : MonoBehaviour
{
    public CardInstance CardInstance { get; private set; }
    public Zone CurrentZone { get; private set; }
    /// <summary>
    /// Starts true; Bind derives it from side and type, SetZone(Zone.Collection) clears it, and
    /// ResetView sets it back to true.
    /// </summary>
    public bool IsDraggable { get; private set; } = true;
    public bool HoverSuppressed { get; set; }
    
    /// <summary>
    /// Changes only through UpdateVisualState, or through ResetView, which sets it to Idle; Update
    /// reads it every frame for the shadow and idle motion.
    /// </summary>
    public CardVisualState CurrentVisualState { get; private set; }
    /// <summary>
    /// Read once in Awake when the animator is built, so changing it later has no effect on that
    /// animator.
    /// </summary>
    [SerializeField] private float targetableHoveredScale = 1.1f;

    [SerializeField] private CardAnimationsConfig animationsConfig;
    [SerializeField] private UnityEngine.Rendering.SortingGroup sortingGroup;
    [SerializeField] private TextMeshPro healTextPrefab;
    [SerializeField] private Transform popTextSpawnRoot;
    /// <summary>
    /// The two dropable glows and the playable glow are kept exclusive: UpdatePlayableGlow keeps
    /// the playable one off while either dropable glow is active.
    /// </summary>
    [SerializeField] private GameObject dropableGlowEffect;
    [SerializeField] private GameObject dropableBoardGlowEffect;
    [SerializeField] private GameObject playableGlowEffect;

    /// <summary>
    /// These four glows may be left unassigned, because every use of them checks for null first.
    /// </summary>
    [SerializeField] private GameObject targetableGlowEffect;
    [SerializeField] private GameObject targetableHoveredGlowEffect;
    [SerializeField] private GameObject keepGlowEffect;
    [SerializeField] private GameObject hoveredGlowEffect;
    [SerializeField] private Transform shadowRoot;
    /// <summary>
    /// Both spark systems are optional and null-checked; SpellDisappearAnimation picks one by cost
    /// type.
    /// </summary>
    [SerializeField] private ParticleSystem spellDisappearSparks;
    [SerializeField] private ParticleSystem corruptionDisappearSparks;
    
    /// <summary>
    /// SetBoardToken zeroes its local position and rotation, which clears any offset or tilt left
    /// on it.
    /// </summary>
    public Transform visualRoot;
    [SerializeField] private Transform renderingRoot;

    [Header("Rendering")]
    [SerializeField] private int textureHeight = 512;
    [SerializeField] private int textureWidth = 512;
    [SerializeField] private MeshRenderer quadRenderer;
    [SerializeField] private Camera renderCamera;

    [SerializeField] private Collider2D col;
    [SerializeField] private Collider2D boardCol;
    [SerializeField] private CardFaceView cardFace;
    [SerializeField] private BoardToken boardToken;
    [SerializeField] private CardMovementEffects movementEffects;

    /// <summary>
    /// Owned by this view: it is created in Awake and released and destroyed in OnDestroy, so
    /// outside references to it go stale after that.
    /// </summary>
    private RenderTexture renderTexture;
    private CardMaterialController _materials;
    private CardAnimator _animator;

    /// <summary>
    /// _smoked blocks Glitch. _playable remembers the last playable-glow request so it can return
    /// after a dropable glow clears. _onBoard picks the active collider, and _ghost disables both
    /// colliders.
    /// </summary>
    private bool _smoked;
    private bool _playable;
    private bool _onBoard;
    private bool _ghost;

    /// <summary>
    /// Cached id of the shader's _Progress float, which the ability flash and ResetView share.
    /// </summary>
    private static readonly int Progress = Shader.PropertyToID("_Progress");
    private readonly CardRenderer _renderer = new();

    public int  SortingOrder      => sortingGroup.sortingOrder;
    public int  SortingLayerValue => SortingLayer.GetLayerValueFromID(sortingGroup.sortingLayerID);
    /// <summary>
    /// Set by the three disappear methods and cleared by NotifyDisappeared or ResetView; the
    /// animator's idle tick receives it.
    /// </summary>
    public bool IsDisappearing { get; private set; }

    /// <summary>
    /// One-shot: NotifyDisappeared removes every subscriber before invoking them.
    /// </summary>
    public event Action Disappeared;

    private void Awake()
    {
        Material baseMat = quadRenderer.sharedMaterial;

        // The 24-bit depth buffer, 8x MSAA and mipmap setting are all applied before Create(),
        // since the texture's format is fixed once it is created.
        renderTexture                = new RenderTexture(textureWidth, textureHeight, 24, RenderTextureFormat.ARGB32);
        renderTexture.antiAliasing   = 8;
        renderTexture.useMipMap      = false;
        renderTexture.Create();

        quadRenderer.material.mainTexture = renderTexture;
        quadRenderer.gameObject.SetActive(true);

        // Set up before the material controller, because that controller's requestRender callback
        // calls into this renderer.
        _renderer.Setup(renderCamera, renderTexture, quadRenderer);

        _materials = new CardMaterialController(
            quadRenderer,
            renderTexture,
            baseMat,
            requestRender: () => _renderer.RequestRender()
        );

        _animator = new CardAnimator(
            visualRoot,
            transform,
            shadowRoot,
            sortingGroup,
            animationsConfig,
            targetableHoveredScale
        );
    }

    /// <summary>
    /// Attaches the rendering hierarchy under the shared root, then requests and ticks a render
    /// immediately so the texture updates this frame instead of waiting for LateUpdate.
    /// </summary>
    public void BindRenderingRoot(CardRendersRoot rendersRoot)
    {
        rendersRoot.Attach(renderingRoot.transform);
        _renderer.RequestRender();
        _renderer.Tick(isActiveAndEnabled);
    }

    private void OnEnable()  => _renderer.RequestRender();
    private void OnDisable() => _renderer.Reset();

    /// <summary>
    /// Detaches the texture from the camera before releasing it so the camera never points at a
    /// destroyed texture.
    /// </summary>
    private void OnDestroy()
    {
        _materials?.Dispose();

        if (renderCamera != null)
            renderCamera.targetTexture = null;

        if (renderTexture != null)
        {
            if (renderTexture.IsCreated())
                renderTexture.Release();
            UnityEngine.Object.Destroy(renderTexture);
            renderTexture = null;
        }
    }

    /// <summary>
    /// LateUpdate runs after every Update, so state and material changes made this frame are drawn
    /// in the same frame.
    /// </summary>
    private void LateUpdate()
    {
        _renderer.Tick(isActiveAndEnabled);
    }

    /// <summary>
    /// Tween handles are kept so restarts and ResetView can kill them; the _was flags hold last
    /// frame's state so the end of a channel or charge can be detected.
    /// </summary>
    private Tween abilityFXTween;
    private Tween channelFlashTween;
    private Tween chargeFlashTween;
    private Tween shineTween;
    private Tween disappearTween;
    private bool _wasChanneling;
    private bool _wasCharging;
    
    private void Update()
    {
        _animator.UpdateShadow(CurrentVisualState, CurrentZone, transform.position);
        _animator.TickIdle(_onBoard, IsDisappearing, CurrentVisualState);
        UpdateChannel();
        UpdateCharge();
    }
    
    /// <summary>
    /// A card counts as charging only in hand, with a charge ability and with ChargeElapsed above
    /// zero. While IsCharging is true, the material shows the progress. On the frame IsCharging
    /// turns false, the flash plays once.
    /// </summary>
    private void UpdateCharge()
    {
        bool charging = CardInstance != null &&
                        CardInstance.HasCharge &&
                        CurrentZone == Zone.Hand &&
                        CardInstance.State.ChargeElapsed > 0f;

        // On leaving the charging condition, the flash is killed without completing and the charge
        // material is ended, but only if the material is still charging.
        if (!charging)
        {
            if (_materials.IsCharging)
            {
                chargeFlashTween?.Kill(false);
                chargeFlashTween = null;
                _materials.EndCharge();
            }
            _wasCharging = false;
            return;
        }

        if (CardInstance.IsCharging)
        {
            _materials.SetCharge(CardInstance.ChargeProgress01, 0f);
            _wasCharging = true;
        }
        else if (_wasCharging)
        {
            _wasCharging = false;
            PlayChargeFlash();
        }
    }
    
    /// <summary>
    /// The flash ramps from 0 to 1 in 0.06 s, then decays back to 0 over 0.5 s with OutQuad, for
    /// 0.56 s in all. Progress is held at 1 throughout, and EndCharge is left to UpdateCharge.
    /// </summary>
    private void PlayChargeFlash()
    {
        chargeFlashTween?.Kill(false);
        var seq = DOTween.Sequence();
        seq.Append(DOVirtual.Float(0f, 1f, 0.06f,
            v => _materials.SetCharge(1f, v)));
        seq.Append(DOVirtual.Float(1f, 0f, 0.5f,
            v => _materials.SetCharge(1f, v)).SetEase(Ease.OutQuad));
        chargeFlashTween = seq;
        
        BumpAnimation();
    }
    
    /// <summary>
    /// The shadow is hidden while channelling and comes back when the card leaves the hand or when
    /// the end flash completes.
    /// </summary>
    private void UpdateChannel()
    {
        if (CardInstance == null || !CardInstance.HasChannel || CurrentZone != Zone.Hand)
        {
            // If the flash already cleared _wasChanneling, this branch does nothing and the
            // flash's OnComplete ends the effect.
            if (_wasChanneling)
            {
                _wasChanneling = false;
                _materials.EndChannel();
                shadowRoot.gameObject.SetActive(true);
            }
            return;
        }

        if (CardInstance.IsChannelling)
        {
            if (!_wasChanneling)
                shadowRoot.gameObject.SetActive(false);
            _materials.SetChannel(CardInstance.ChannelProgress01, 0f);
            _wasChanneling = true;
        }
        else if (_wasChanneling)
        {
            _wasChanneling = false;
            PlayChannelFlash();
        }
    }
    
    /// <summary>
    /// The flash fades from 1 to 0 over 0.35 s; only its OnComplete ends the channel material and
    /// restores the shadow.
    /// </summary>
    private void PlayChannelFlash()
    {
        channelFlashTween?.Kill(false);
        channelFlashTween = DOVirtual.Float(1f, 0f, 0.35f,
            v => _materials.SetChannel(1f, v))
            .OnComplete(() =>
            {
                _materials.EndChannel();
                shadowRoot.gameObject.SetActive(true);
            });
    }

    /// <summary>
    /// Restarting kills the previous shine, and the render request covers the whole duration.
    /// </summary>
    public void PlayShine(float duration)
    {
        shineTween?.Kill();
        shineTween = DOVirtual.Float(0f, 1f, duration, v => _materials.SetShine(v))
            .OnComplete(() => _materials.EndShine());
        _renderer.RequestRender(duration);
    }

    /// <summary>
    /// The fade starts only after the shine finishes, and NotifyDisappeared fires at the end of the
    /// fade. For example, shine 0.3 and fade 0.5 give 0.8 s, matching the render request.
    /// </summary>
    public void ShineAndVanish(float shineDuration, float fadeDuration)
    {
        IsDisappearing = true;

        shineTween?.Kill();
        HideAllGlows();
        shadowRoot.gameObject.SetActive(false);
        _renderer.RequestRender(shineDuration + fadeDuration);

        var seq = DOTween.Sequence();
        seq.Append(DOVirtual.Float(0f, 1f, shineDuration, v => _materials.SetShine(v)));
        seq.AppendCallback(() => _materials.EndShine());
        seq.AppendCallback(() =>
        {
            // Kills earlier tweens on the material so a leftover fade cannot compete with this
            // one.
            if (quadRenderer.material != null)
                quadRenderer.material.DOKill();
            quadRenderer.material
                .DOFade(0f, fadeDuration)
                .SetEase(Ease.InQuad)
                .OnComplete(NotifyDisappeared);
        });

        shineTween = seq;
    }

    /// <summary>
    /// Face and token are shown opposite to each other, and the shadow and movement effects are
    /// turned off on the board.
    /// </summary>
    public void SetBoardToken(bool on)
    {
        _onBoard = on;

        if (on) boardToken.Bind(CardInstance);
        boardToken.SetVisible(on);

        cardFace.SetVisible(!on);
        shadowRoot.gameObject.SetActive(!on);
        movementEffects.enabled = !on;

        if (on)
        {
            visualRoot.localPosition    = Vector3.zero;
            visualRoot.localEulerAngles = Vector3.zero;
        }

        RefreshCollider();
        _renderer.RequestRender();
    }

    private void RefreshToken()
    {
        if (CardInstance != null) boardToken.Refresh(CardInstance);
    }
    
    public void SetDragGhost(bool ghost)
    {
        _ghost = ghost;
        RefreshCollider();
    }
    
    /// <summary>
    /// At most one collider is enabled: the hand collider off the board, the board collider on it,
    /// and neither while dragging as a ghost.
    /// </summary>
    private void RefreshCollider()
    {
        col.enabled      = !_ghost && !_onBoard;
        boardCol.enabled = !_ghost && _onBoard;
    }
    
    public void SetColliderTrigger(bool isTrigger)
    {
        col.isTrigger      = isTrigger;
        boardCol.isTrigger = isTrigger; 
    }
    
    public void PlayBoardLandAnimation() => _animator.BoardLand();
    
    /// <summary>
    /// Kills every stored tween without completing it first, so their OnComplete callbacks cannot
    /// re-apply effects after the reset. CardInstance is left bound.
    /// </summary>
    public void ResetView()
    {
        abilityFXTween?.Kill();
        abilityFXTween = null;
        channelFlashTween?.Kill(); channelFlashTween = null; _wasChanneling = false;
        chargeFlashTween?.Kill(); chargeFlashTween = null; _wasCharging = false;
        shineTween?.Kill(); shineTween = null;
        disappearTween?.Kill(); disappearTween = null;

        // Stops tweens that target the renderer or its material, such as the summon progress and
        // the fades.
        quadRenderer.DOKill(false);
        if (quadRenderer.material != null)
            quadRenderer.material.DOKill(false);
        
        HideAllGlows();
        cardFace.SetHealthVisible(true);
        movementEffects.Bind(null);
        shadowRoot.gameObject.SetActive(true);
        _animator.Reset();

        if (spellDisappearSparks != null)
        {
            spellDisappearSparks.Stop();
            spellDisappearSparks.Clear();
        }

        if (corruptionDisappearSparks != null)
        {
            corruptionDisappearSparks.Stop();
            corruptionDisappearSparks.Clear();
        }

        quadRenderer.gameObject.SetActive(true);
        _smoked = false;

        // The base material is applied first, so the alpha and _Progress resets below land on the
        // material that will be shown.
        _materials.ApplyBase();

        quadRenderer.material.color = new Color(
            quadRenderer.material.color.r,
            quadRenderer.material.color.g,
            quadRenderer.material.color.b,
            1f
        );
        quadRenderer.material.SetFloat(Progress, 0f);

        // The zone, drag and board flags are cleared here, so callers that need them kept
        // (TransformAnimation) must save them first.
        CurrentZone            = default;
        IsDraggable            = true;
        HoverSuppressed        = false;
        IsDisappearing         = false;
        CurrentVisualState     = CardVisualState.Idle;
        _ghost                 = false;
        _onBoard               = false;
        RefreshCollider();
        _renderer.Reset();
        _renderer.RequestRender();
    }

    public void SetFrozen(float amount) => _materials.SetFrozen(amount);

    /// <summary>
    /// Used only by SpellDisappearAnimation; it also hides the shadow.
    /// </summary>
    private void ConvertToSpectral(bool corrupted = false)
    {
        shadowRoot.gameObject.SetActive(false);

        if (corrupted) _materials.ApplySpectralCorrupted();
        else _materials.ApplySpectral();
    }

    public void SetSpectral(bool active)
    {
        if (active)
            _materials.ApplySpectral();
        else
            _materials.ApplyBase();
    }

    /// <summary>
    /// Skipped while frozen or smoked. The delayed restore checks again, so a freeze or smoke that
    /// starts during the glitch keeps its material.
    /// </summary>
    public void Glitch(float duration)
    {
        if (_materials.IsFrozen || _smoked) return;

        _materials.ApplyGlitch();
        _renderer.RequestRender(duration);

        DOVirtual.DelayedCall(duration, () =>
        {
            if (_materials.IsFrozen || _smoked) return;
            _materials.ApplyBase();
        });
    }
    
    /// <summary>
    /// EnterSmoke and ExitSmoke are idempotent, because each returns early when already in the
    /// requested state.
    /// </summary>
    public void EnterSmoke()
    {
        if (_smoked) return;
        _smoked = true;
        _materials.ApplySmoke();
    }

    public void ExitSmoke()
    {
        if (!_smoked) return;
        _smoked = false;
        _materials.ApplyBase();
    }

    /// <summary>
    /// Returns the scaled duration so callers can wait for it; for example, summoningDuration 0.5
    /// with durationScale 2 gives 1 s. The shadow is restored to its earlier state only when
    /// hideShadow hid it.
    /// </summary>
    public float SummoningAnimation(float durationScale = 1f, bool hideShadow = false)
    {
        float duration = animationsConfig.summoningDuration * durationScale;
        _renderer.RequestRender(duration);

        bool shadowWasActive = shadowRoot.gameObject.activeSelf;
        if (hideShadow) shadowRoot.gameObject.SetActive(false);
        
        _materials.ApplySummon();
        quadRenderer.gameObject.SetActive(true);

        quadRenderer.material.DOFloat(1f, "_Progress", duration)
            .From(0f)
            .SetEase(animationsConfig.summoningEasing)
            .OnComplete(() =>
            {
                _materials.ApplyBase();
                if (hideShadow) shadowRoot.gameObject.SetActive(shadowWasActive);
            });

        return duration;
    }

    public void TransformAnimation()
    {
        if (CardInstance == null) return;

        // Resets first, then rebinds the same instance, so the face and token show the transformed
        // data before the ability punch plays; the card keeps its zone, drag rule and board token.
        Zone zone = CurrentZone;
        bool draggable = IsDraggable, onBoard = _onBoard;
        ResetView();
        CurrentZone = zone;
        IsDraggable = draggable;
        SetBoardToken(onBoard);
        cardFace.Bind(CardInstance);
        RefreshToken();
        _renderer.RequestRender();
        // Runs last, so the punch and flash play over the rebound face.
        TriggerAbilityAnimation();
    }

    /// <summary>
    /// Forces a render before returning, so the texture holds current content; every call returns
    /// the same view-owned texture.
    /// </summary>
    public RenderTexture GetRenderTexture()
    {
        _renderer.RequestRender();
        _renderer.ForceRender();
        return renderTexture;
    }

    /// <summary>
    /// Only the quad is hidden; SummoningAnimation and ResetView turn it back on.
    /// </summary>
    public void Hide()  => quadRenderer.gameObject.SetActive(false);
    
    /// <summary>
    /// ResetView runs first so no effect from a previous card survives. The card is dereferenced,
    /// so it must not be null, and the view starts in face mode.
    /// </summary>
    public void Bind(CardInstance card)
    {
        ResetView();
        CardInstance   = card;
        // Only enemy character cards cannot be dragged; every other card can.
        IsDraggable    = !card.IsEnemySide() || card.Definition.Type != CardType.Character;
        
        cardFace.Bind(card);
        movementEffects.Bind(card);
        SetBoardToken(false);
        _renderer.RequestRender();
    }

    public void RefreshStats()
    {
        cardFace.Refresh(CardInstance);
        RefreshToken();
        _renderer.RequestRender();
    }

    public void SetBaseSorting(string layerName, int order)
        => _animator.SetBaseSorting(layerName, order);

    /// <summary>
    /// A spectral card is shown spectral only in hand and only when its Id is not "spectral_image";
    /// in any other case the base material is applied.
    /// </summary>
    public void SetZone(Zone z)
    {
        CurrentZone = z;
        // Zone.Collection disables dragging, hides the cost and makes the colliders solid; other zones
        // leave IsDraggable as it was.
        if (z == Zone.Collection) IsDraggable = false;

        // In the collection, colliders are solid (not triggers); in every other zone, both are
        // triggers.
        cardFace.SetCostVisible(!(z == Zone.Collection));
        SetColliderTrigger(!(z == Zone.Collection));
        
        if (CardInstance != null && CardInstance.State.IsSpectral)
            SetSpectral(z == Zone.Hand && CardInstance.Definition.Id != "spectral_image");
        
        _renderer.RequestRender();
    }

    public void SetHandFanRotation(float angle, float duration)
        => _animator.SetHandFanRotation(angle, duration);

    public void ResetHandFanRotation()
        => _animator.ResetHandFanRotation();

    /// <summary>
    /// Repeated states are ignored. The shadow is updated right away instead of waiting for the
    /// next Update.
    /// </summary>
    public void UpdateVisualState(CardVisualState visualState)
    {
        if (visualState == CurrentVisualState) return;

        _animator.ApplyVisualState(visualState, CurrentZone);
        CurrentVisualState = visualState;
        _animator.UpdateShadow(CurrentVisualState, CurrentZone, transform.position);
    }

    /// <summary>
    /// The first three glows are required and are not null-checked.
    /// </summary>
    private void HideAllGlows()
    {
        playableGlowEffect.SetActive(false);
        dropableGlowEffect.SetActive(false);
        dropableBoardGlowEffect.SetActive(false);
        if (targetableGlowEffect      != null) targetableGlowEffect.SetActive(false);
        if (targetableHoveredGlowEffect != null) targetableHoveredGlowEffect.SetActive(false);
        if (keepGlowEffect            != null) keepGlowEffect.SetActive(false);
        if (hoveredGlowEffect         != null) hoveredGlowEffect.SetActive(false);
    }

    /// <summary>
    /// The request is stored even while suppressed, so UpdateDropableGlow(false) can bring the
    /// playable glow back.
    /// </summary>
    public void UpdatePlayableGlow(bool active)
    {
        _playable = active;
        if (dropableGlowEffect.activeSelf || dropableBoardGlowEffect.activeSelf)
            active = false;
        playableGlowEffect.SetActive(active);
    }

    /// <summary>
    /// The pop from 1.2 to 1 over 0.2 s plays only if the glow actually came on.
    /// </summary>
    public void FlashPlayableGlow()
    {
        UpdatePlayableGlow(true);
        if (playableGlowEffect.activeSelf)
            playableGlowEffect.transform.DOScale(1f, 0.2f).From(1.2f);
    }

    /// <summary>
    /// Moves the playable glow and all its children onto the card face's content layer; nothing
    /// here moves them back.
    /// </summary>
    public void CaptureGlowInRender()
    {
        int targetLayer = cardFace.ContentLayer;
        SetLayerRecursive(playableGlowEffect.transform, targetLayer);
    }

    /// <summary>
    /// Depth-first: each child is visited through its Transform enumeration.
    /// </summary>
    private static void SetLayerRecursive(Transform target, int layer)
    {
        target.gameObject.layer = layer;
        foreach (Transform child in target)
            SetLayerRecursive(child, layer);
    }

    public void UpdateDropableGlow(bool active)
    {
        // Character cards use the board drop glow and all other cards the regular one; both are cleared
        // first so only one can ever be shown.
        GameObject glow = CardInstance != null && CardInstance.Definition.Type == CardType.Character
            ? dropableBoardGlowEffect
            : dropableGlowEffect;

        dropableGlowEffect.SetActive(false);
        dropableBoardGlowEffect.SetActive(false);

        // Clearing the dropable glow restores the playable glow if it was last requested on.
        if (!active)
        {
            if (_playable) UpdatePlayableGlow(true);
            return;
        }

        glow.SetActive(true);
        glow.transform.DOScale(1f, 0.2f).From(1.2f);
        playableGlowEffect.SetActive(false);
    }

    /// <summary>
    /// Turning targetable off also clears the hovered variant; turning it on pops its scale.
    /// </summary>
    public void UpdateTargetableGlow(bool active)
    {
        if (targetableGlowEffect == null) return;
        targetableGlowEffect.SetActive(active);
        if (active)
            targetableGlowEffect.transform.DOScale(1f, 0.2f).From(1.2f);
        if (!active && targetableHoveredGlowEffect != null)
            targetableHoveredGlowEffect.SetActive(false);
    }

    public void UpdateKeepGlow(bool active)
    {
        if (keepGlowEffect == null) return;
        keepGlowEffect.SetActive(active);
    }

    /// <summary>
    /// Swaps the base and hovered targetable glows; passing false turns the base targetable glow
    /// on.
    /// </summary>
    public void SetTargetableHovered(bool hovered)
    {
        if (targetableGlowEffect != null)
            targetableGlowEffect.SetActive(!hovered);
        if (targetableHoveredGlowEffect != null)
            targetableHoveredGlowEffect.SetActive(hovered);

        SetHoverScale(hovered);
    }

    public void SetHoveredGlow(bool hovered)
    {
        if (hoveredGlowEffect != null)
            hoveredGlowEffect.SetActive(hovered);
        SetHoverScale(hovered);
    }

    public void SetHoverScale(bool hovered) => _animator.HoverScale(hovered);

    public void BumpAnimation() => _animator.Bump();
    
    public void TakeDamagesAnimation(int newHealth, CardStatState healthState)
    {
        _renderer.RequestRender(animationsConfig.healthTextScaleDuration);
        cardFace.AnimateDamage(newHealth, healthState);
        RefreshToken();
    }

    /// <summary>
    /// The heal text pops up with a jump and scale, then fades over the second half of popDuration
    /// and destroys itself; for example, popDuration 1 fades it from 0.5 s to 1 s.
    /// </summary>
    public void HealAnimation(int newHealth, int healAmount, CardStatState state)
    {
        _renderer.RequestRender(0.2f);
        cardFace.AnimateHeal(newHealth, state);
        RefreshToken();

        Vector2 jumpPos = new Vector2(popTextSpawnRoot.position.x, popTextSpawnRoot.position.y) + animationsConfig.popJumpPos;
        var healText = Instantiate(healTextPrefab, popTextSpawnRoot.position, Quaternion.identity);

        healText.text = $"+{healAmount}";
        healText.transform.DOJump(jumpPos, animationsConfig.popJumpPower, 1, animationsConfig.popDuration).SetEase(Ease.OutCubic);
        healText.transform.DOScale(1, animationsConfig.popDuration).From(animationsConfig.popStartScale);
        healText.DOFade(0, animationsConfig.popDuration * 0.5f).SetDelay(animationsConfig.popDuration * 0.5f)
            .OnComplete(() => Destroy(healText.gameObject));
    }

    public void BuffAnimation() => _animator.Buff();

    public void AppearAnimation(float delay = 0f, float duration = 0.25f)
        => _animator.Appear(delay, duration);

    /// <summary>
    /// Kills tweens on the visual root, the transform and the material so nothing fights the
    /// collapse, then scales to zero and fades together over dyingDuration.
    /// </summary>
    public void DisappearAnimation()
    {
        IsDisappearing = true;
        _renderer.RequestRender(animationsConfig.dyingDuration);
        HideAllGlows();
        shadowRoot.gameObject.SetActive(false);

        visualRoot.DOKill();
        transform.DOKill();
        if (quadRenderer.material != null)
            quadRenderer.material.DOKill();

        var seq = DOTween.Sequence();
        seq.Join(transform.DOScale(Vector3.zero, animationsConfig.dyingDuration).SetEase(Ease.InQuad));
        seq.Join(quadRenderer.material.DOFade(0f, animationsConfig.dyingDuration));
        seq.OnComplete(() => NotifyDisappeared());
        disappearTween = seq;
    }

    /// <summary>
    /// Waits for the longer of the fade and the spark linger before notifying; for example, fade
    /// 0.4 and linger 1.0 give 1.0 s, so the sparks can finish.
    /// </summary>
    public void SpellDisappearAnimation()
    {
        IsDisappearing = true;
        float duration = animationsConfig.spellDisappearFadeDuration;
        _renderer.RequestRender(duration);
        _playable = false;
        HideAllGlows();

        visualRoot.DOKill();
        transform.DOKill();
        if (quadRenderer.material != null)
            quadRenderer.material.DOKill();

        // Corruption-cost cards use the corrupted spectral material and sparks, and all others the
        // regular ones.
        bool corrupted = CardInstance != null && CardInstance.Definition.CostType == CardCostType.Corruption;
        ConvertToSpectral(corrupted);

        ParticleSystem sparks = corrupted ? corruptionDisappearSparks : spellDisappearSparks;
        if (sparks != null)
        {
            // Clearing before Play restarts the sparks from empty.
            sparks.Clear();
            sparks.Play();
        }

        quadRenderer.material.DOFade(0f, duration).SetEase(Ease.InQuad);

        disappearTween = DOVirtual.DelayedCall(Mathf.Max(duration, animationsConfig.spellDisappearSparkLinger), () => NotifyDisappeared());
    }

    /// <summary>
    /// The object is deactivated before the callbacks run. Copying and clearing the event first
    /// means each handler runs once, and any re-subscription waits for the next disappearance.
    /// </summary>
    private void NotifyDisappeared()
    {
        IsDisappearing = false;
        gameObject.SetActive(false);
        var cb = Disappeared;
        Disappeared = null;
        cb?.Invoke();
    }

    public void TriggerAbilityAnimation()
    {
        _renderer.RequestRender(animationsConfig.abilityFxDuration);
        _animator.AbilityPunch();

        // Complete() jumps the previous flash to its end, which fires its OnComplete and resets
        // _Progress to 0 before the new one starts.
        abilityFXTween?.Complete();
        abilityFXTween = DOVirtual.Float(0f, 1f, animationsConfig.abilityFxDuration, value =>
        {
            quadRenderer.material.SetFloat(Progress, value);
        }).OnComplete(() =>
        {
            quadRenderer.material.SetFloat(Progress, 0f);
        });
    }

    public void PlopAnimation() => _animator.Plop();

    /// <summary>
    /// Nothing happens when the face reports no animation; the token is refreshed only for health,
    /// since that is the stat it shows.
    /// </summary>
    public void ModifyStatAnimation(CardStat stat, int newValue, CardStatState state)
    {
        if (!cardFace.AnimateStat(stat, newValue, state)) return;
        if (stat == CardStat.Health) RefreshToken();
        _renderer.RequestRender(0.25f);
    }

    /// <summary>
    /// The render request covers 0.25 s, and only when the face actually animates the decay.
    /// </summary>
    public void CostDecayAnimation(int newValue, CardStatState state)
    {
        if (!cardFace.AnimateCostDecay(newValue, state)) return;
        _renderer.RequestRender(0.25f);
    }
}
