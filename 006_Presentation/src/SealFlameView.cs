/*
 * Gives each sprite its own flicker: every frame, Perlin noise sampled at a per-sprite random
 * offset scales alpha and local scale around the values captured in Awake. SetLit only toggles the
 * flame object, and Update does not check it.
 */
using UnityEngine;

// One of the cell-seal flames. The token flickers while lit.
public class SealFlameView : MonoBehaviour
{
    [SerializeField] GameObject flame;
    [SerializeField] SpriteRenderer[] sprites;
    [SerializeField] float flickerSpeed = 5f;
    [SerializeField, Range(0f, 1f)] float amount = 0.1f;

    float[] _baseAlphas;
    Vector3[] _baseScales;
    float[] _seeds; // staggered phases so the sprites don't flicker in lockstep

    public void SetLit(bool lit) => flame.SetActive(lit);

    void Awake()
    {
        _baseAlphas = new float[sprites.Length];
        _baseScales = new Vector3[sprites.Length];
        _seeds = new float[sprites.Length];
        for (int i = 0; i < sprites.Length; i++)
        {
            _baseAlphas[i] = sprites[i].color.a;
            _baseScales[i] = sprites[i].transform.localScale;
            _seeds[i] = Random.value * 100f;
        }
    }

    void Update()
    {
        for (int i = 0; i < sprites.Length; i++)
        {
            // PerlinNoise gives roughly 0..1, which is remapped to -1..1 and scaled by amount;
            // with amount 0.1, alpha swings by about ±10% and scale by about ±5%.
            float noise = (Mathf.PerlinNoise(Time.time * flickerSpeed + _seeds[i], 0f) * 2f - 1f) * amount;

            var sprite = sprites[i];
            Color color = sprite.color;
            color.a = Mathf.Clamp01(_baseAlphas[i] * (1f + noise));
            sprite.color = color;

            sprite.transform.localScale = _baseScales[i] * (1f + noise * 0.5f);
        }
    }
}
