/*
 * Switches the material on one card's quad, which displays a render texture, between a base look,
 * several one-off looks and four temporary effects. Apply puts a fresh copy of a template on the
 * quad, destroys the copy it replaces, forgets every saved pre-effect material and clears all
 * effect flags. Freeze, channel, charge and shine each save the quad's current material on their
 * first call and swap in an effect material, built on first use and bound to the same render
 * texture. They update shader floats on every call and restore the saved material when the effect
 * ends. Each material swap calls the render callback given at construction, and Dispose destroys
 * the four effect materials.
 */
using UnityEngine;

public sealed class CardMaterialController
{
    /// <summary>
    /// Property IDs are looked up once and shared by all instances.
    /// </summary>
    private static readonly int FreezeId = Shader.PropertyToID("_Freeze");
    private static readonly int ChannelId = Shader.PropertyToID("_Channel");
    private static readonly int ChargeId = Shader.PropertyToID("_Charge");
    private static readonly int FlashId = Shader.PropertyToID("_Flash");
    private static readonly int ShineId = Shader.PropertyToID("_Shine");

    private readonly MeshRenderer _quad;
    private readonly RenderTexture _renderTexture;
    private readonly Material _base;
    private readonly System.Action _requestRender;

    /// <summary>
    /// Each effect keeps its own material, built on first use, together with the quad's material
    /// from just before the effect started, which its end call restores.
    /// </summary>
    private Material _frozen;
    private Material _preFreeze;

    private Material _channel;
    private Material _preChannel;

    private Material _charge;
    private Material _preCharge;

    private Material _spectral;
    private Material _spectralCorrupted;
    private Material _summon;
    private Material _smoke;
    private Material _glitch;

    private Material _shine;
    private Material _shineTemplate;
    private Material _preShine;

    /// <summary>
    /// The effect flags are independent. Starting one effect while another runs saves the running
    /// effect's material as the one to return to.
    /// </summary>
    public bool IsFrozen { get; private set; }
    public bool IsChanneling { get; private set; }
    public bool IsCharging { get; private set; }
    public bool IsShining { get; private set; }

    public CardMaterialController(MeshRenderer quad, RenderTexture renderTexture, Material baseMaterial,
        System.Action requestRender)
    {
        _quad = quad;
        _renderTexture = renderTexture;
        _base = baseMaterial;
        _requestRender = requestRender;
    }

    public void Apply(Material template)
    {
        Material previous = _quad.sharedMaterial;
        // Each Apply makes a fresh instance; the one replaced, and the saved pre-effect ones dropped
        // below, are destroyed unless it is the shared base material.
        _quad.material = new Material(template) { mainTexture = _renderTexture };
        foreach (Material replaced in new[] { previous, _preFreeze, _preChannel, _preCharge, _preShine })
        {
            if (replaced != null && replaced != _base)
            {
                Object.Destroy(replaced);
            }
        }

        // Clearing every flag means the next Set call treats its effect as new and saves the fresh
        // material from this Apply.
        IsFrozen = false;
        _preFreeze = null;

        IsChanneling = false;
        _preChannel = null;

        IsCharging = false;
        _preCharge = null;

        IsShining = false;
        _preShine = null;

        _requestRender();
    }

    public void ApplyBase() => Apply(_base);
    public void ApplySpectral() => Apply(Spectral);
    public void ApplySpectralCorrupted() => Apply(SpectralCorrupted);
    public void ApplySummon() => Apply(Summon);
    public void ApplySmoke() => Apply(Smoke);
    public void ApplyGlitch() => Apply(Glitch);

    public void SetFrozen(float amount)
    {
        // Clamped first, so a negative amount counts as unfreezing.
        amount = Mathf.Clamp01(amount);

        if (amount <= 0f)
        {
            // Unfreezing while not frozen does nothing, not even a render request.
            if (IsFrozen)
            {
                IsFrozen = false;
                if (_preFreeze != null)
                {
                    _quad.material = _preFreeze;
                }

                _requestRender();
            }

            return;
        }

        if (!IsFrozen)
        {
            IsFrozen = true;
            // Saved only on the transition into frozen; later calls just update the amount.
            _preFreeze = _quad.material;
            if (_frozen == null)
            {
                // Built once from the Resources template and reused across freezes; Dispose
                // destroys it.
                _frozen = new Material(Resources.Load<Material>("Materials/FrozenCard"))
                {
                    mainTexture = _renderTexture
                };
            }

            _quad.material = _frozen;
            _requestRender();
        }

        // Runs on every positive call, including the first, so the shader always gets the latest
        // amount.
        _frozen.SetFloat(FreezeId, amount);
    }

