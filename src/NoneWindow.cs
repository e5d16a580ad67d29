using System;

/// <summary>
/// The window of State.None, while the menu is off: it has no camera and shows nothing.
/// </summary>
public class NoneWindow : MenuWindow
{
    public NoneWindow(Action<MainMenuGui.State> iStateSwitch, MainMenuGui iMainMenuGui)
        : base(iStateSwitch, iMainMenuGui)
    {
    }

    public override void Update(float iDeltaTime)
    {
    }

    public override void UpdateGuiPositions()
    {
    }

    protected override void OnDisable()
    {
    }

    protected override void OnEnable()
    {
    }
}
