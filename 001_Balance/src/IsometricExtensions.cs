/*
 * Extension methods on Transform for isometric placement; GetIsometricPosition returns the
 * transform's world position unchanged.
 */
using UnityEngine;

public static class IsometricExtensions {

    public static void SetIsometricPosition(this Transform t, Vector3 position) {
    }

    public static Vector3 GetIsometricPosition(this Transform t) {
        return t.position;
    }

    public static void ApplyIsometricTransformMotion(this Transform t, Vector2 delta) {
    }
}
