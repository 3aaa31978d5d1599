/*
 * Shows Target's horizontal heading each frame, as compass text and as a rotated arrow image.
 * Target.forward is flattened onto the XZ plane and turned into a bearing in degrees, measured
 * from world +Z toward +X, in the range 0..360. The bearing is then labelled with one of eight
 * 45-degree sectors.
 */
using FistVR;
using UnityEngine;
using UnityEngine.UI;

public class SimpleCompass : MonoBehaviour
{
    [Header("Target")]
    [Tooltip("Assign Forward Z for North Facing, I think.")]
    public Transform Target;

    [Header("Text Version")]
    public Text CompassText;

    [Header("Image Version")]
    [Tooltip("The arrow that will be rotated to indicate which direction.")]
    public RectTransform CompassImage;

    private void Update()
    {
        if (Target == null) return;

        Vector3 flatForward = Target.forward;
        flatForward.y = 0f;
        // When Target points straight up or down, the flattened vector is zero, and the bearing
        // comes out as 0, shown as N.
        flatForward.Normalize();

        // Atan2(x, z) measures from +Z toward +X; for example, forward (1, 0, 0) gives 90,
        // labelled E.
        float angle = Mathf.Atan2(flatForward.x, flatForward.z) * Mathf.Rad2Deg;
        if (angle < 0f)
            angle += 360f;

        if (CompassText != null)
            CompassText.text = $"{GetCardinalLabel(angle)} {Mathf.RoundToInt(angle)}°";

        if (CompassImage != null)
            CompassImage.localEulerAngles = new Vector3(0f, 0f, angle);
    }

    private string GetCardinalLabel(float angle)
    {
        // Each label covers 45 degrees centred on its direction; 337.5 and above wraps back to N.
        if (angle < 22.5f || angle >= 337.5f) return "N";
        if (angle < 67.5f) return "NE";
        if (angle < 112.5f) return "E";
        if (angle < 157.5f) return "SE";
        if (angle < 202.5f) return "S";
        if (angle < 247.5f) return "SW";
        if (angle < 292.5f) return "W";
        return "NW";
    }
}
