using UnityEngine;
using FistVR;

/// <summary>
/// Loose decorative latch whose physics follows the parent firearm's kinematic state.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class PhysicalLatchDecor : MonoBehaviour
{
    [Header("References")]
    [Tooltip("The parent firearm or physical object this latch belongs to. If left empty, it will automatically search up the hierarchy at runtime.")]
    public FVRPhysicalObject ParentObject;

    [Tooltip("The hinge joint controlling this latch's rotation.")]
    public HingeJoint Joint;

    private Rigidbody _myRigidbody;

    private void Awake()
    {
        _myRigidbody = GetComponent<Rigidbody>();

        // Decorative latches should be virtually weightless to avoid physics jitter
        if (_myRigidbody != null)
        {
            // Tiny mass keeps the hinged latch from pushing on the gun it hangs from.
            _myRigidbody.mass = 0.0001f;
            _myRigidbody.useGravity = true;
        }

        // Auto-find the parent FVRPhysicalObject if not manually assigned in the editor
        if (ParentObject == null)
        {
            ParentObject = GetComponentInParent<FVRPhysicalObject>();
        }
    }

    private void FixedUpdate()
    {
        // Sync the kinematic state of the latch to the parent firearm
        if (ParentObject != null && ParentObject.RootRigidbody != null && _myRigidbody != null)
        {
            // Kinematic is copied only on change so the Rigidbody is not reset every physics step.
            if (_myRigidbody.isKinematic != ParentObject.RootRigidbody.isKinematic)
            {
                _myRigidbody.isKinematic = ParentObject.RootRigidbody.isKinematic;
            }
        }
    }
}
