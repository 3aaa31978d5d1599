/*
 * Plays a particle effect when a marker's up axis points nearly straight up, at most once per
 * cooldown period.
 */
using BepInEx;
using FistVR;
using UnityEngine;

public class DiceFaceDetector : MonoBehaviour
{
    public ParticleSystem effect;
    public Transform faceOneMarker;
    public float checkThreshold = 0.9f;
    public float cooldownTime = 2f;

    private float lastTriggerTime = 0f;

    private void Update()
    {
        if (faceOneMarker == null) return;
        if (Time.time - lastTriggerTime < cooldownTime) return;

        // The dot of two unit vectors is the cosine of the angle between them. With 0.9, tilts up
        // to about 25.8 degrees count.
        if (Vector3.Dot(faceOneMarker.up, Vector3.up) > checkThreshold)
        {
            TriggerEffect();
        }
    }

    private void TriggerEffect()
    {
        if (effect != null)
        {
            effect.Play();
            lastTriggerTime = Time.time;
        }
    }
}
