using UnityEngine;

public static class MathHelper
{
    /// <summary>
    /// Rotation that looks along the direction with yaw about Y and pitch about X only, so the view
    /// never rolls. Straight up or down keeps yaw 0.
    /// </summary>
    public static Quaternion circleEquationYX(Vector3 direction)
    {
        float horizontal = Mathf.Sqrt(direction.x * direction.x + direction.z * direction.z);
        float yaw = horizontal > 1e-6f ? Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg : 0f;
        float pitch = -Mathf.Atan2(direction.y, horizontal) * Mathf.Rad2Deg;
        return Quaternion.Euler(pitch, yaw, 0f);
    }

    public static Vector3 rotatePointAroundPivot(Vector3 point, Vector3 pivot, Quaternion rotation)
    {
        return rotation * (point - pivot) + pivot;
    }

    /// <summary>Rounds to the nearest multiple of step, e.g. round(1.33, 0.2) gives 1.4.</summary>
    public static float round(float value, float step)
    {
        // decimal keeps the result free of binary noise, so 12.55 prints as 12.55.
        float steps = Mathf.Round(value / step);
        return (float)((decimal)steps * (decimal)step);
    }

    /// <summary>
    /// Signed angle in degrees from a to b, positive counter-clockwise (x right, y up), -180..180.
    /// </summary>
    public static float angleBetweenPosNeg(Vector2 a, Vector2 b)
    {
        return Mathf.Atan2(a.x * b.y - a.y * b.x, a.x * b.x + a.y * b.y) * Mathf.Rad2Deg;
    }
}
