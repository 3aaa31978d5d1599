/*
 * Caps how far the slide can travel rearward while no magazine is inserted. Awake works out which
 * local Z direction is rearward from the slide's rear and forward points. It disables the clamp if
 * any reference or the private slide field is missing. Each LateUpdate, a slide past the limit
 * point is snapped back, and the slide's private current-Z field is set to match.
 */
using System.Reflection;
using FistVR;
using UnityEngine;

// component to limit the rearwards slide movement of handgun without magazine

public class HandgunSlideSafety : MonoBehaviour
{
    public HandgunSlide Slide;

    public Handgun Handgun;

    [Tooltip("Place between Point_Slide_Forward and Point_Slide_LockPoint. Controls how far back the slide can travel with no magazine.")]
    public Transform Point_Slide_NoMagLimit;

    private FieldInfo _slideZCurrentField;
    private float _limitZ;
    private bool _rearIsLess;
    private bool _initialized;

    private void Awake()
    {
        _slideZCurrentField = typeof(HandgunSlide).GetField("m_slideZ_current",
            BindingFlags.Instance | BindingFlags.NonPublic);

        if (Slide != null && Point_Slide_NoMagLimit != null)
        {
            // Compared against the slide's own local position, so the limit point must share the
            // slide's parent space.
            _limitZ      = Point_Slide_NoMagLimit.localPosition.z;
            // Example: rear at z -0.05 and forward at 0 makes this true. Then a slide z below the
            // limit counts as too far back.
            _rearIsLess  = Slide.Point_Slide_Rear.localPosition.z < Slide.Point_Slide_Forward.localPosition.z;
        }

        _initialized = Slide != null
            && Handgun != null
            && Point_Slide_NoMagLimit != null
            && _slideZCurrentField != null;
    }

    /// <summary>
    /// LateUpdate runs after every Update in the frame, so the clamp sees the slide's position for
    /// this frame.
    /// </summary>
    private void LateUpdate()
    {
        if (!_initialized) return;
        if (Handgun.Magazine != null) return;

        Vector3 pos = Slide.transform.localPosition;

        bool overLimit = _rearIsLess
            ? pos.z < _limitZ
            : pos.z > _limitZ;

        if (overLimit)
        {
            Slide.transform.localPosition = new Vector3(pos.x, pos.y, _limitZ);
            // Keeps the slide's tracked position equal to the clamped transform, not just the
            // visual.
            _slideZCurrentField.SetValue(Slide, _limitZ);
        }
    }
}
