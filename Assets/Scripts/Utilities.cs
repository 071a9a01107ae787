/*
 * Static helpers: a clamped linear map between ranges, a quaternion-to-Euler conversion for six
 * rotation orders returning degrees, and a coroutine that forces UI layout groups to rebuild.
 * Vector3 and Vector4 are aliased to System.Numerics, so the angle method uses those types, not
 * UnityEngine's.
 */
using System;
using System.Collections;
using System.Numerics;
using UnityEngine;
using UnityEngine.UI;
using Vector3 = System.Numerics.Vector3;
using Vector4 = System.Numerics.Vector4;

public static class Utilities
{
    /// <summary>
    /// Clamps to the target ends outside the reference range. For example, Map(0, 100, 10, 20, 15)
    /// gives (100 - 0) * (5 / 10) + 0 = 50, while 25 gives 100. RefFrom must be below RefTo: if the
    /// two are equal the clamps catch every input before the division, and if reversed every input
    /// lands in one clamp.
    /// </summary>
    public static float Map(float TargetFrom, float TargetTo, float RefFrom, float RefTo, float SrcValue)
    {
        if (SrcValue <= RefFrom)
            return TargetFrom;
        else if (SrcValue >= RefTo)
            return TargetTo;
        else // (SrcValue > RefFrom && SrcValue < RefTo)
            return (TargetTo - TargetFrom) * ((SrcValue - RefFrom) / (RefTo - RefFrom)) + TargetFrom;
    }

    /// <summary>
    /// Components are (X, Y, Z, W), with W the scalar part, and the result is in degrees.
    /// Normalizing first lets non-unit input work, while a zero quaternion yields NaN in all three
    /// angles.
    /// </summary>
    public static Vector3 QuaternionToEulerAngles(Vector4 quaternion, RotationOrder order)
    {
        Vector4 q = Vector4.Normalize(quaternion);

        float ValX;
        float ValY;
        float ValZ;

        // In each case the Asin angle stays within -90..90 degrees and the Atan2 angles cover
        // -180..180. Near ±90, float rounding can push the Asin argument just past ±1, which
        // yields NaN.
        switch (order)
        {
            // For example, (0, 0, 0.7071, 0.7071) gives Atan2(1, 0) = 90 degrees in the first
            // component and 0 in the other two, and (0, 0, 0, 1) gives all zeros.
            case RotationOrder.ZYX:
                ValX = (float)Math.Atan2(2 * ((q.X * q.Y) + (q.W * q.Z)), q.W * q.W + q.X * q.X - q.Y * q.Y - q.Z * q.Z);      // PitchX
                ValY = (float)Math.Asin(-2 * ((q.X * q.Z) - (q.W * q.Y)));                                                      // RollY
                ValZ = (float)Math.Atan2(2 * ((q.Y * q.Z) + (q.W * q.X)), q.W * q.W - q.X * q.X - q.Y * q.Y + q.Z * q.Z);      // YawZ
                break;
            case RotationOrder.ZXY:
                ValX = (float)Math.Atan2(-2 * ((q.X * q.Y) - (q.W * q.Z)), q.W * q.W - q.X * q.X + q.Y * q.Y - q.Z * q.Z);     // PitchX
                ValY = (float)Math.Asin(2 * ((q.Y * q.Z) + (q.W * q.X)));                                                       // RollY
                ValZ = (float)Math.Atan2(-2 * ((q.X * q.Z) - (q.W * q.Y)), q.W * q.W - q.X * q.X - q.Y * q.Y + q.Z * q.Z);      // YawZ
                break;
            case RotationOrder.YXZ:
                ValX = (float)Math.Atan2(2 * ((q.X * q.Z) + (q.W * q.Y)), q.W * q.W - q.X * q.X - q.Y * q.Y + q.Z * q.Z);      // PitchX
                ValY = (float)Math.Asin(-2 * ((q.Y * q.Z) - (q.W * q.X)));                                                      // RollY
                ValZ = (float)Math.Atan2(2 * ((q.X * q.Y) + (q.W * q.Z)), q.W * q.W - q.X * q.X + q.Y * q.Y - q.Z * q.Z);      // YawZ
                break;
            case RotationOrder.YZX:
                ValX = (float)Math.Atan2(-2 * ((q.X * q.Z) - (q.W * q.Y)), q.W * q.W + q.X * q.X - q.Y * q.Y - q.Z * q.Z);      // PitchX
                ValY = (float)Math.Asin(2 * ((q.X * q.Y) + (q.W * q.Z)));                                                       // RollY
                ValZ = (float)Math.Atan2(-2 * ((q.Y * q.Z) - (q.W * q.X)), q.W * q.W - q.X * q.X + q.Y * q.Y - q.Z * q.Z);     // YawZ
                break;
            case RotationOrder.XYZ:
                ValX = (float)Math.Atan2(-2 * ((q.Y * q.Z) - (q.W * q.X)), q.W * q.W - q.X * q.X - q.Y * q.Y + q.Z * q.Z);     // PitchX
                ValY = (float)Math.Asin(2 * ((q.X * q.Z) + (q.W * q.Y)));                                                       // RollY
                ValZ = (float)Math.Atan2(-2 * ((q.X * q.Y) - (q.W * q.Z)), q.W * q.W + q.X * q.X - q.Y * q.Y - q.Z * q.Z);      // YawZ
                break;
            case RotationOrder.XZY:
                ValX = (float)Math.Atan2(2 * ((q.X * q.Z) + (q.W * q.Y)), q.W * q.W - q.X * q.X + q.Y * q.Y - q.Z * q.Z);      // PitchX
                ValY = (float)Math.Asin(-2 * ((q.X * q.Y) - (q.W * q.Z)));                                                      // RollY
                ValZ = (float)Math.Atan2(2 * ((q.Y * q.Z) + (q.W * q.X)), q.W * q.W + q.X * q.X - q.Y * q.Y - q.Z * q.Z);      // YawZ
                break;
            // Any other RotationOrder value, such as an undefined integer cast to the enum,
            // returns (0, 0, 0) instead of throwing.
            default:
                ValX = 0;
                ValY = 0;
                ValZ = 0;
                break;
        }

        ValX *= Mathf.Rad2Deg; // In radians, should be converted to degree
        ValY *= Mathf.Rad2Deg; // In radians, should be converted to degree
        ValZ *= Mathf.Rad2Deg; // In radians, should be converted to degree

        return new Vector3(ValX, ValY, ValZ);
    }

