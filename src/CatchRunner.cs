using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Igor, the catch character, who runs ahead of the runner along its road. He keeps his lead while
/// the runner is human; the monster gains on him only by its extra speed and catches him once it
/// comes within reach: the camera shakes, the reward of the tile set is given and his bag flies
/// to the runner. He is back ahead when monster mode is over. In the menu he stands at his place
/// of the menu set.
/// </summary>
public class CatchRunner
{
    public enum Status
    {
        MenuIdle,
        Running,
        Captured
    }

    private const float LeadDistance = 6f;
    private const float LeadRecoverySpeed = 1.5f;
    private const float CaptureDistance = 0.5f;
    /// <summary>
    /// At the start of a run from the menu he leaves his menu place for the road in a second.
    /// </summary>
    private const float MenuPositionBlendSpeed = 1f;

    private readonly RoadBuilder mPathController;
    private readonly RoadRunner mRunnerController;
    private readonly CharacterAvatar mAvatar;

    private Status mStatus;
    private float mLead;
    private Vector3 mRailPosition;
    private float mRailAngle;
    private bool mMockingRunner;
    private bool mBlendRailPositionWithMenuPosition;
    private float mBlendRailPositionWithMenuPositionTime;

    public event Action OnCapturedByMonsterEvent;

    /// <summary>
    /// The avatar is the first Catch character of the database.
    /// </summary>
    public CatchRunner(RoadBuilder iPathController, RoadRunner iRunnerController, PickUpManager iPickUpManager)
    {
        mPathController = iPathController;
        mRunnerController = iRunnerController;

        CharacterData catchData = Database.Characters.mCharacterDatas.Values.FirstOrDefault(_data => _data.type == CharacterData.CharacterType.Catch);
        if (catchData == null)
        {
            Debug.LogError("CatchRunner: No Catch character in the database.");
            return;
        }
        mAvatar = Database.Characters.GetAvatar(catchData.characterName);
    }

    public Status status
    {
        get { return mStatus; }
        set
        {
            if (mStatus == value)
            {
                return;
            }
            mStatus = value;
            OnStatusChange(value);
        }
    }

    public CharacterAvatar avatar
    {
        get { return mAvatar; }
    }

    public Vector3 avatarPosition
    {
        get { return mAvatar.transform.position; }
    }

    /// <summary>
    /// His place on the middle of the road (in the menu, his menu place).
    /// </summary>
    public Vector3 railPosition
    {
        get { return mRailPosition; }
    }

    /// <summary>
    /// iBlendMenuPositionStart: the run starts from the menu, where he stands at his menu place.
    /// </summary>
    public void StartRun(SessionStats iSessionStats, bool iBlendMenuPositionStart)
    {
        mLead = LeadDistance;
        mBlendRailPositionWithMenuPosition = iBlendMenuPositionStart;
        mBlendRailPositionWithMenuPositionTime = 0;

        // Restarts the running state even when he is already running.
        mStatus = Status.Running;
        OnStatusChange(Status.Running);
    }

    public void Update(float iDeltaTime)
    {
        switch (mStatus)
        {
            case Status.MenuIdle:
                UpdateMenuIdle();
                break;
            case Status.Running:
                UpdateRunning(iDeltaTime);
                break;
            case Status.Captured:
                // Back ahead, at his full lead, once the monster is human again.
                if (!mRunnerController.isInMonsterMode)
                {
                    mLead = LeadDistance;
                    status = Status.Running;
                }
                break;
        }
    }

    private void OnStatusChange(Status iStatus)
    {
        switch (iStatus)
        {
            case Status.MenuIdle:
                mAvatar.renderingEnable = true;
                break;
            case Status.Running:
                mMockingRunner = false;
                mAvatar.renderingEnable = true;
                mAvatar.scale = mAvatar.mData.runScale;
                mAvatar.AnimateRun(true);
                break;
            case Status.Captured:
                mAvatar.renderingEnable = false;
                break;
        }
    }

    private void UpdateMenuIdle()
    {
        MenuSetData menuSet = GetMenuSetData();
        mRailPosition = menuSet.CatchCharacterLocation;
        mRailAngle = menuSet.CatchCharacterRotation;

        mAvatar.transform.position = mRailPosition;
        mAvatar.transform.eulerAngles = new Vector3(0, mRailAngle, 0);
        mAvatar.scale = mAvatar.mData.menuScale * menuSet.CatchCharacterScale;
    }

