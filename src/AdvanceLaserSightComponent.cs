using BepInEx;
using BepInEx.Configuration;
using FistVR;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Each setting index picks a knob angle from CustomRotationAngles and an on/off flag from
/// GameObjectEnableFlags, so both must have exactly one entry per setting.
/// </summary>
public class AdvanceLaserSightComponent : LaserLightAttachment
{
    public Transform KnobMesh;
    public List<float> CustomRotationAngles; // Custom angles for each setting
    public Vector3 RotationAxis = Vector3.up; // Axis for rotation (default is up)

    public GameObject ControlledGameObject; // The GameObject to toggle based on the setting
    public bool[] GameObjectEnableFlags; // List of booleans corresponding to each setting

    public AudioEvent SettingSwapSound; // Sound to play when the setting changes

    private int previousSettingsIndex = -1; // To track when the setting changes for sound playback

    private void Start()
    {
        UpdateKnobRotationAndGameObject();
    }

    private void Update()
    {
        UpdateKnobRotationAndGameObject();
    }

    private void UpdateKnobRotationAndGameObject()
    {
        // If any list length differs from Settings.Count, the whole update is skipped and the
        // knob, object and sound all stay as they were.
        if (KnobMesh != null && Settings.Count > 0 && CustomRotationAngles.Count == Settings.Count && GameObjectEnableFlags.Length == Settings.Count)
        {
            // Directly use the angle defined by the user for the knob rotation
            float targetRotationAngle = CustomRotationAngles[SettingsIndex];

            // Apply rotation to KnobMesh on the defined axis
            KnobMesh.localEulerAngles = RotationAxis * targetRotationAngle;

            // Update GameObject enable/disable state
            UpdateControlledGameObject(SettingsIndex);

            // Check if the setting changed, and if so, play the sound
            if (SettingsIndex != previousSettingsIndex)
            {
                // previousSettingsIndex starts at -1, so the first valid update also counts as a
                // change and plays the sound once.
                PlaySettingSwapSound();
                previousSettingsIndex = SettingsIndex;
            }
        }
    }

    private void UpdateControlledGameObject(int settingIndex)
    {
        if (ControlledGameObject != null)
        {
            // Toggle the GameObject on or off based on the boolean at the current setting index
            ControlledGameObject.SetActive(GameObjectEnableFlags[settingIndex]);
        }
    }

    private void PlaySettingSwapSound()
    {
        if (SettingSwapSound != null && SettingSwapSound.Clips.Count > 0)
        {
            // Randomly select a sound clip from the AudioEvent and play it
            AudioClip clip = SettingSwapSound.Clips[UnityEngine.Random.Range(0, SettingSwapSound.Clips.Count)];
            // The volume is drawn fresh between VolumeRange.x and VolumeRange.y for each change,
            // and the clip plays at the sight's position.
            AudioSource.PlayClipAtPoint(clip, transform.position, UnityEngine.Random.Range(SettingSwapSound.VolumeRange.x, SettingSwapSound.VolumeRange.y));
        }
    }
}
