using System;
using UnityEngine;

/// <summary>
/// A rail of a tile: cubic Bézier segments through mPoints, in the tile's local space. The points
/// are a start, then two handles and an end for each segment (4, 7, 10, ... points); fewer than
/// four points is no rail, of length 0. Distances along the rail are measured on a table of
/// samples, so a point at a distance is that far along the curve itself.
/// </summary>
[Serializable]
public class BezierCurve
{
    private const int SamplesPerSegment = 32;

    public Vector3[] mPoints;

    /// <summary>
    /// Length along the curve, set by Initialize.
    /// </summary>
    public float mLength;

    private float[] mSampleLengths;

    private int segmentCount
    {
        get { return mPoints == null || mPoints.Length < 4 ? 0 : (mPoints.Length - 1) / 3; }
    }

    /// <summary>
    /// Measures the curve and sets mLength.
    /// </summary>
    public void Initialize()
    {
        mSampleLengths = new float[segmentCount * SamplesPerSegment + 1];

        for (int i = 1; i < mSampleLengths.Length; i++)
        {
            float lStep = Vector3.Distance(Evaluate((i - 1) / (float)SamplesPerSegment), Evaluate(i / (float)SamplesPerSegment));
            mSampleLengths[i] = mSampleLengths[i - 1] + lStep;
        }

        mLength = mSampleLengths[mSampleLengths.Length - 1];
    }

    /// <summary>
    /// The point iDistance along the curve; before the start and past the end the curve goes on
    /// straight along its end directions.
    /// </summary>
    public Vector3 GetPoint(float iDistance)
    {
        if (segmentCount == 0)
        {
            return mPoints == null || mPoints.Length == 0 ? Vector3.zero : mPoints[0];
        }

        if (iDistance < 0f)
        {
            return mPoints[0] + GetDirection(0f) * iDistance;
        }

        if (iDistance > mLength)
        {
            return mPoints[mPoints.Length - 1] + GetDirection(mLength) * (iDistance - mLength);
        }

        return Evaluate(GetParameter(iDistance));
    }

    /// <summary>
    /// The unit direction of travel iDistance along the curve (clamped to the curve's ends).
    /// </summary>
    public Vector3 GetDirection(float iDistance)
    {
        if (segmentCount == 0)
        {
            return Vector3.right;
        }

        float lParameter = GetParameter(Mathf.Clamp(iDistance, 0f, mLength));
        int lSegment;
        float lT = GetSegmentParameter(lParameter, out lSegment);
        Vector3 p0 = mPoints[lSegment * 3], p1 = mPoints[lSegment * 3 + 1], p2 = mPoints[lSegment * 3 + 2], p3 = mPoints[lSegment * 3 + 3];
        float u = 1f - lT;
        Vector3 lDerivative = 3f * u * u * (p1 - p0) + 6f * u * lT * (p2 - p1) + 3f * lT * lT * (p3 - p2);

        // A handle lying on its end point gives no derivative there; the chord still points the way.
        if (lDerivative.sqrMagnitude < 1e-12f)
        {
            lDerivative = p3 - p0;
        }

        return lDerivative.normalized;
    }

    /// <summary>
    /// Curve parameter (segment index plus the position within it) at iDistance along the curve.
    /// </summary>
    private float GetParameter(float iDistance)
    {
        // Copies made by Instantiate carry mLength but not the table, which is rebuilt here.
        if (mSampleLengths == null)
        {
            Initialize();
        }

        int lLow = 0;
        int lHigh = mSampleLengths.Length - 1;

        while (lHigh - lLow > 1)
        {
            int lMiddle = (lLow + lHigh) / 2;

            if (mSampleLengths[lMiddle] < iDistance)
            {
                lLow = lMiddle;
            }
            else
            {
                lHigh = lMiddle;
            }
        }

        float lSampleLength = mSampleLengths[lHigh] - mSampleLengths[lLow];
        float lFraction = lSampleLength > 0f ? (iDistance - mSampleLengths[lLow]) / lSampleLength : 0f;

        return (lLow + Mathf.Clamp01(lFraction)) / SamplesPerSegment;
    }

    private float GetSegmentParameter(float iParameter, out int outSegment)
    {
        outSegment = Math.Min((int)iParameter, segmentCount - 1);
        return iParameter - outSegment;
    }

    private Vector3 Evaluate(float iParameter)
    {
        int lSegment;
        float lT = GetSegmentParameter(iParameter, out lSegment);
        float u = 1f - lT;

        return u * u * u * mPoints[lSegment * 3]
            + 3f * u * u * lT * mPoints[lSegment * 3 + 1]
            + 3f * u * lT * lT * mPoints[lSegment * 3 + 2]
            + lT * lT * lT * mPoints[lSegment * 3 + 3];
    }
}
