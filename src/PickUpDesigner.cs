/*
 * Lays out coins and other pickups along each rail of the road as it is built, one tile at a time.
 * DesignSpawns picks a strategy for each tile from the tile's instructions, the previous tile's
 * result and a coin budget. It then hands a fresh SpawnConfiguration to one Spawn method, which
 * fills in the lane, the spawn list, the result and the leftover step, and that configuration
 * becomes the previous one for the next call. Spacing stays at PickupStep across tile borders
 * because the leftover step is carried forward. A running count of coins in one lane forces a lane
 * change once it passes MaximumSpawnInLineQuantity. InitializeSession must run before obstacle
 * tiles with jumps are designed, because the pickup at a jump's end draws from the type list it
 * builds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;

public class PickUpDesigner
{
    /// <summary>
    /// Outcome of one tile's design, which the next call branches on: TurnStartSpawn routes the
    /// next rail to SpawnTurnEnd, ObstacleSpawn forces a lane switch in SpawnClean, and TileSkipped
    /// lets the next spawn choose a lane freely and breaks the in-lane run.
    /// </summary>
    private enum SpawnResult
    {
        TileSkipped = 0, NormalSpawn, ObstacleSpawn, TurnStartSpawn
    }

    /// <summary>
    /// Per-tile record written by one Spawn method and read back on the next DesignSpawns call as
    /// the previous configuration. A fresh instance has lane Left, no spawns and result
    /// TileSkipped.
    /// </summary>
    private class SpawnConfiguration
    {
        public Tile tile;
        public BezierCurve rail;
        /// <summary>
        /// Distance past this rail's end at which the next coin would have landed; the next rail
        /// starts its coins there so spacing stays PickupStep. Example: a last coin at 2.95 on a
        /// 3.0 rail puts the next position at 3.30, so 0.30 is carried.
        /// </summary>
        public float leftowerStep;
        public PickupSpawn[] spawns;
        public PickupSpawn.Lane lane;
        public SpawnResult result = SpawnResult.TileSkipped;
        /// <summary>
        /// Coins already laid in this lane by the unbroken run of earlier non-skipped tiles;
        /// cleared when the lane changes.
        /// </summary>
        public int spawnedInPreviousSequence = 0;

        public SpawnConfiguration(Tile iTile, BezierCurve iRail)
        {
            tile = iTile;
            rail = iRail;
        }
    }

    private const string JumpConfigLocation = "Configs/CoinObsticleJump";

    //-----------------Curves DEFINITION--------------------
    private AnimationCurve mJumpingAnimationCurve;

    private const float GemDropTime = 60f; // sec
    private const float BoostDropTime = 10f; // sec

    /// <summary>
    /// Coin budget earned per unit of rail length; see DesignSpawns.
    /// </summary>
    private const float CoinsPerLengthUnit = 0.8f;
    private const float PickupStep = 0.35f;
    private const float PickupYOffset = 0.30f;

    private const int MinimumSpawnQuantity = 7; // 2.45 length units
    private const int MaximumSpawnInLineQuantity = 13; // 4.55 length units

    /// <summary>
    /// Gap left before the first coin when the lane changes, giving room to move across; also the
    /// least free length a rail or obstacle approach must have to allow a switch.
    /// </summary>
    private const float MinimumLaneSwitchStep = 1.1f;

    /// <summary>
    /// Starts as an empty skipped configuration so the first DesignSpawns call has a previous one
    /// to compare against.
    /// </summary>
    private SpawnConfiguration mLastSpawnConfiguration = new SpawnConfiguration(null, null);

    /// <summary>
    /// Coin budget: it grows by each rail's share after that rail is designed and shrinks by one
    /// per pickup placed, so it can go negative; ordinary tiles are skipped while it is under
    /// MinimumSpawnQuantity.
    /// </summary>
    private int mAvalibeCoinsForSpawn;

    private SessionConfig mSessionConfig;
    private SessionStats mSessionStats;

    /// <summary>
    /// Boost and super coin types enabled for the session, stored as ints; filled by
    /// InitializeSession.
    /// </summary>
    private int[] mPossiblePickUpTypes;

    private float mBoostSpawnTimestamp;
    private float mGemSpawnTimestamp;

    /// <summary>
    /// Last boost handed out, or Coin after Reset or after a single-type alternation, so the same
    /// boost is not given twice in a row.
    /// </summary>
    private PickUp.Type mLastBoostSpawnType;

    public PickUpDesigner()
    {
        // The jump curve maps distance past the obstacle start to extra coin height; its last key
        // time is used as the jump length.
        mJumpingAnimationCurve = CurveConfig.LoadCurveConfig(JumpConfigLocation);
    }

    /// <summary>
    /// Chooses one strategy in priority order: NoPickups, ForcePickups and MileStonePickup
    /// instructions first, then the rail after a turn start, then the budget check, then the tile
    /// type. Ordinary tiles are skipped one time in four at random. A Turn tile's other rails that
    /// do not follow a turn start, and unmatched tile types, fall through with null spawns and lane
    /// Left, so the returned array may be null.
    /// </summary>
    public PickupSpawn[] DesignSpawns(Tile iTile, BezierCurve iRail, RoadBuilder.RailTurn iTurn = RoadBuilder.RailTurn.None)
    {
        // Example: a rail of 10.6 units yields floor(8.48) = 8 coins of budget. The budget is only
        // added after this tile is designed, so a rail's own length never pays for its own coins.
        int coinAmmount = Mathf.FloorToInt(iRail.mLength * CoinsPerLengthUnit);
        SpawnConfiguration currentConfiguration = new SpawnConfiguration(iTile, iRail);

        // The in-lane count is carried over only from a tile that spawned something; a skipped
        // tile breaks the run.
        if (mLastSpawnConfiguration.result != SpawnResult.TileSkipped && mLastSpawnConfiguration.spawns != null)
        {
            currentConfiguration.spawnedInPreviousSequence = mLastSpawnConfiguration.spawnedInPreviousSequence + mLastSpawnConfiguration.spawns.Length;
        }

        if (iTile.instructions != null && iTile.instructions.FirstOrDefault(_instruction => _instruction.type == Instruction.Type.NoPickups) != null)
        {
            currentConfiguration.leftowerStep = 0f;
            currentConfiguration.result = SpawnResult.TileSkipped;
        }
        else if (iTile.instructions != null && iTile.instructions.FirstOrDefault(_instruction => _instruction.type == Instruction.Type.ForcePickups) != null)
        {
            var forcePickups = (iTile.instructions.FirstOrDefault(_instruction => _instruction.type == Instruction.Type.ForcePickups) as ForcePickups);
            var forcedLane = forcePickups != null ? forcePickups.lane : ForcePickups.Lane.Center;
            SpawnForced(mLastSpawnConfiguration, ref currentConfiguration, forcedLane);
        }
        else if (iTile.instructions != null && iTile.instructions.FirstOrDefault(_instruction => _instruction.type == Instruction.Type.MileStonePickup) != null)
        {
            SpawnMileStone(mLastSpawnConfiguration, ref currentConfiguration);
        }
        else if (mLastSpawnConfiguration.result == SpawnResult.TurnStartSpawn)
        {
            SpawnTurnEnd(mLastSpawnConfiguration, ref currentConfiguration);
        }
        else if (mAvalibeCoinsForSpawn < MinimumSpawnQuantity)
        {
            currentConfiguration.leftowerStep = 0f;
            currentConfiguration.result = SpawnResult.TileSkipped;
        }
        else if (iTile.type == Tile.TileType.Turn && iTile.mainRail == iRail)
        {
            SpawnTurnStart(mLastSpawnConfiguration, ref currentConfiguration, iTurn);
        }
        else if (iTile.type == Tile.TileType.Normal)
        {
            // Range(0, 4) yields 0 to 3, so a quarter of ordinary tiles are skipped.
            bool tileSkip = UnityEngine.Random.Range(0, 4) == 0;

            if (!tileSkip)
            {
                SpawnClean(mLastSpawnConfiguration, ref currentConfiguration);
            }
            else
            {
                currentConfiguration.leftowerStep = 0f;
                currentConfiguration.result = SpawnResult.TileSkipped;
            }
        }
        else if (iTile.type == Tile.TileType.Obsticle)
        {
            SpawnObstacle(mLastSpawnConfiguration, ref currentConfiguration);
        }

        // A lane change ends the run, so the forced-switch threshold counts only coins in one
        // lane. A skip other than a milestone leaves the lane at its default Left, which is what
        // gets compared here.
        if (mLastSpawnConfiguration.lane != currentConfiguration.lane)
        {
            currentConfiguration.spawnedInPreviousSequence = 0;
        }
        mAvalibeCoinsForSpawn += coinAmmount;

        // Stored even when the tile is skipped, so the next call sees this tile and its result.
        mLastSpawnConfiguration = currentConfiguration;
        return currentConfiguration.spawns;
    }

    /// <summary>
    /// Restarts the run. Setting the timestamps to now delays the first gem by GemDropTime and the
    /// first boost by BoostDropTime. The emptied budget makes ordinary tiles skip until rails have
    /// added at least MinimumSpawnQuantity coins.
    /// </summary>
    public void Reset()
    {
        mLastBoostSpawnType = PickUp.Type.Coin;
        mBoostSpawnTimestamp = Time.time;
        mGemSpawnTimestamp = Time.time;
        mAvalibeCoinsForSpawn = 0;
        mLastSpawnConfiguration = new SpawnConfiguration(null, null);
    }

    /// <summary>
    /// Must be called before obstacles are designed, since GetRandomPickUpType reads the type list
    /// built here.
    /// </summary>
    public void InitializeSession(SessionConfig iSessionConfig, SessionStats iSessionStats)
    {
        mSessionConfig = iSessionConfig;
        mSessionStats = iSessionStats;
        UpdatePossiblePickUpTypes(iSessionConfig);
    }

    /// <summary>
    /// Adds one entry per enabled boost or super coin; an empty list makes jump-end pickups fall
    /// back to coins or gems.
    /// </summary>
    private void UpdatePossiblePickUpTypes(SessionConfig iSessionConfig)
    {
        List<int> possibleTypes = new List<int>();

        if (iSessionConfig.superCoinEnabled)
        {
            possibleTypes.Add((int)PickUp.Type.SuperCoin);
        }
        if (iSessionConfig.enchanterBoostLevel > 0)
        {
            possibleTypes.Add((int)PickUp.Type.CoinEnchanter);
        }
        if (iSessionConfig.magnetBoostLevel > 0)
        {
            possibleTypes.Add((int)PickUp.Type.Magnet);
        }
        if (iSessionConfig.shieldBoostLevel > 0)
        {
            possibleTypes.Add((int)PickUp.Type.Shield);
        }
        if (iSessionConfig.scoreBoost > 0)
        {
            possibleTypes.Add((int)PickUp.Type.ScoreBoost);
        }

        mPossiblePickUpTypes = possibleTypes.ToArray();
    }

    /// <summary>
    /// Lays coins on a turn tile's main rail up to just before the intersection, keeping the
    /// previous lane unless the previous tile was skipped. The stop point depends on turn direction
    /// and lane: the lane on the turn's side stops 0.215 plus one step short of the intersection
    /// length, the middle lane stops at it, and the far lane stops 0.215 past it. The result
    /// TurnStartSpawn makes the next rail continue the line in SpawnTurnEnd.
    /// </summary>
    private void SpawnTurnStart(SpawnConfiguration iLastSpawnConfiguration, ref SpawnConfiguration outConfiguration, RoadBuilder.RailTurn iTurn)
    {
        if (iTurn == RoadBuilder.RailTurn.None || iTurn == RoadBuilder.RailTurn.Any)
        {
            Debug.LogError("PickUpDesigner: SpawnTurnStart recived turn " + iTurn + ". This should not happen.");
        }

        PickupSpawn.Lane lane;
        if (iLastSpawnConfiguration.result == SpawnResult.TileSkipped)
        {
            lane = (PickupSpawn.Lane)UnityEngine.Random.Range(0, 3);
        }
        else
        {
            lane = iLastSpawnConfiguration.lane;
        }

        float curLength;
        // A new lane starts at the switch gap; the same lane continues at the carried leftover
        // step.
        if (iLastSpawnConfiguration.lane != lane)
        {
            curLength = MinimumLaneSwitchStep;
        }
        else
        {
            curLength = iLastSpawnConfiguration.leftowerStep;
        }

        float length = 0f;
        //--------------------------Location of last coin in lane for turn start spawn-------------//
        if (iTurn == RoadBuilder.RailTurn.Left)
        {
            switch (lane)
            {
                case PickupSpawn.Lane.Left: //lane 0
                    length = outConfiguration.tile.leftTurnIntersectionLength - 0.215f - PickupStep;
                    break;
                case PickupSpawn.Lane.Middle: //lane 1
                    length = outConfiguration.tile.leftTurnIntersectionLength;
                    break;
                case PickupSpawn.Lane.Right: //lane 2
                    length = outConfiguration.tile.leftTurnIntersectionLength + 0.215f;
                    break;
            }
        }
        else if (iTurn == RoadBuilder.RailTurn.Right)
        {
            switch (lane)
            {
                case PickupSpawn.Lane.Left: //lane 0
                    length = outConfiguration.tile.rightTurnIntersectionLength + 0.215f;
                    break;
                case PickupSpawn.Lane.Middle: //lane 1
                    length = outConfiguration.tile.rightTurnIntersectionLength;
                    break; 
                case PickupSpawn.Lane.Right: //lane 2
                    length = outConfiguration.tile.rightTurnIntersectionLength - 0.215f - PickupStep;
                    break;
            }
        }
        else
        {
            // Any other turn value runs the line to 0.215 short of the tile's end.
            length = outConfiguration.tile.length - 0.215f;
        }
        //-------------------Placing all possible coins in lane-----------------------------


        int maxSpawn = Mathf.CeilToInt(outConfiguration.rail.mLength / PickupStep);
        List<PickupSpawn> spawns = new List<PickupSpawn>(maxSpawn);
        // Example: a start of 0.1 and a stop of 1.0 place coins at 0.10, 0.45 and 0.80, ending
        // with curLength 1.15 and a leftover of 0.15.
        while (curLength < length)
        {
            spawns.Add(new PickupSpawn(PickUp.Type.Coin, lane, curLength, PickupYOffset, GetPickUpXOffset(PickUp.Type.Coin)));
            curLength += PickupStep;
            mAvalibeCoinsForSpawn--; //eat avalible coins for crossroad too...
        }



        outConfiguration.result = SpawnResult.TurnStartSpawn;
        outConfiguration.lane = lane;
        // When no coin fits because the start is already past the stop point, the whole overshoot
        // is still carried as leftover.
        if (curLength - length > 0f)
        {
            outConfiguration.leftowerStep = curLength - length;
        }
        else
        {
            outConfiguration.leftowerStep = 0f;
        }
        outConfiguration.spawns = spawns.ToArray();

        if (outConfiguration.spawns.Length == 0)
        {
            Debug.Log("WTF " + length + " " + outConfiguration.tile.leftTurnIntersectionLength + " " + outConfiguration.tile.rightTurnIntersectionLength);
        }
    }

    /// <summary>
    /// Continues a turn-start coin line on whichever exit rail this is, in the same lane, ignoring
    /// the carried leftover. The start offset is 0.78 for the lane on the turn's side, 0.2625 for
    /// the middle lane and slightly negative for the far lane; on a rail that is neither exit it
    /// starts at 0. The result NormalSpawn lets the following rail be designed normally.
    /// </summary>
    private void SpawnTurnEnd(SpawnConfiguration iLastSpawnConfiguration, ref SpawnConfiguration outConfiguration)
    {
        float length = 0f;
        //------------------------Location of last coin in lane for turn end spawn---------------
        bool isLeftTurnExit = outConfiguration.tile.turnLeftRail == outConfiguration.rail;
        bool isRightTurnExit = outConfiguration.tile.turnRightRail == outConfiguration.rail;
        if (isLeftTurnExit)
        {
            switch (iLastSpawnConfiguration.lane)
            {
                case PickupSpawn.Lane.Left: //lane 0
                    length = 0.78f;
                    break;
                case PickupSpawn.Lane.Middle: //lane 1
                    length = 0.2625f;
                    break;
                case PickupSpawn.Lane.Right: //lane 2 
                    length = -0.167500024f;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("iLane", iLastSpawnConfiguration.lane, null);
            }
        }
        else if (isRightTurnExit)
        {
            switch (iLastSpawnConfiguration.lane)
            {
                case PickupSpawn.Lane.Left: //lane 0
                    length = -0.167500024f;
                    break;
                case PickupSpawn.Lane.Middle: //lane 1
                    length = 0.2625f;
                    break;
                case PickupSpawn.Lane.Right: //lane 2 
                    length = 0.78f;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("iLane", iLastSpawnConfiguration.lane, null);
            }
        }
        var lane = iLastSpawnConfiguration.lane; //black magic of shifting lanes from left to right
        float curLength = length;
        //-------------------Placing all possible coins in lane-----------------------------
        float totalLength = outConfiguration.rail.mLength;
        totalLength -= 0.6f; //Shortening lane from the end by 0.5 for obstacles placement on turn exits - 0.1f for coins overlap fix
        int maxSpawn = Mathf.CeilToInt(outConfiguration.rail.mLength / PickupStep);
        List<PickupSpawn> spawns = new List<PickupSpawn>(maxSpawn);
        // Example: the middle lane on a 3.0 rail stops at 2.4, placing seven coins from 0.2625 to
        // 2.3625 with a leftover of 0.3125.
        while (curLength < totalLength)
        {
            spawns.Add(new PickupSpawn(PickUp.Type.Coin, lane, curLength, PickupYOffset, GetPickUpXOffset(PickUp.Type.Coin)));
            curLength += PickupStep;
            mAvalibeCoinsForSpawn--;
        }

        outConfiguration.result = SpawnResult.NormalSpawn;
        outConfiguration.lane = lane;
        if (curLength - totalLength > 0f)
        {
            outConfiguration.leftowerStep = curLength - totalLength;
        }
        else
        {
            outConfiguration.leftowerStep = 0f;
        }
        outConfiguration.spawns = spawns.ToArray();
    }

    /// <summary>
    /// Lays a straight coin line in one lane on an ordinary tile, starting at the carried leftover
    /// step. A switch is forced after an obstacle, after a turn tile, or when the in-lane run
    /// exceeds MaximumSpawnInLineQuantity. Any switch adds MinimumLaneSwitchStep to the start and
    /// is allowed only when the rail leaves more than that beyond MinimumSpawnQuantity coins. A
    /// forced switch on a rail too short for one skips the tile.
    /// </summary>
    private void SpawnClean(SpawnConfiguration iLastSpawnConfiguration, ref SpawnConfiguration outConfiguration)
    {
        float curLength = iLastSpawnConfiguration.leftowerStep;
        float totalLength = outConfiguration.rail.mLength;


        // Reads the previous tile's type, so it needs a previous configuration with a tile; the
        // budget check in DesignSpawns sends the first ordinary tile after Reset to a skip
        // instead.
        bool forceLaneSwitch = iLastSpawnConfiguration.result == SpawnResult.ObstacleSpawn ||
                               iLastSpawnConfiguration.tile.type == Tile.TileType.Turn ||
                               iLastSpawnConfiguration.spawnedInPreviousSequence > MaximumSpawnInLineQuantity;



        //Leaving minimal spawn length at end... for safety... it makes no sense to make it occupy all track space - eat coin bag
        float freeTrackLength = totalLength - MinimumSpawnQuantity * PickupStep;


        // Example: a 4.0 rail leaves 4.0 - 2.45 = 1.55 free, more than 1.1, so a switch is
        // possible; a 3.4 rail leaves 0.95 and keeps the lane.
        PickupSpawn.Lane lane;
        if (forceLaneSwitch)
        {
            if (freeTrackLength > MinimumLaneSwitchStep)
            {
                // Picks one of the two other lanes and adds the gap to the leftover start.
                lane = GetRandomLane(iLastSpawnConfiguration.lane);
                curLength += MinimumLaneSwitchStep;
            }
            else
            {
                outConfiguration.leftowerStep = 0f;
                outConfiguration.result = SpawnResult.TileSkipped;

                return;
            }
        }
        else
        {
            if (freeTrackLength > MinimumLaneSwitchStep)
            {
                if (iLastSpawnConfiguration.result == SpawnResult.TileSkipped)
                {
                    lane = GetRandomLane();
                }
                else
                {
                    // The random lane may equal the previous one; the gap is added only on an
                    // actual change.
                    PickupSpawn.Lane randomLane = GetRandomLane();

                    if (randomLane != iLastSpawnConfiguration.lane)
                    {
                        curLength += MinimumLaneSwitchStep;
                    }

                    lane = randomLane;
                }
            }
            else
            {
                // Too short to switch, so the lane is kept, unless nothing was laid before, in
                // which case any lane will do.
                if (iLastSpawnConfiguration.result == SpawnResult.TileSkipped)
                {
                    lane = GetRandomLane();
                }
                else
                {
                    lane = iLastSpawnConfiguration.lane;
                }
            }
        }

        //There is no need to over stretch the lane with more than or close 3 step count... it gives no challenge to player.
        int maxSpawn = Mathf.CeilToInt((totalLength - curLength) / PickupStep);

        // A line with more than MaximumSpawnInLineQuantity positions is trimmed evenly from both
        // ends, but only when at least four positions would go. Example: a 6.9 rail starting at 0
        // gives 20 positions, 7 too many, so each end moves in by 1.225, leaving 1.225 to 5.675
        // and 13 coins. With 14 to 16 positions the full line is kept.
        if (maxSpawn > MaximumSpawnInLineQuantity)
        {
            int decreaseMaxSpawnCount = maxSpawn - MaximumSpawnInLineQuantity;
            float decrease = decreaseMaxSpawnCount * PickupStep * 0.5f;

            if (decreaseMaxSpawnCount > 3)
            {
                totalLength -= decrease;
                curLength += decrease;
                maxSpawn -= decreaseMaxSpawnCount;
            }
        }


        List<PickupSpawn> spawns = new List<PickupSpawn>(maxSpawn);
        while (curLength < totalLength)
        {
            spawns.Add(new PickupSpawn(PickUp.Type.Coin, lane, curLength, PickupYOffset, GetPickUpXOffset(PickUp.Type.Coin)));
            curLength += PickupStep;
            mAvalibeCoinsForSpawn--;
        }



        outConfiguration.result = SpawnResult.NormalSpawn;
        outConfiguration.lane = lane;
        if (curLength - totalLength > 0f)
        {
            outConfiguration.leftowerStep = curLength - totalLength;
        }
        else
        {
            outConfiguration.leftowerStep = 0f;
        }
        outConfiguration.spawns = spawns.ToArray();
    }

    /// <summary>
    /// Fills the whole rail with coins in the lane the instruction names, starting at the carried
    /// leftover step and ignoring the budget and run limits, though each coin still counts against
    /// the budget. The lane is converted by numeric value, so the two Lane enums must share
    /// numbering.
    /// </summary>
    private void SpawnForced(SpawnConfiguration iLastSpawnConfiguration, ref SpawnConfiguration outConfiguration, ForcePickups.Lane iLane)
    {
        float curLength = iLastSpawnConfiguration.leftowerStep;

        float totalLength = outConfiguration.rail.mLength;

        PickupSpawn.Lane lane = (PickupSpawn.Lane)iLane;

        int maxSpawn = Mathf.CeilToInt((totalLength - curLength) / PickupStep);
        List<PickupSpawn> spawns = new List<PickupSpawn>(maxSpawn);
        while (curLength < totalLength)
        {
            spawns.Add(new PickupSpawn(PickUp.Type.Coin, lane, curLength, PickupYOffset, GetPickUpXOffset(PickUp.Type.Coin)));
            curLength += PickupStep;
            mAvalibeCoinsForSpawn--;
        }

        outConfiguration.result = SpawnResult.NormalSpawn;
        outConfiguration.lane = lane;
        if (curLength - totalLength > 0f)
        {
            outConfiguration.leftowerStep = curLength - totalLength;
        }
        else
        {
            outConfiguration.leftowerStep = 0f;
        }
        outConfiguration.spawns = spawns.ToArray();
    }

    /// <summary>
    /// Lays coins in one lane up to and over an obstacle tile's obstacle, rising along the jump
    /// curve where that lane's obstacle can be jumped, and may end the line with a boost, gem or
    /// super coin. Lanes marked JumpBlocked are never used, and neither is the previous lane once
    /// the in-lane run exceeds MaximumSpawnInLineQuantity. The tile is skipped when no lane is left
    /// or when there is no room before the obstacle to reach an allowed lane. Reads
    /// obstacleConfiguration entries 0 to 2, so the tile needs three.
    /// </summary>
    private void SpawnObstacle(SpawnConfiguration iLastSpawnConfiguration, ref SpawnConfiguration outConfiguration)
    {
        float obstacleStart = outConfiguration.tile.obstacleStartPoint;
        float curLength;


        bool forceLaneSwitch = outConfiguration.spawnedInPreviousSequence > MaximumSpawnInLineQuantity;

        var _possibleLanes = new[] { true, true, true };

        if (forceLaneSwitch)
        {
            _possibleLanes[(int)iLastSpawnConfiguration.lane] = false;
        }

        if (outConfiguration.tile.obstacleConfiguration[0] == Tile.ObstacleConfiguration.JumpBlocked)
        {
            _possibleLanes[0] = false;
        }

        if (outConfiguration.tile.obstacleConfiguration[1] == Tile.ObstacleConfiguration.JumpBlocked)
        {
            _possibleLanes[1] = false;
        }

        if (outConfiguration.tile.obstacleConfiguration[2] == Tile.ObstacleConfiguration.JumpBlocked)
        {
            _possibleLanes[2] = false;
        }

        PickupSpawn.Lane lane;

        bool avaliableLane = _possibleLanes[0] || _possibleLanes[1] || _possibleLanes[2];
        if (!avaliableLane)
        {
            outConfiguration.leftowerStep = 0f;
            outConfiguration.result = SpawnResult.TileSkipped;
            return;
        }
        // Draws 0 to 2 until it hits an allowed lane; the check above guarantees one exists.
        Func<PickupSpawn.Lane> getRandomPossibleLane = () =>
        {
            int randomLane;
            do
            {
                randomLane = UnityEngine.Random.Range(0, 3);
            } while (!_possibleLanes[randomLane]);
            return (PickupSpawn.Lane)randomLane;
        };

        if (forceLaneSwitch)
        {
            if (obstacleStart > MinimumLaneSwitchStep)
            {
                lane = getRandomPossibleLane();
                curLength = MinimumLaneSwitchStep;
            }
            else
            {
                outConfiguration.leftowerStep = 0f;
                outConfiguration.result = SpawnResult.TileSkipped;

                return;
            }
        }
        else
        {
            if (obstacleStart > MinimumLaneSwitchStep)
            {
                lane = getRandomPossibleLane();

                // Changing from a lane that actually had coins starts at the switch gap from the
                // rail start; otherwise the carried leftover is kept.
                if (iLastSpawnConfiguration.result != SpawnResult.TileSkipped && lane != iLastSpawnConfiguration.lane)
                {
                    curLength = MinimumLaneSwitchStep;
                }
                else
                {
                    curLength = iLastSpawnConfiguration.leftowerStep;
                }
            }
            else if (_possibleLanes[(int)iLastSpawnConfiguration.lane])
            {
                lane = iLastSpawnConfiguration.lane;
                curLength = iLastSpawnConfiguration.leftowerStep;
            }
            else
            {
                // No room to leave a lane whose obstacle cannot be jumped.
                outConfiguration.leftowerStep = 0f;
                outConfiguration.result = SpawnResult.TileSkipped;
                return;
            }
        }

        //There is no need to over stretch the lane with more than or close 3 step count... it gives no challenge to player.
        int maxSpawn = Mathf.CeilToInt((outConfiguration.tile.obstacleStartPoint - curLength) / PickupStep);

        // Unlike SpawnClean, only the start moves, by whole steps, so at most
        // MaximumSpawnInLineQuantity coins precede the obstacle. Example: an obstacle at 6.0 with
        // a start at 0 gives ceil(17.14) = 18 positions, so the start moves 5 steps to 1.75.
        if (maxSpawn > MaximumSpawnInLineQuantity)
        {
            int decreaseMaxSpawnCount = maxSpawn - MaximumSpawnInLineQuantity;
            float decrease = decreaseMaxSpawnCount * PickupStep;

            curLength += decrease;
        }

        // A lane can be jumped when its obstacle is neither None nor Slide; only then do coins
        // follow the jump curve.
        bool canJump = outConfiguration.tile.obstacleConfiguration != null &&
            outConfiguration.tile.obstacleConfiguration.Length == 3 &&
            outConfiguration.tile.obstacleConfiguration[(int)lane] != Tile.ObstacleConfiguration.None &&
            outConfiguration.tile.obstacleConfiguration[(int)lane] != Tile.ObstacleConfiguration.Slide;

        float totalLength;
        if (canJump)
        {
            // A jump line ends at the obstacle start plus the curve's last key time; any other
            // line ends one unit past the obstacle start. Both are clamped to the rail length
            // below.
            totalLength = outConfiguration.tile.obstacleStartPoint + mJumpingAnimationCurve[mJumpingAnimationCurve.length - 1].time;
        }
        else
        {
            totalLength = outConfiguration.tile.obstacleStartPoint + 1;
        }

        totalLength = Mathf.Clamp(totalLength, 0f, outConfiguration.rail.mLength);

        maxSpawn = Mathf.CeilToInt((totalLength - curLength) / PickupStep);

        float startPoint = outConfiguration.tile.obstacleStartPoint;
        List<PickupSpawn> spawns = new List<PickupSpawn>(maxSpawn);
        bool wasSetToJump = false;
        while (curLength < totalLength)
        {
            // Height comes from the curve at the distance past the obstacle start.
            float yOffset = canJump ? mJumpingAnimationCurve.Evaluate(curLength - startPoint) : 0f;
            PickUp.Type type;
            // The last position of a jump line gets a random pickup type. For anything but a super
            // coin it moves one further step out, keeping the height computed for the unshifted
            // position.
            if (canJump && curLength + PickupStep > totalLength)
            {
                type = GetRandomPickUpType();
                if (type != PickUp.Type.SuperCoin)
                {
                    curLength += PickupStep;
                }
                wasSetToJump = true;
            }
            else
            {
                type = PickUp.Type.Coin;
            }
            spawns.Add(new PickupSpawn(type, lane, curLength, PickupYOffset + yOffset, GetPickUpXOffset(type)));
            curLength += PickupStep;
            mAvalibeCoinsForSpawn--;
        }

        // Pulls the coins leading into the end pickup toward the lane line: counting back from the
        // coin just before it, x offsets are scaled by 0, 0.25, 0.5 and 0.75, and earlier coins
        // keep theirs.
        if (wasSetToJump && spawns.Count > 1)
        {
            int xOffsetDecline = 0;
            for (int pickUpIndex = spawns.Count - 2; pickUpIndex >= 0; pickUpIndex--)
            {
                float newRatio = 1f - (4 - xOffsetDecline) * 0.25f; // not dependent on JumpingAnimationCurve!!!!!

                newRatio = Mathf.Clamp01(newRatio);

                spawns[pickUpIndex].xOffset *= newRatio;

                xOffsetDecline++;
            }
        }

        outConfiguration.result = SpawnResult.ObstacleSpawn;
        outConfiguration.lane = lane;
        if (curLength - totalLength > 0f)
        {
            outConfiguration.leftowerStep = curLength - totalLength;
        }
        else
        {
            outConfiguration.leftowerStep = 0f;
        }
        outConfiguration.spawns = spawns.ToArray();
    }

    /// <summary>
    /// Coins and super coins get a random sideways jitter of up to 0.035 either way; the other
    /// listed types share a fixed -0.01, and any other type gets 0.
    /// </summary>
    private float GetPickUpXOffset(PickUp.Type iType)
    {
        // Mushroom center offset
        switch (iType)
        {
            case PickUp.Type.Coin:
            case PickUp.Type.SuperCoin:
                return UnityEngine.Random.Range(-0.035f, 0.035f);
            case PickUp.Type.Gem:
            case PickUp.Type.CoinEnchanter:
            case PickUp.Type.Magnet:
            case PickUp.Type.Shield:
            case PickUp.Type.ScoreBoost:
            case PickUp.Type.TypeCount:
                return -0.01f;
        }

        return 0f;
    }

    /// <summary>
    /// Picks the jump-end pickup. A gem comes first, on a one-in-three roll once GemDropTime has
    /// passed since the last gem. Otherwise a boost is given only when types are enabled and
    /// BoostDropTime has passed since the last boost; in all other cases the result is a coin. With
    /// one enabled type the result alternates between it and a coin at each chance. With several
    /// types the pick is rerolled until it differs from the last boost, which always ends because
    /// the list holds distinct entries.
    /// </summary>
    private PickUp.Type GetRandomPickUpType()
    {
        bool spawnGem = UnityEngine.Random.Range(0, 3) == 0;
        if (spawnGem && Time.time - mGemSpawnTimestamp >= GemDropTime)
        {
            mGemSpawnTimestamp = Time.time;

            return PickUp.Type.Gem;
        }

        if(mPossiblePickUpTypes.Length == 0)
        {
            return PickUp.Type.Coin;
        }

        if(Time.time - mBoostSpawnTimestamp < BoostDropTime)
        {
            return PickUp.Type.Coin;
        }

        if (mPossiblePickUpTypes.Length == 1)
        {
            mBoostSpawnTimestamp = Time.time;

            PickUp.Type boostType = (PickUp.Type)mPossiblePickUpTypes[0];
            if(mLastBoostSpawnType == boostType)
            {
                mLastBoostSpawnType = PickUp.Type.Coin;
                return PickUp.Type.Coin;
            }

            mLastBoostSpawnType = boostType;
            return boostType;
        }

        PickUp.Type randomType;
        do
        {
            randomType = (PickUp.Type)mPossiblePickUpTypes[UnityEngine.Random.Range(0, mPossiblePickUpTypes.Length)];
        } while (mLastBoostSpawnType == randomType);

        mBoostSpawnTimestamp = Time.time;
        mLastBoostSpawnType = randomType;

        return randomType;
    }

    /// <summary>
    /// Places a single super coin in the middle lane at half the tile's length without charging the
    /// budget. The result TileSkipped with a leftover of 0 makes the next tile start a fresh run.
    /// </summary>
    private void SpawnMileStone(SpawnConfiguration iLastSpawnConfiguration, ref SpawnConfiguration outConfiguration)
    {
        List<PickupSpawn> spawns = new List<PickupSpawn>(1);
        spawns.Add(new PickupSpawn(PickUp.Type.SuperCoin, PickupSpawn.Lane.Middle, outConfiguration.tile.length * 0.5f, PickupYOffset, GetPickUpXOffset(PickUp.Type.SuperCoin)));

        outConfiguration.result = SpawnResult.TileSkipped;
        outConfiguration.lane = PickupSpawn.Lane.Middle;
        outConfiguration.spawns = spawns.ToArray();
    }

    /// <summary>
    /// Returns one of the two lanes other than iExclusion with equal odds: excluding Left gives
    /// Middle or Right, excluding Middle gives Left or Right, and excluding Right gives Left or
    /// Middle.
    /// </summary>
    private PickupSpawn.Lane GetRandomLane(PickupSpawn.Lane iExclusion)
    {
        int lane0 = iExclusion == PickupSpawn.Lane.Left ? 1 : 0;
        int lane1 =  lane0 != 1 && iExclusion != PickupSpawn.Lane.Middle ? 1 : 2;

        return (PickupSpawn.Lane)(UnityEngine.Random.Range(0, 2) == 0 ? lane0 : lane1);
    }

    /// <summary>
    /// Any of the three lanes with equal odds.
    /// </summary>
    private PickupSpawn.Lane GetRandomLane()
    {
        return (PickupSpawn.Lane)UnityEngine.Random.Range(0, 3);
    }

}
