using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// PopupManager: the stack of open popups, which one gets the frame and the input, and the two
/// callbacks that hand the frame between the popups and the game.
/// </summary>
public class PopupTests : IDisposable
{
    private const float FrameTime = 1f / 60f;

    /// <summary>A popup that counts what reaches it; a touch that begins on it may run an action.</summary>
    private class ProbePopup : GuiPopup
    {
        public int updates;
        public int layouts;
        public int touches;
        public Action<ProbePopup> onTouch;

        public ProbePopup(Camera iCamera) : base(iCamera) { }

        protected override string popupName { get { return "Probe"; } }

        public void Close() { Disable(); }

        public override void Update(float iDeltaTime) { updates++; }

        public override void UpdateGuiPositions() { layouts++; }

        protected override void OnInputBegan(Ray iTouchRay)
        {
            touches++;
            if (onTouch != null) onTouch(this);
        }
    }

    private readonly List<string> mCalls = new List<string>();
    private readonly Camera mCamera = new GameObject("Popup Test Camera").AddComponent<Camera>();
    private readonly InputProcessor mInput = InputProcessor.Create();

    public PopupTests()
    {
        PopupManager.Instance.Initialize(() => mCalls.Add("shown"), () => mCalls.Add("closed"));
    }

    public void Dispose()
    {
        UnityEngine.Object.Destroy(mCamera.gameObject);
    }

    /// <summary>A tap: the touch begins and ends, going through the input processor to the popups.</summary>
    private void Tap()
    {
        Host.AddTouch(0, new Vector2(100f, 100f), TouchPhase.Began);
        Host.Frame(FrameTime);
        mInput.Update(FrameTime, PopupManager.Instance);
        Host.AddTouch(0, new Vector2(100f, 100f), TouchPhase.Ended);
        Host.Frame(FrameTime);
        mInput.Update(FrameTime, PopupManager.Instance);
    }

    [Fact]
    public void CallbacksFireOnFirstShownAndAllClosed()
    {
        ProbePopup lBottom = new ProbePopup(mCamera);
        ProbePopup lTop = new ProbePopup(mCamera);
        Assert.Equal(new[] { "shown" }, mCalls);

        lTop.Close();
        Assert.Equal(new[] { "shown" }, mCalls);

        lBottom.Close();
        Assert.Equal(new[] { "shown", "closed" }, mCalls);
    }

    [Fact]
    public void OnlyTheTopPopupIsUpdatedAndTouched()
    {
        ProbePopup lBottom = new ProbePopup(mCamera);
        ProbePopup lTop = new ProbePopup(mCamera);

        PopupManager.Instance.Update(FrameTime);
        Tap();
        Assert.Equal((1, 1), (lTop.updates, lTop.touches));
        Assert.Equal((0, 0), (lBottom.updates, lBottom.touches));

        // Closing the top gives the frame and the input back to the one below.
        lTop.Close();
        PopupManager.Instance.Update(FrameTime);
        Tap();
        Assert.Equal((1, 1), (lTop.updates, lTop.touches));
        Assert.Equal((1, 1), (lBottom.updates, lBottom.touches));
        lBottom.Close();
    }

    [Fact]
    public void ScreenResizeLaysOutEveryOpenPopup()
    {
        ProbePopup lBottom = new ProbePopup(mCamera);
        ProbePopup lTop = new ProbePopup(mCamera);
        PopupManager.Instance.Update(FrameTime);
        Assert.Equal((0, 0), (lBottom.layouts, lTop.layouts));

        int lWidth = Host.screenWidth;
        Host.screenWidth = 1080;
        PopupManager.Instance.Update(FrameTime);
        PopupManager.Instance.Update(FrameTime);
        Host.screenWidth = lWidth;

        Assert.Equal((1, 1), (lBottom.layouts, lTop.layouts));
        lTop.Close();
        lBottom.Close();
    }

    [Fact]
    public void PopupClosingItselfAndOpeningTheNextInOneCallKeepsThePopupsActive()
    {
        // As a confirmation popup does: it closes itself, then its callback opens the next one.
        ProbePopup lNext = null;
        ProbePopup lFirst = new ProbePopup(mCamera);
        lFirst.onTouch = _popup =>
        {
            _popup.Close();
            lNext = new ProbePopup(mCamera);
        };

        Tap();
        Assert.NotNull(lNext);
        // The last "shown" leaves the frame with the popups, as RootGameScript's state follows
        // the callbacks.
        Assert.Equal(new[] { "shown", "closed", "shown" }, mCalls);

        Tap();
        PopupManager.Instance.Update(FrameTime);
        Assert.Equal((1, 0), (lFirst.touches, lFirst.updates));
        Assert.Equal((1, 1), (lNext.touches, lNext.updates));

        lNext.Close();
        Assert.Equal("closed", mCalls[mCalls.Count - 1]);
    }
}
