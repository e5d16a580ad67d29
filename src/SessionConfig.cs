/*
 * Holds a run's settings and running totals. SessionConfig copies boost levels, the score boost,
 * the super coin flag and the multiplier out of castle effects into read-only fields. SessionStats
 * accumulates coins, gems, distance, destroyed obstacles, resurrections and collected resources
 * through Record and SaveResources. It recomputes the resource score on each save and works out
 * the distance, coin and total scores on each read, all scaled by scoreMultilayer.
 */
using System.Collections.Generic;
using System.Linq;

public class SessionConfig
{
    public readonly int scoreMultiplier;
    public readonly int magnetBoostLevel;
    public readonly int enchanterBoostLevel;
    public readonly int shieldBoostLevel;
    public readonly int scoreBoost;
    public readonly bool superCoinEnabled;

    public SessionConfig(CastleManager.CastleEffects iCastleEffects)
    {
        magnetBoostLevel = iCastleEffects.magnetBoostLevel;
        enchanterBoostLevel = iCastleEffects.enchanterBoostLevel;
        shieldBoostLevel = iCastleEffects.shieldBoostLevel;
        superCoinEnabled = iCastleEffects.superCoinEnabled;
        scoreBoost = iCastleEffects.scoreBoostLevel;
        scoreMultiplier = iCastleEffects.multiplier;
    }
}

public class SessionStats
{
    public enum RecordTarget
    {
        Coins,
        Gems,
        Distance,
        Resurrection,
        DestroyedObstacles
    }

    public enum RecordType
    {
        Normal,
        ScoreBoosted
    }

    /// <summary>
    /// Each recorded distance unit is stored as two.
    /// </summary>
    public const float DistanceMultiplier = 2;
    private const int ScorePerDistance = 5;
    private const int ScorePerCoin = 100;

    /// <summary>
    /// Multiplies every part of the score.
    /// </summary>
    public readonly int scoreMultilayer;
    public readonly int profileScoreRecord;

    public Challenge[] sessionChallenges;

    private int mResourcesScore;

    public SessionStats(int iScoreMultilayer, int iProfileScoreRecord)
    {
        scoreMultilayer = iScoreMultilayer;
        profileScoreRecord = iProfileScoreRecord;
    }

    public int totalScore
    {
        get
        {
            // Computed from the current totals on each read.
            return distanceScore + coinScore + resourcesScore;
        }
    }

    public int distanceScore
    {
        get
        {
            // Boosted distance is also included in distance, so it counts twice. Example: 50 units
            // recorded with 10 of them boosted gives 100 + 20; with multiplier 2 that is 120 × 5 ×
            // 2 = 1200, truncated to int.
            return (int)((distance + scoreBoostedDistance) * ScorePerDistance * scoreMultilayer);
        }
    }

    public int coinScore
    {
        get
        {
            // Example: 10 coins, 4 of them boosted, with multiplier 1 gives (10 + 4) × 100 = 1400.
            return ((coins + scoreBoostedCoins) * ScorePerCoin) * scoreMultilayer;
        }
    }

    public int resourcesScore
    {
        get
        {
            return mResourcesScore * scoreMultilayer;
        }
        private set
        {
            mResourcesScore = value;
        }
    }

    public int coins
    {
        get;
        private set;
    }

    public int gems
    {
        get;
        private set;
    }

    /// <summary>
    /// Has a public setter, and Record also adds to it.
    /// </summary>
    public int scoreBoostedCoins
    {
        get;
        set;
    }

    public float distance
    {
        get;
        private set;
    }

    public float scoreBoostedDistance
    {
        get;
        set;
    }

    public int destroyedObstacles
    {
        get;
        private set;
    }

    public int resurrections
    {
        get;
        private set;
    }

    /// <summary>
    /// Coins and distance add iValue, with coins truncated to int and distance doubled, and also
    /// add to the boosted total when the type is ScoreBoosted. Resurrection, DestroyedObstacles and
    /// Gems each add one whatever iValue is.
    /// </summary>
    public void Record(RecordTarget iRecordTarget, float iValue, RecordType iType = RecordType.Normal)
    {
        if (iRecordTarget == RecordTarget.Coins)
        {
            coins += (int)iValue;

            if (iType == RecordType.ScoreBoosted)
            {
                scoreBoostedCoins += (int)iValue;
            }
        }

        if (iRecordTarget == RecordTarget.Distance)
        {
            distance += iValue * DistanceMultiplier;

            if (iType == RecordType.ScoreBoosted)
            {
                scoreBoostedDistance += iValue * DistanceMultiplier;
            }
        }

        if (iRecordTarget == RecordTarget.Resurrection)
        {
            resurrections++;
        }

        if (iRecordTarget == RecordTarget.DestroyedObstacles)
        {
            destroyedObstacles++;
        }

        if (iRecordTarget == RecordTarget.Gems)
        {
            gems++;
        }
    }

    public List<CastleManager.PriceConstructor> resources
    {
        get;
        private set;
    }

    /// <summary>
    /// The first call copies each entry into new objects and keeps repeated types as separate
    /// entries. Later calls merge by type, adding to the first matching entry or appending a new
    /// one. The resource score is recomputed after every call.
    /// </summary>
    public void SaveResources(List<CastleManager.PriceConstructor> iResources)
    {
        if (resources == null)
        {
            resources = new List<CastleManager.PriceConstructor>(iResources.Count);

            foreach (var resource in iResources)
            {
                resources.Add(new CastleManager.PriceConstructor(resource.resourceType, resource.value));
            }
        }
        else
        {
            foreach (var _resource in iResources)
            {
                var existing = resources.FirstOrDefault(_res => _res.resourceType == _resource.resourceType);
                if (existing == null)
                {
                    resources.Add(new CastleManager.PriceConstructor(_resource.resourceType, _resource.value));
                }
                else
                {
                    existing.value += _resource.value;
                }
            }
        }

        UpdateResourceScore();
    }

    private void UpdateResourceScore()
    {
        int score = 0;
        if (resources != null && resources.Count > 0)
        {
            foreach (var resource in resources)
            {
                int resourceScorePrice;
                switch (resource.resourceType)
                {
                    case Resource.Wood:
                    case Resource.Stone:
                        resourceScorePrice = 50;
                        break;
                    case Resource.Bone:
                    case Resource.Cobweb:
                    case Resource.Oil:
                        resourceScorePrice = 200;
                        break;
                    case Resource.Amber:
                    case Resource.Eye:
                        resourceScorePrice = 300;
                        break;
                    case Resource.Heart:
                    case Resource.Brain:
                        resourceScorePrice = 500;
                        break;
                    // Types with no price are logged and skipped, adding nothing.
                    default:
                        UnityEngine.Debug.LogError("SessionStats: Unable to calculate score price for resource " + resource.resourceType);
                        continue;
                }

                // Example: 3 Wood and 1 Heart give 150 + 500 = 650, which resourcesScore
                // multiplies by scoreMultilayer.
                score += resourceScorePrice * resource.value;
            }
        }

        mResourcesScore = score;
    }
}