    /// <summary>
    /// While the runner is down he stops and mocks it.
    /// </summary>
    private void UpdateRunning(float iDeltaTime)
    {
        if (mRunnerController.knockedOut)
        {
            if (!mMockingRunner)
            {
                mMockingRunner = true;
                mAvatar.AnimateMocking();
            }
            return;
        }

        if (mRunnerController.isInMonsterMode)
        {
            mLead -= mRunnerController.speed * (mRunnerController.mMonsterComponent.speedMultiplyer - 1) * iDeltaTime;
            if (mLead <= CaptureDistance)
            {
                Capture();
                return;
            }
        }
        else
        {
            mLead = Mathf.MoveTowards(mLead, LeadDistance, LeadRecoverySpeed * iDeltaTime);
        }

        PlaceOnRoad();
        UpdateAvatarMovement(iDeltaTime);
        mAvatar.SetRunSpeed(mRunnerController.speed);
    }

    private void Capture()
    {
        status = Status.Captured;

        if (OnCapturedByMonsterEvent != null)
        {
            OnCapturedByMonsterEvent();
        }

        // The reward is that of the tile set the runner is in.
        string setName = mPathController.activeTileset;
        ShopManager.RewardMonsterCapture(setName, CommonObjects.pathDesigner.GetSetLoopCount(setName));

        CommonObjects.fxManager.Spawn(FxBase.FxType.IgorBag);
    }

    /// <summary>
    /// Finds his place mLead ahead of the runner along the road. Where the road ends before that
    /// (it waits at a turn the runner has not taken), he waits at the turn and his lead shrinks to
    /// what the road has.
    /// </summary>
    private void PlaceOnRoad()
    {
        int index = mRunnerController.tileIndex;
        BezierCurve rail;
        Tile tile;
        if (mPathController.GetTile(index, out rail, out tile) != RoadBuilder.TileRequestResult.Success)
        {
            return;
        }

        float length = mRunnerController.tileLength + mLead;
        while (true)
        {
            BezierCurve nextRail;
            Tile nextTile;
            bool roadGoesOn = mPathController.GetTile(index + 1, out nextRail, out nextTile) == RoadBuilder.TileRequestResult.Success;
            float end = roadGoesOn ? rail.mLength : GetRoadEnd(tile, rail);
            if (length <= end)
            {
                break;
            }
            if (!roadGoesOn)
            {
                mLead -= length - end;
                length = end;
                break;
            }
            length -= rail.mLength;
            index++;
            rail = nextRail;
            tile = nextTile;
        }

        mRailPosition = tile.TransformRail(rail, length, out mRailAngle);
    }

    /// <summary>
    /// Where the road stops on the last rail laid: at a turn tile's exits, else at the rail's end.
    /// </summary>
    private static float GetRoadEnd(Tile iTile, BezierCurve iRail)
    {
        if (iTile.type == Tile.TileType.Turn && iRail == iTile.mainRail)
        {
            float turnLength = Math.Max(iTile.leftTurnIntersectionLength, iTile.rightTurnIntersectionLength);
            if (turnLength > 0)
            {
                return turnLength;
            }
        }
        return iRail.mLength;
    }

    private void UpdateAvatarMovement(float iDeltaTime)
    {
        Vector3 position = mRailPosition;

        if (mBlendRailPositionWithMenuPosition)
        {
            mBlendRailPositionWithMenuPositionTime += iDeltaTime * MenuPositionBlendSpeed;
            float blend = Mathf.Clamp01(mBlendRailPositionWithMenuPositionTime);
            position = Vector3.Lerp(GetMenuSetData().CatchCharacterLocation, mRailPosition, blend);

            if (blend >= 1)
            {
                mBlendRailPositionWithMenuPosition = false;
            }
        }

        mAvatar.transform.position = position;
        mAvatar.transform.eulerAngles = new Vector3(0, mRailAngle, 0);
    }

    private static MenuSetData GetMenuSetData()
    {
        return CommonObjects.menuEnvironment.menuSetData;
    }
}
