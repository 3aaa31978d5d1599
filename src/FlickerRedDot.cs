/*
 * Modulates the reticle brightness of a reflex sight after the frame's other updates. It reads the
 * controller's renderers and current illumination level, builds a pulse in 0..1 from either Perlin
 * noise or a sine wave, and maps it between the min and max factors. The product is written into
 * each renderer's "_ReticleIntensity" through one reused MaterialPropertyBlock. Start must run
 * first, since it creates that block and the per-instance noise offset that LateUpdate relies on.
 */
using FistVR;
using UnityEngine;

public class FlickerRedDot : MonoBehaviour
{
    [Header("Controller Reference")]
    [Tooltip("The main ReflexSightController on this attachment.")]
    public ReflexSightController SightController;

    [Header("Flicker Configuration")]
    [Tooltip("How fast the reticle brightness oscillates/flickers. Higher values mean faster flicker.")]
    public float FlickerSpeed = 30f;

    [Range(0f, 1f)]
    [Tooltip("The minimum brightness multiplier during a flicker (e.g. 0.5 = dips to 50% of current brightness).")]
    public float MinBrightnessFactor = 0.5f;

    [Range(0f, 1f)]
    [Tooltip("The maximum brightness multiplier during a flicker (e.g. 1.0 = reaches 100% of current brightness).")]
    public float MaxBrightnessFactor = 1f;

    [Tooltip("If true, uses Perlin Noise for organic LED fluctuations. If false, uses a steady Sine wave.")]
    public bool UseRandomNoise = true;

    private MaterialPropertyBlock m_propBlock;
    private float m_noiseOffset;

    private void Start()
    {
        if (SightController == null)
        {
            SightController = GetComponent<ReflexSightController>();
        }

        m_propBlock = new MaterialPropertyBlock();
        // A random offset per instance makes several sights sample different stretches of the
        // noise, so they do not flicker in step.
        m_noiseOffset = Random.Range(0f, 1000f);
    }

    private void LateUpdate()
    {
        if (SightController == null || SightController.ReflexSightRenderers == null || SightController.ReflexSightRenderers.Count == 0)
        {
            return;
        }

        float flickerPulse = 0f;
        if (UseRandomNoise)
        {
            flickerPulse = Mathf.PerlinNoise(Time.time * FlickerSpeed + m_noiseOffset, 0f);
        }
        else
        {
            // The sine is remapped from -1..1 to 0..1, e.g. sin = -1 gives 0 and sin = 1 gives 1,
            // so both modes feed Lerp the same range as Perlin noise.
            flickerPulse = (Mathf.Sin(Time.time * FlickerSpeed) + 1f) * 0.5f;
        }

        // With the defaults 0.5 and 1, a pulse of 0.5 gives a factor of 0.75.
        float lerpedFactor = Mathf.Lerp(MinBrightnessFactor, MaxBrightnessFactor, flickerPulse);

        for (int i = 0; i < SightController.ReflexSightRenderers.Count; i++)
        {
            Renderer rend = SightController.ReflexSightRenderers[i];
            if (rend == null) continue;

            // Reading the renderer's current block first keeps any other per-renderer properties
            // already set on it.
            rend.GetPropertyBlock(m_propBlock);

            float baseIntensity = 1f;
            if (SightController.ReticleIlluminations != null && SightController.ReticleIlluminations.Count > 0)
            {
                // The index is clamped, so an out-of-range illumination index uses the nearest
                // valid entry instead of throwing.
                int currentIndex = Mathf.Clamp(SightController.ReticleIlluminationIndex, 0, SightController.ReticleIlluminations.Count - 1);
                baseIntensity = SightController.ReticleIlluminations[currentIndex];
            }

            // Apply the flickered value back to the shader property
            m_propBlock.SetFloat("_ReticleIntensity", baseIntensity * lerpedFactor);
            rend.SetPropertyBlock(m_propBlock);
        }
    }
}
