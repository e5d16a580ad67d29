using UnityEngine;

public partial class SceneCamera
{
    /// <summary>
    /// From the knock-out on, the camera moves from the run view to the preset's knock-out view
    /// (given in runner space, like the others), by the knock-out curve over the seconds since.
    /// </summary>
    private void UpdateKnockedOutState(float iDeltaTime, out Vector3 outPosition, out Vector3 outRotation)
    {
        mKnockOutStateTime += iDeltaTime;
        float knockOutBlend = mKnockOutAnimationCurve.Evaluate(mKnockOutStateTime);

        Vector3 runPosition;
        Vector3 runRotation;
        UpdateRunnerTransformPoint(iDeltaTime, out runPosition, out runRotation);

        Vector3 knockOutPosition = mRunnerPointTransformer.TransformPoint(mKnockOutPosition);
        Quaternion knockOutRotation = mRunnerPointTransformer.rotation * Quaternion.Euler(mKnockOutRotation);

        outPosition = Vector3.Lerp(runPosition, knockOutPosition, knockOutBlend);
        outRotation = Quaternion.Lerp(Quaternion.Euler(runRotation), knockOutRotation, knockOutBlend).eulerAngles;
    }
}
