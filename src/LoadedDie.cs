using System;
using System.Collections.Generic;
using System.Linq;
using Random = UnityEngine.Random;

/// <summary>
/// A die whose faces come up in proportion to their weights: weights 45, 45 and 10 give face 2
/// one roll in ten, and a face of weight 0 never comes up.
/// </summary>
public class LoadedDie
{
    /// <summary>
    /// Running totals of the weights: face i takes the rolls from the previous total up to its own.
    /// </summary>
    private readonly int[] mCumulativeWeights;
    private readonly int mTotalWeight;

    public LoadedDie(IEnumerable<int> iWeights)
    {
        int[] weights = iWeights.ToArray();
        mCumulativeWeights = new int[weights.Length];

        for (int i = 0; i < weights.Length; i++)
        {
            mTotalWeight += weights[i];
            mCumulativeWeights[i] = mTotalWeight;
        }
    }

    /// <summary>
    /// The index of the face rolled, from UnityEngine.Random.
    /// </summary>
    public int NextValue()
    {
        int roll = Random.Range(0, mTotalWeight);

        for (int i = 0; i < mCumulativeWeights.Length; i++)
        {
            if (roll < mCumulativeWeights[i])
            {
                return i;
            }
        }

        // Reached only when no face has any weight.
        throw new InvalidOperationException("LoadedDie: No face has a weight above 0.");
    }
}
