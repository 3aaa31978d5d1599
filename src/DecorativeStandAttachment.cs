/*
 * While enabled, this moves the centre of mass of the attachment's root rigidbody onto
 * BalancePoint and makes the stand's rigidbody kinematic. OnDisable puts the saved centre of mass
 * back and makes the stand non-kinematic.
 */
using FistVR;
using UnityEngine;

public class DecorativeStandAttachment : MonoBehaviour
{
    public FVRFireArmAttachment Attachment;

    public Rigidbody StandRigidbody;
    public Transform BalancePoint;

    private FVRPhysicalObject _attachedObj;
    private Rigidbody _gunRigidbody;
    private Vector3 _originalCenterOfMass;

    public void OnEnable()
    {
        _attachedObj = Attachment.GetRootObject();

        // With no root object or rigidbody, nothing is changed or saved, but OnDisable still
        // clears the stand's kinematic flag.
        if (_attachedObj == null) return;

        _gunRigidbody = _attachedObj.GetComponent<Rigidbody>();

        if (_gunRigidbody == null) return;

        if (StandRigidbody != null)
        {
            StandRigidbody.isKinematic = true;
        }

        _originalCenterOfMass = _gunRigidbody.centerOfMass;

        // centerOfMass is in the body's local space, so the world position of the balance point is
        // converted first.
        _gunRigidbody.centerOfMass = _gunRigidbody.transform.InverseTransformPoint(BalancePoint.position);
    }

    public void OnDisable()
    {
        if (_gunRigidbody != null)
        {
            _gunRigidbody.centerOfMass = _originalCenterOfMass;
        }

        if (StandRigidbody != null)
        {
            StandRigidbody.isKinematic = false;
        }
    }
}