    public void SetChannel(float progress, float flash)
    {
        if (!IsChanneling)
        {
            IsChanneling = true;
            _preChannel = _quad.material;
            if (_channel == null)
            {
                _channel = new Material(Resources.Load<Material>("Materials/CardChannelling"))
                    { mainTexture = _renderTexture };
            }

            _quad.material = _channel;
            _requestRender();
        }

        // Progress and flash are clamped to 0..1 before they reach the shader; for example 1.3
        // becomes 1.
        _channel.SetFloat(ChannelId, Mathf.Clamp01(progress));
        _channel.SetFloat(FlashId, Mathf.Clamp01(flash));
    }

    public void EndChannel()
    {
        // Ending a channel that was never started does nothing and requests no render.
        if (!IsChanneling)
        {
            return;
        }

        IsChanneling = false;
        if (_preChannel != null)
        {
            _quad.material = _preChannel;
        }

        _preChannel = null;
        _requestRender();
    }

    public void SetCharge(float progress, float flash)
    {
        if (!IsCharging)
        {
            IsCharging = true;
            _preCharge = _quad.material;
            if (_charge == null)
            {
                _charge = new Material(Resources.Load<Material>("Materials/CardCharging"))
                    { mainTexture = _renderTexture };
            }

            _quad.material = _charge;
            _requestRender();
        }

        _charge.SetFloat(ChargeId, Mathf.Clamp01(progress));
        _charge.SetFloat(FlashId, Mathf.Clamp01(flash));
    }

    public void EndCharge()
    {
        if (!IsCharging)
        {
            return;
        }

        IsCharging = false;
        if (_preCharge != null)
        {
            _quad.material = _preCharge;
        }

        _preCharge = null;
        _requestRender();
    }

    public void SetShine(float progress)
    {
        if (!IsShining)
        {
            _shineTemplate ??= Resources.Load<Material>("Materials/CardShine");

            // Unlike the other effects, a missing shine template returns without setting
            // IsShining, so EndShine does nothing afterwards.
            if (_shineTemplate == null)
            {
                return;
            }

            IsShining = true;
            _preShine = _quad.material;
            // Like the other effects, the shine instance is made once and reused across starts.
            if (_shine == null)
            {
                _shine = new Material(_shineTemplate) { mainTexture = _renderTexture };
            }
            _quad.material = _shine;
            _requestRender();
        }

        if (_shine != null)
        {
            _shine.SetFloat(ShineId, Mathf.Clamp01(progress));
        }
    }

    public void EndShine()
    {
        if (!IsShining)
        {
            return;
        }

        IsShining = false;
        if (_preShine != null)
        {
            _quad.material = _preShine;
        }

        _preShine = null;
        _requestRender();
    }

    /// <summary>
    /// Only the four effect materials are destroyed here. The cached Resources templates behind the
    /// one-off looks are left alone.
    /// </summary>
    public void Dispose()
    {
        if (_frozen != null)
        {
            Object.Destroy(_frozen);
        }

        if (_channel != null)
        {
            Object.Destroy(_channel);
        }

        if (_charge != null)
        {
            Object.Destroy(_charge);
        }

        if (_shine != null)
        {
            Object.Destroy(_shine);
        }
    }

    /// <summary>
    /// Loaded on first use and cached. These are templates that Apply copies; they are never put on
    /// the quad directly.
    /// </summary>
    private Material Spectral => _spectral ?? (_spectral = Resources.Load<Material>("Materials/CardSpectral"));

    private Material SpectralCorrupted => _spectralCorrupted ??
                                          (_spectralCorrupted =
                                              Resources.Load<Material>("Materials/CardSpectralCorrupted"));

    private Material Summon => _summon ?? (_summon = Resources.Load<Material>("Materials/CardSummon"));
    private Material Smoke => _smoke ?? (_smoke = Resources.Load<Material>("Materials/CardSmoke"));
    private Material Glitch => _glitch ?? (_glitch = Resources.Load<Material>("Materials/CardGlitch"));
}
