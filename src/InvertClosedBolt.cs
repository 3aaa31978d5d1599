/*
 * Swaps a ClosedBolt's forward and rear points at start and optionally replaces its lock point. It
 * then writes the bolt's private cached Z values through reflection, so they agree with the
 * swapped transforms, and snaps the bolt to its new rear. The cache writes must follow the swap,
 * because they read the already-swapped points.
 */
using FistVR;
using System.Reflection;
using UnityEngine;

public class InvertClosedBolt : MonoBehaviour
{
    public Transform OptionalLockPointOverride;

    private void Start()
    {
        ClosedBolt bolt = GetComponent<ClosedBolt>();
        if (bolt == null)
        {
            Debug.LogWarning("[InvertClosedBolt] No ClosedBolt component found on this GameObject.");
            return;
        }

        Transform fwd = bolt.Point_Bolt_Forward;
        bolt.Point_Bolt_Forward = bolt.Point_Bolt_Rear;
        bolt.Point_Bolt_Rear = fwd;

        if (OptionalLockPointOverride != null)
        {
            bolt.Point_Bolt_LockPoint = OptionalLockPointOverride;
        }

        SetPrivateFloat(bolt, "m_boltZ_forward", LocalZ(bolt.Point_Bolt_Forward));
        SetPrivateFloat(bolt, "m_boltZ_rear", LocalZ(bolt.Point_Bolt_Rear));
        SetPrivateFloat(bolt, "m_boltZ_lock", LocalZ(bolt.Point_Bolt_LockPoint));
        // The current Z comes from the bolt's own transform, so the cache matches where the bolt
        // actually sits before SnapToRear moves it.
        SetPrivateFloat(bolt, "m_boltZ_current", bolt.transform.localPosition.z);

        if (bolt.UsesAKSafetyLock && bolt.Point_Bolt_SafetyLock != null)
        {
            SetPrivateFloat(bolt, "m_boltZ_safetylock", LocalZ(bolt.Point_Bolt_SafetyLock));
        }

        bolt.SnapToRear();
        bolt.UpdateBolt();
    }

    private static float LocalZ(Transform t)
    {
        // A missing transform yields 0 rather than throwing.
        return t != null ? t.localPosition.z : 0f;
    }

    private static void SetPrivateFloat(ClosedBolt cb, string name, float value)
    {
        // The names passed in must match private instance fields of ClosedBolt exactly; a name
        // that is not found leaves that value unchanged without any warning.
        FieldInfo f = typeof(ClosedBolt).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
        if (f != null)
        {
            f.SetValue(cb, value);
        }
    }
}
