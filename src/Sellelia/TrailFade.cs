/*
 * Fades a TrailRenderer by the time since it started updating. Each frame, that time is evaluated
 * on FadeCurve and used as a uniform alpha over an all-white gradient.
 */
using UnityEngine;

namespace Sellelia
{
    [RequireComponent(typeof(TrailRenderer))]
    public class TrailFade : MonoBehaviour
    {
        public AnimationCurve FadeCurve;

        TrailRenderer _trailRenderer;
        private float _timePassed = 0;

        public void Awake()
        {
            _trailRenderer = GetComponent<TrailRenderer>();
        }

        public void Update()
        {
            _timePassed += Time.deltaTime;

            // The curve value is used directly as alpha, from 0 (transparent) to 1 (opaque). Times
            // past the last key follow the curve's wrap mode.
            float curve = FadeCurve.Evaluate(_timePassed);

            Gradient gradient = new Gradient();
            gradient.SetKeys(
                new GradientColorKey[] { new GradientColorKey(Color.white, 0.0f), new GradientColorKey(Color.white, 1.0f) },
                new GradientAlphaKey[] { new GradientAlphaKey(curve, 0.0f), new GradientAlphaKey(curve, 1.0f) }
            );

            _trailRenderer.colorGradient = gradient;
        }
    }
}
