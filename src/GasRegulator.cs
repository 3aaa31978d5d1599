/*
 * Lets a player cycle a firearm's gas setting by simple interaction. Each setting poses a selector
 * model and writes forward speed, rearward speed and spring stiffness onto the bolt. Awake finds
 * which bolt component the bolt object carries, hides the label and applies the first setting.
 * SimpleInteraction steps the index with wraparound, applies the new setting, plays a switch sound
 * and shows its name. FVRUpdate hides that name once its timer runs out.
 */
using FistVR;
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Collider))]
public class GasRegulator : FVRInteractiveObject
{
    /// <summary>
    /// One regulator position, serialized so Settings can be filled in the inspector.
    /// SelectorPosition is passed to SetAnimatedComponent along with the chosen InterpStyle and
    /// Axis.
    /// </summary>
    [Serializable]
    public class RegulatorSetting
    {
        public string SettingName;

        [Header("Visual")]
        public float SelectorPosition;

        [Header("Bolt Params")]
        public float ForwardSpeed;
        public float RearwardSpeed;
        public float SpringStiffness;
    }

    [Header("Firearm Reference")]
    public FVRFireArm Firearm;
    public GameObject BoltObject;

    [Header("Regulator Settings")]
    public RegulatorSetting[] Settings;

    [Header("Visual")]
    public Transform RegulatorGeo;
    public FVRPhysicalObject.Axis Axis;

    public FVRPhysicalObject.InterpStyle InterpStyle;

    [Header("Audio")]
    public AudioEvent AudEvent_Switch;

    [Header("UI")]
    public GameObject TextRoot;
    public Text TextField;

    /// <summary>
    /// Seconds the label stays visible. Each switch restarts the full count rather than adding to
    /// what is left.
    /// </summary>
    public float TextDisplayDuration = 2f;

    // Resolved bolt references
    private OpenBoltReceiverBolt _openBolt;
    private ClosedBolt _closedBolt;

    // Tracks which bolt type we got
    private BoltType _boltType = BoltType.None;

    /// <summary>
    /// Index into Settings. It starts at 0 to match the setting applied in Awake.
    /// </summary>
    private int _index = 0;
    private bool _textVisible = false;
    private float _textTimer = 0f;

    // Resolve the bolt and detect its type
    public override void Awake()
    {
        base.Awake();

        if (BoltObject != null)
        {
            _openBolt = BoltObject.GetComponent<OpenBoltReceiverBolt>();
            _closedBolt = BoltObject.GetComponent<ClosedBolt>();

            // If the object carries both components, the open bolt wins.
            if (_openBolt != null)
                _boltType = BoltType.Open;
            else if (_closedBolt != null)
                _boltType = BoltType.Closed;
            else
                Debug.LogWarning("[GasRegulator] BoltObject has no OpenBoltReceiverBolt or ClosedBolt component.", this);
        }
        else
        {
            Debug.LogWarning("[GasRegulator] No BoltObject assigned.", this);
        }

        if (TextRoot != null)
            TextRoot.SetActive(false);

        // Applying index 0 here makes the bolt start with the first setting's values instead of
        // whatever was set on the bolt itself.
        if (Settings != null && Settings.Length > 0)
            ApplySetting(0);
    }

    // Count down the text display timer
    public override void FVRUpdate()
    {
        base.FVRUpdate();

        if (_textVisible)
        {
            _textTimer -= Time.deltaTime;
            // Counts down in frame time. Clearing _textVisible stops the countdown until the next
            // switch.
            if (_textTimer <= 0f)
            {
                _textVisible = false;
                if (TextRoot != null)
                    TextRoot.SetActive(false);
            }
        }
    }

    // Advance to the next setting on simple interaction
    public override void SimpleInteraction(FVRViveHand hand)
    {
        base.SimpleInteraction(hand);

        if (Settings == null || Settings.Length == 0) return;

        _index++;
        // Wraps around, so with three settings the index runs 0, 1, 2, 0.
        if (_index >= Settings.Length)
            _index = 0;

        ApplySetting(_index);

        if (Firearm != null)
            Firearm.PlayAudioAsHandling(AudEvent_Switch, transform.position);

        ShowText(Settings[_index].SettingName);
    }

    // Apply visual + bolt values from the selected setting
    // Uses internal refs so it works for both open and closed bolt systems
    private void ApplySetting(int i)
    {
        RegulatorSetting setting = Settings[i];

        // Visual
        if (RegulatorGeo != null && Firearm != null)
            Firearm.SetAnimatedComponent(RegulatorGeo, setting.SelectorPosition, InterpStyle, Axis);

        // Bolt params - mapped identically for both types
        switch (_boltType)
        {
            // When the type is None (no bolt object, or neither component on it), only the visual
            // changes and the bolt keeps its current values.
            case BoltType.Open:
                _openBolt.BoltSpeed_Forward = setting.ForwardSpeed;
                _openBolt.BoltSpeed_Rearward = setting.RearwardSpeed;
                _openBolt.BoltSpringStiffness = setting.SpringStiffness;
                break;

            case BoltType.Closed:
                _closedBolt.Speed_Forward = setting.ForwardSpeed;
                _closedBolt.Speed_Rearward = setting.RearwardSpeed;
                _closedBolt.SpringStiffness = setting.SpringStiffness;
                break;
        }
    }

    // Show TextRoot with the setting name and start the countdown
    private void ShowText(string settingName)
    {
        if (TextRoot == null) return;

        if (TextField != null)
            TextField.text = settingName;

        TextRoot.SetActive(true);
        _textVisible = true;
        _textTimer = TextDisplayDuration;
    }

    // Internal enum - keeps the switch logic clean
    private enum BoltType
    {
        None,
        Open,
        Closed
    }
}
