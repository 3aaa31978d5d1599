/*
 * Swaps a magazine's insert and remove sound set for a separate one while it holds no rounds, and
 * puts the magazine's own settings back once it holds a round again. Start stores the magazine's
 * original override flag and profile before changing anything. Update then checks HasARound every
 * frame but calls ApplyProfile only when emptiness flips.
 */
using FistVR;
using UnityEngine;

public class AdvanceMagazineAudioProfile : MonoBehaviour
{
    [Header("References")]
    [Tooltip("Auto-populated from this GameObject if left empty.")]
    public FVRFireArmMagazine Magazine;

    [Header("Audio — Empty Magazine")]
    [Tooltip("Profile used for MagazineIn / MagazineOut when the magazine is empty.")]
    public FVRFirearmMagazineAudioSet EmptyProfile;

    // Cache the original profile so we can restore it when a round is inserted
    private FVRFirearmMagazineAudioSet _originalProfileOverride;
    /// <summary>
    /// This flag is restored together with the stored profile, so a magazine that used no override
    /// before goes back to using none.
    /// </summary>
    private bool _originalUsesOverrideInOut;
    private bool _wasEmpty;

    private void Start()
    {
        if (Magazine == null) Magazine = GetComponent<FVRFireArmMagazine>();

        if (Magazine == null)
        {
            Debug.LogWarning("[AdvanceMagazineAudioProfile] No FVRFireArmMagazine found on this GameObject.", this);
            enabled = false;
            return;
        }

        // Cache whatever profile was already set
        _originalProfileOverride = Magazine.ProfileOverride;
        _originalUsesOverrideInOut = Magazine.UsesOverrideInOut;

        // Seeded from the real state, so Update reacts only to a later change and not to the
        // profile Start has just applied.
        _wasEmpty = !Magazine.HasARound();

        ApplyProfile(_wasEmpty);
    }

    private void Update()
    {
        if (Magazine == null) return;

        bool isEmpty = !Magazine.HasARound();

        // Only act on state changes to avoid per-frame overhead
        if (isEmpty == _wasEmpty) return;

        _wasEmpty = isEmpty;
        ApplyProfile(isEmpty);
    }

    private void ApplyProfile(bool isEmpty)
    {
        // With no EmptyProfile assigned, an empty magazine falls into the restore branch and keeps
        // its original settings.
        if (isEmpty && EmptyProfile != null)
        {
            Magazine.UsesOverrideInOut = true;
            Magazine.ProfileOverride = EmptyProfile;
        }
        else
        {
            // Restore original profile
            Magazine.UsesOverrideInOut = _originalUsesOverrideInOut;
            Magazine.ProfileOverride = _originalProfileOverride;
        }
    }
}
