/*
 * An interactable selector that cycles a handgun slide through a list of presets. Each simple
 * interaction advances the index, wrapping to zero. It then copies that preset's speeds and
 * stiffness onto the slide, poses the selector geometry, plays the switch sound and shows the
 * preset name. FVRUpdate counts the text down and hides it after TextDisplayDuration seconds.
 * Awake applies preset 0 silently, so the index and the slide agree from the start.
 */
using UnityEngine;
using FistVR;

[RequireComponent(typeof(Collider))]
public class HandgunSlideControl : FVRInteractiveObject
{
    [Header("References")]
    public Handgun Handgun;

    public HandgunSlide Slide;

    [Header("Settings")]
    public SlideControlSetting[] Settings;

    [Header("Visual")]
    public Transform ControlGeo;
    public FVRPhysicalObject.Axis Axis;
    public FVRPhysicalObject.InterpStyle InterpStyle;

    [Header("Audio")]
    public AudioEvent AudEvent_Switch;

    [Header("UI")]
    public GameObject TextRoot;
    public TextMesh TextField;

    /// <summary>
    /// Starts at 0 to match the preset Awake applies.
    /// </summary>
    private int _index = 0;
    public float TextDisplayDuration = 2f;

    private bool _textVisible = false;
    private float _textTimer = 0f;

    public override void Awake()
    {
        base.Awake();

        if (Slide == null)
            Debug.LogWarning("[HandgunSlideControl] No HandgunSlide assigned.", this);

        if (TextRoot != null)
            TextRoot.SetActive(false);

        if (Settings != null && Settings.Length > 0)
            ApplySetting(0);
    }

    public override void FVRUpdate()
    {
        base.FVRUpdate();

        // Text timer
        if (_textVisible)
        {
            _textTimer -= Time.deltaTime;
            if (_textTimer <= 0f)
            {
                _textVisible = false;
                if (TextRoot != null)
                    TextRoot.SetActive(false);
            }
        }
    }

    public override void SimpleInteraction(FVRViveHand hand)
    {
        base.SimpleInteraction(hand);

        if (Settings == null || Settings.Length == 0)
            return;

        // advance setting
        _index++;
        // Wraps around: with three presets, pressing at index 2 gives 3, which resets to 0.
        if (_index >= Settings.Length)
            _index = 0;

        ApplySetting(_index);

        // play audio at this transform
        if (Handgun != null)
            Handgun.PlayAudioAsHandling(AudEvent_Switch, transform.position);

        // show text
        ShowText(Settings[_index].SettingName);
    }

    /// <summary>
    /// i must be a valid index into Settings. Both callers check that Settings is non-empty and
    /// keep i in range.
    /// </summary>
    private void ApplySetting(int i)
    {
        SlideControlSetting s = Settings[i];

        // The selector is posed from SelectorPosition using this component's interpolation style
        // and axis. This happens even when no slide is assigned.
        if (ControlGeo != null && Handgun != null)
            Handgun.SetAnimatedComponent(ControlGeo, s.SelectorPosition, InterpStyle, Axis);

        if (Slide == null)
            return;

        Slide.Speed_Forward = s.ForwardSpeed;
        Slide.Speed_Rearward = s.RearwardSpeed;
        Slide.Speed_Held = s.HeldSpeed;
        Slide.SpringStiffness = s.SpringStiffness;
    }

    private void ShowText(string settingName)
    {
        if (TextRoot == null)
            return;

        if (TextField != null)
            TextField.text = settingName;

        TextRoot.SetActive(true);
        _textVisible = true;
        // Showing again while text is visible restarts the full countdown.
        _textTimer = TextDisplayDuration;
    }

    [System.Serializable]
    public class SlideControlSetting
    {
        public string SettingName;

        [Header("Visual")]
        public float SelectorPosition;

        [Header("Slide Params")]
        public float ForwardSpeed;
        public float RearwardSpeed;
        public float HeldSpeed;
        public float SpringStiffness;
    }
}