    /// <summary>
    /// Resumes after the current frame has rendered, then force-rebuilds vertical layout groups
    /// before horizontal ones. It runs only when passed to StartCoroutine, since calling it
    /// directly executes nothing.
    /// </summary>
    public static IEnumerator RefreshGameObjectWithLayoutGroup(GameObject gameObject)
    {
        yield return new WaitForEndOfFrame();

        // GetComponentInChildren checks the object and its children but finds only active ones. If
        // every vertical group is inactive, this whole block is skipped, even though the loop
        // below would include inactive groups.
        if (gameObject.GetComponentInChildren<VerticalLayoutGroup>() != null)
        {
            foreach (var layoutGroup in gameObject.GetComponentsInChildren<VerticalLayoutGroup>(true))
            {
                // GetComponent<RectTransform>() finds one here because LayoutGroup requires a
                // RectTransform.
                LayoutRebuilder.ForceRebuildLayoutImmediate(layoutGroup.GetComponent<RectTransform>());
            }

            if (gameObject.GetComponent<VerticalLayoutGroup>() != null)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(gameObject.GetComponent<VerticalLayoutGroup>().GetComponent<RectTransform>());
            }
        }

        // Horizontal groups are handled after all vertical ones, so a horizontal group nested in a
        // vertical group is rebuilt after its parent.
        if (gameObject.GetComponentInChildren<HorizontalLayoutGroup>() != null)
        {
            foreach (var layoutGroup in gameObject.GetComponentsInChildren<HorizontalLayoutGroup>(true))
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(layoutGroup.GetComponent<RectTransform>());
            }

            if (gameObject.GetComponent<HorizontalLayoutGroup>() != null)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(gameObject.GetComponent<HorizontalLayoutGroup>().GetComponent<RectTransform>());
            }
        }
    }
}
