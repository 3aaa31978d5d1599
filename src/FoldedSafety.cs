/*
 * Makes a folding part act as the manual safety of an open-bolt receiver. Start looks up three
 * private receiver fields by reflection and disables the component if any is missing. It then
 * records the original layers and caches the folding part's colliders. Update stays idle until the
 * part is grabbed or leaves Open. After that, three flags map the part's state to safe or live.
 * While safe, the trigger, cycle and seer values are pinned every frame. OnFold and OnUnfold run
 * only on transitions and swap listed colliders and objects to NoCol and back. A separate bolt
 * check drops any grip on the folding part and disables its colliders while the bolt is not
 * forward.
 */
using FistVR;
using OpenScripts2;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class FoldedSafety : MonoBehaviour
{
    public enum DetectionType
    {
        StateBased,
        TransformBased
    }

    [Header("Receiver and Folding Part")]
    [Tooltip("The main firearm script.")]
    public OpenBoltReceiver Gun;
    [Tooltip("The folding stock or receiver part.")]
    public MovableObjectPart FoldingPart;

    /// <summary>
    /// These stay null if lookup fails. Start then disables the component, and Update only
    /// re-checks the trigger field.
    /// </summary>
    private FieldInfo _triggerFloatField;
    private FieldInfo _isSeerEngagedField;
    private FieldInfo _hasTriggerCycledField;

    [Header("Manual Safety State Config")]
    [Tooltip("Check this if the stock's 'Open' state represents the FOLDED (Safe) state.")]
    public bool IsSafeWhenOpen = true;

    [Tooltip("Check this if the gun should be safe while the stock is actively folding (Mid).")]
    public bool IsSafeWhenMid = true;

    [Tooltip("Check this if the stock's 'Closed' state represents the FOLDED (Safe) state.")]
    public bool IsSafeWhenClosed = false;

    [Header("Grab Prevention")]
    [Tooltip("Colliders (such as the bolt handle) to disable and swap to NoCol when folded.")]
    public List<Collider> CollidersToDisable = new List<Collider>();

    [Tooltip("Entire GameObjects to swap to NoCol when folded.")]
    public List<GameObject> GameObjectsToNoCol = new List<GameObject>();

    [Header("Bolt Hinge Lock")]
    [Tooltip("If true, the stock cannot be folded or unfolded unless the bolt is forward.")]
    public bool LockFoldingWhenBoltBack = true;

    [Header("Debugging")]
    [Tooltip("Enable to print safety, layer, and angle transitions to the Unity Console.")]
    public bool DebugMode = false;

    /// <summary>
    /// Filled once in Start. OnUnfold restores only entries found here, so list items that were
    /// null at Start are never restored.
    /// </summary>
    private Dictionary<Collider, int> _originalColliderLayers = new Dictionary<Collider, int>();
    private Dictionary<GameObject, int> _originalGOLayers = new Dictionary<GameObject, int>();
    /// <summary>
    /// Includes colliders on the folding part itself and all of its children. These are toggled by
    /// the bolt lock, independent of the fold state.
    /// </summary>
    private List<Collider> _foldingPartColliders = new List<Collider>();

    /// <summary>
    /// Edge flag, so OnFold and OnUnfold run once per transition rather than every frame.
    /// </summary>
    private bool _wasFolded = false;
    /// <summary>
    /// Stays false until the part is first held or leaves Open. It never resets afterwards.
    /// </summary>
    private bool _hasInteractedYet = false;

    private void Start()
    {
        // Cache all private variables via native reflection across runtime setup
        _triggerFloatField = GetPrivateField("m_triggerFloat");
        _isSeerEngagedField = GetPrivateField("m_isSeerEngaged");
        _hasTriggerCycledField = GetPrivateField("m_hasTriggerCycled");

        bool reflectionFailed = false;

        if (_triggerFloatField == null)
        {
            Debug.LogError("FoldedSafety: Failed to locate 'm_triggerFloat' in your game DLLs.");
            reflectionFailed = true;
        }
        if (_isSeerEngagedField == null)
        {
            Debug.LogError("FoldedSafety: Failed to locate 'm_isSeerEngaged' in your game DLLs.");
            reflectionFailed = true;
        }
        if (_hasTriggerCycledField == null)
        {
            Debug.LogError("FoldedSafety: Failed to locate 'm_hasTriggerCycled' in your game DLLs.");
            reflectionFailed = true;
        }

        if (reflectionFailed)
        {
            Debug.LogError("FoldedSafety: Disabling script to prevent editor instability.");
            this.enabled = false;
            return;
        }

        foreach (Collider col in CollidersToDisable)
        {
            if (col != null)
            {
                _originalColliderLayers[col] = col.gameObject.layer;
            }
        }

        foreach (GameObject go in GameObjectsToNoCol)
        {
            if (go != null)
            {
                _originalGOLayers[go] = go.layer;
            }
        }

        // Cache all folding part colliders for bolt lock checking
        if (FoldingPart != null) _foldingPartColliders.AddRange(FoldingPart.GetComponentsInChildren<Collider>());

        // Forces the unfolded layout at start, so listed colliders begin enabled on their recorded
        // layers whatever the scene had.
        _wasFolded = false;
        OnUnfold();
    }

    private void Update()
    {
        if (FoldingPart == null || Gun == null || _triggerFloatField == null) return;

        // With the default IsSafeWhenOpen true, a part that spawns Open would read as safe from
        // the first frame. This gate keeps the gun live until the part is touched or moves.
        if (!_hasInteractedYet)
        {
            if (FoldingPart.IsHeld || FoldingPart.State != MovableObjectPart.E_State.Open)
            {
                _hasInteractedYet = true;
                if (DebugMode) Debug.Log("FoldedSafety: State change or grab detected! Activating safety tracking.");
            }
            else
            {
                _wasFolded = false;
                return;
            }
        }

        bool isNowFolded = EvaluateFoldState();

        if (isNowFolded)
        {
            if (!_wasFolded)
            {
                _wasFolded = true;
                OnFold();
            }

            // Manually force the weapon state values at zero so the receiver can't shake or release
            _triggerFloatField.SetValue(Gun, 0.0f);
            _hasTriggerCycledField.SetValue(Gun, false);
            _isSeerEngagedField.SetValue(Gun, true);

            // Lock the physical trigger visual component in the forward position
            if (Gun.Trigger != null)
            {
                // Translate styles get the forward value on local Z, and Rotation styles get it on
                // local X. Any other style leaves the trigger pose alone.
                if (Gun.TriggerInterpStyle == OpenBoltReceiver.InterpStyle.Translate)
                {
                    Gun.Trigger.localPosition = new Vector3(0, 0, Gun.Trigger_ForwardValue);
                }
                else if (Gun.TriggerInterpStyle == OpenBoltReceiver.InterpStyle.Rotation)
                {
                    Gun.Trigger.localEulerAngles = new Vector3(Gun.Trigger_ForwardValue, 0, 0);
                }
            }
        }
        else if (_wasFolded)
        {
            _wasFolded = false;
            OnUnfold();
        }

        // Monitor and enforce the Bolt Lock (Safety cannot be disengaged if bolt is back)
        if (LockFoldingWhenBoltBack && Gun.Bolt != null)
        {
            // This runs whether or not the part is folded, so a rearward bolt also blocks
            // unfolding. Colliders come back only once the bolt reads Forward.
            if (Gun.Bolt.CurPos != OpenBoltReceiverBolt.BoltPos.Forward)
            {
                if (FoldingPart.IsHeld)
                {
                    FoldingPart.ForceBreakInteraction();
                    if (DebugMode) Debug.Log("FoldedSafety: Bolt is back! Forcing player to release the folding stock.");
                }

                // Disable collisions to prevent gesturing in and grabbing the folding part
                SetCollidersActive(_foldingPartColliders, false);
            }
            else
            {
                // Restore collisions to allow physical component interactions
                SetCollidersActive(_foldingPartColliders, true);
            }
        }
    }

    private bool EvaluateFoldState()
    {
        // Any state outside the three named ones counts as not safe.
        return FoldingPart.State switch
        {
            MovableObjectPart.E_State.Open => IsSafeWhenOpen,
            MovableObjectPart.E_State.Mid => IsSafeWhenMid,
            MovableObjectPart.E_State.Closed => IsSafeWhenClosed,
            _ => false
        };
    }

    private void OnFold()
    {
        if (DebugMode) Debug.Log("FoldedSafety: Safety engaged. Swapping colliders to NoCol.");

        int noColLayer = LayerMask.NameToLayer("NoCol");
        foreach (Collider col in CollidersToDisable)
        {
            if (col != null)
            {
                // The collider is both moved to NoCol and disabled. OnUnfold reverses both steps.
                col.gameObject.layer = noColLayer;
                col.enabled = false;
            }
        }

        foreach (GameObject go in GameObjectsToNoCol)
        {
            // The whole hierarchy gets NoCol. Only the root's layer was recorded, so OnUnfold
            // gives every child the root's original layer.
            if (go != null) SetLayerRecursive(go, noColLayer);
        }
    }


    private void OnUnfold()
    {
        if (DebugMode) Debug.Log("FoldedSafety: Safety disengaged. Restoring grab colliders.");

        foreach (Collider col in CollidersToDisable)
        {
            if (col != null && _originalColliderLayers.TryGetValue(col, out int originalLayer))
            {
                col.gameObject.layer = originalLayer;
                col.enabled = true;
            }
        }

        foreach (GameObject go in GameObjectsToNoCol)
        {
            if (go != null && _originalGOLayers.TryGetValue(go, out int origLayer))
            {
                SetLayerRecursive(go, origLayer);
            }
        }
    }

    /// <summary>
    /// DeclaredOnly limits each lookup to one class, so the loop climbs base types. This finds
    /// private fields declared on an ancestor, and the most-derived match wins.
    /// </summary>
    private FieldInfo GetPrivateField(string fieldName)
    {
        System.Type type = typeof(OpenBoltReceiver);
        while (type != null)
        {
            FieldInfo field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (field != null)
            {
                return field;
            }
            type = type.BaseType;
        }
        return null;
    }

    private void SetCollidersActive(List<Collider> colliders, bool active)
    {
        for (int i = 0; i < colliders.Count; i++)
        {
            // Writes only when the state differs, so calling this every frame changes nothing once
            // settled.
            if (colliders[i] != null && colliders[i].enabled != active)
            {
                colliders[i].enabled = active;
            }
        }
    }

    /// <summary>
    /// Depth-first over every descendant through the transform hierarchy.
    /// </summary>
    private void SetLayerRecursive(GameObject obj, int layer)
    {
        obj.layer = layer;
        foreach (Transform child in obj.transform)
        {
            SetLayerRecursive(child.gameObject, layer);
        }
    }
}
