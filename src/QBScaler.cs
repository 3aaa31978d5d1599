/*
 * Shrinks whatever object sits in a quickbelt slot and restores it once the slot empties. On
 * entry, LateUpdate stores the root's scale. For each child rigidbody other than the root's own,
 * it stores the kinematic flag and local pose, then makes that child kinematic and scales the
 * root. When the slot empties, RestoreState replays the stored values and clears them. isScaled
 * keeps each path from repeating, and disabling or destroying the component also restores.
 */
using UnityEngine;
using FistVR;
using System.Collections.Generic;

public class QBScaler : MonoBehaviour
{
    /// <summary>
    /// If unassigned, Awake looks for a slot component on the same GameObject.
    /// </summary>
    public FVRQuickBeltSlot slot;
    /// <summary>
    /// Multiplies the stored root scale. For example, 0.5 turns (1, 1, 1) into (0.5, 0.5, 0.5).
    /// </summary>
    public float scaleMultiplier = 0.5f;
    
    [Header("Debugging")]
    public bool enableDebugging = false;

    private FVRPhysicalObject currentPhysObj = null;
    /// <summary>
    /// While this is set, LateUpdate checks nothing but whether the slot has emptied. Only one
    /// object is tracked at a time.
    /// </summary>
    private bool isScaled = false;
    private Vector3 originalScale;

    // Dictionaries to store the exact original states of the child joints
    private Dictionary<Rigidbody, bool> trackedKinematics = new Dictionary<Rigidbody, bool>();
    /// <summary>
    /// Poses are keyed by rigidbody so each child gets back its own local position and rotation.
    /// </summary>
    private Dictionary<Rigidbody, Vector3> originalLocalPositions = new Dictionary<Rigidbody, Vector3>();
    private Dictionary<Rigidbody, Quaternion> originalLocalRotations = new Dictionary<Rigidbody, Quaternion>();

    private void Awake()
    {
        if (slot == null)
        {
            slot = GetComponent<FVRQuickBeltSlot>();
        }
    }

    private void LateUpdate()
    {
        if (slot == null) return;

        if (slot.CurObject != null && !isScaled)
        {
            currentPhysObj = slot.CurObject;
            originalScale = currentPhysObj.transform.localScale;

            if (enableDebugging)
            {
                Debug.Log($"[QBScaler] Firearm entered slot: {currentPhysObj.name}. Caching physics and scaling.");
            }

            // 1. Make Child Rigidbodies Kinematic & Cache Child Positions
            Rigidbody mainRb = currentPhysObj.GetComponent<Rigidbody>();
            // Passing true includes inactive children, so they are also captured and restored.
            Rigidbody[] allRigidbodies = currentPhysObj.GetComponentsInChildren<Rigidbody>(true);

            foreach (Rigidbody rb in allRigidbodies)
            {
                // The root rigidbody is skipped and keeps its own kinematic state.
                if (rb != null && rb != mainRb)
                {
                    // Save everything to track the state
                    trackedKinematics[rb] = rb.isKinematic;
                    originalLocalPositions[rb] = rb.transform.localPosition;
                    originalLocalRotations[rb] = rb.transform.localRotation;
                    
                    // Make kinematic to stop the physics engine from interfering
                    rb.isKinematic = true;
                }
            }

            // Apply the changes to the Root
            currentPhysObj.transform.localScale = originalScale * scaleMultiplier;

            isScaled = true;
        }
        else if (slot.CurObject == null && isScaled)
        {
            RestoreState();
        }
    }

    private void RestoreState()
    {
        // This guard makes repeated calls harmless, such as OnDisable followed by OnDestroy.
        if (!isScaled) return;

        if (enableDebugging)
        {
            Debug.Log($"[QBScaler] Firearm removed. Restoring native scale and joint positions.");
        }

        // 1. Restore the root, unless it was destroyed while in the slot
        if (currentPhysObj != null)
        {
            currentPhysObj.transform.localScale = originalScale;
        }

        // 2. Restore child joints
        foreach (KeyValuePair<Rigidbody, bool> kvp in trackedKinematics)
        {
            Rigidbody rb = kvp.Key;
            // Only rigidbodies still under the stored root are restored. One that was detached or
            // destroyed meanwhile keeps its current state.
            bool isOriginallyKinematic = kvp.Value;

            // Verification to ensure the object still exists
            if (rb != null && currentPhysObj != null && rb.transform.IsChildOf(currentPhysObj.transform))
            {
                // Restore Position and Rotation
                if (originalLocalPositions.TryGetValue(rb, out Vector3 origPos))
                {
                    rb.transform.localPosition = origPos;
                }
                if (originalLocalRotations.TryGetValue(rb, out Quaternion origRot))
                {
                    rb.transform.localRotation = origRot;
                }

                // Restore Kinematic state
                rb.isKinematic = isOriginallyKinematic;
            }
        }

        // Clean up memory
        trackedKinematics.Clear();
        // Clearing the dictionaries lets the next object start from empty dictionaries.
        originalLocalPositions.Clear();
        originalLocalRotations.Clear();
        currentPhysObj = null;
        isScaled = false;
    }

    /// <summary>
    /// Restoring here keeps a scaled object from staying shrunk when the slot component goes away.
    /// </summary>
    private void OnDisable() { RestoreState(); }
    private void OnDestroy() { RestoreState(); }
}
