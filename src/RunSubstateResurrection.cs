/// <summary>
/// Shows the resurrection offer while the world keeps updating. The constructor builds the GUI once
/// and sends its return choice to ending the session and its resurrect choice to TryResurrect.
/// AwakeAfterSuspension prices the offer from the session's resurrection count and shows the GUI.
/// It resurrects at once when the tutorial asks for InstantBlink. Each Update advances the camera,
/// runner, catcher, path, pickups and effects along with the GUI.
/// </summary>
public class RunSubstateResurrection : RunSubstate
{
    private readonly ResurrectionGui mResurrectionGui;

    public RunSubstateResurrection(RunSuperState iStateManager)
        : base(iStateManager)
    {
        mResurrectionGui = new ResurrectionGui();
        mResurrectionGui.ReturnToMenu += () =>
        {
            mStateManager.EndSession();
        };
        mResurrectionGui.ResurrectRunner += TryResurrect;

        mResurrectionGui.Update(0.0f);
    }

    public override void Initialize()
    {
        mState = State.Initialized;
    }

    public override void AwakeAfterSuspension()
    {
        mResurrectionGui.resurrectionPrice = GetResurrectionPrice();
        mResurrectionGui.enable = true;
        mState = State.Initialized;

        if (CommonObjects.tutorialController.resurrectionOverride == TutorialController.ResurrectionOverride.InstantBlink)
        {
            mStateManager.ResurrectRunner();
        }
    }

    public override void Update(float iDeltaTime)
    {
        mState = State.Running;

        CommonObjects.sceneCamera.Update(iDeltaTime);
        CommonObjects.runnerController.Update(iDeltaTime);
        CommonObjects.catchRunner.Update(iDeltaTime);
        CommonObjects.pathController.Update(iDeltaTime);

        CommonObjects.pickupManager.Update(iDeltaTime);
        CommonObjects.fxManager.Update(iDeltaTime);

        mResurrectionGui.Update(iDeltaTime);
    }

    public override void ProcessInput(UnityEngine.Touch iTouch, InputProcessor.InterpretedAction iInterpretedAction, float iGyro)
    {
        mResurrectionGui.ProcessInput(iTouch);
    }

    public override void Suspend()
    {
        mResurrectionGui.enable = false;
        mState = State.Suspended;
    }

    private int GetResurrectionPrice()
    {
        // The price rises by two per resurrection already used: 0 gives 2, 1 gives 4, 2 gives 6.
        return (mStateManager.mSessionStats.resurrections + 1) * 2;
    }

    private void TryResurrect()
    {
        // If the shop cannot take the price, a popup offers it as gems. Choosing an in-app
        // purchase buys it, and on completion the code retries with a newly computed price,
        // resurrecting only if that attempt succeeds. Other popup actions do nothing here.
        bool gotGems = ShopManager.TryResurrect(GetResurrectionPrice());
        if (gotGems)
        {
            mStateManager.ResurrectRunner();
        }
        else
        {
            System.Action RepeatResurrection = () =>
            {
                bool _gotGems = ShopManager.TryResurrect(GetResurrectionPrice());
                if (_gotGems)
                {
                    mStateManager.ResurrectRunner();
                }
            };

            SuggestionPopup.ProcessActionHandler ConfirmPopup =
                iAction =>
                {
                    if (iAction is SuggestionBuyInApp)
                    {
                        var buyAction = (SuggestionBuyInApp)iAction;
                        ShopManager.TryPurchaseInApp(buyAction.product, mResurrectionGui.mGuiCamera, RepeatResurrection);
                    }
                };

            var navigationCapListItem = new CastleManager.Price(new[]
            {
                new CastleManager.PriceConstructor(Resource.Gems, GetResurrectionPrice())
            });

            new SuggestionPopup(mResurrectionGui.mGuiCamera, navigationCapListItem, ConfirmPopup, true);
        }
    }
}
