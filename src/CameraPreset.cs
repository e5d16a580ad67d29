/*
 * Stores camera settings as a ScriptableObject asset: a base pose and field of view, dive and
 * knock-out poses with their curves, blend speeds and a knock-out switch.
 */
using UnityEngine;

public class CameraPreset : ScriptableObject
{
    public Vector3 Position;

    public Vector3 Rotation;

    public float FieldOfView;

    public Vector3 DivePosition;

    public Vector3 DiveRotation;

    public Vector3 KnockOutPosition;

    public Vector3 KnockOutRotation;

    public AnimationCurve DiveAnimationCurve;

    public AnimationCurve KnockOutAnimationCurve;

    public float DiveInBlendSpeed = 1f;

    public float DiveOutBlendSpeed = 1f;

    public bool EnableKnockedOutState = true;
}
