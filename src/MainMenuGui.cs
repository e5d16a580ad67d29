/*
 * Holds one window per State and shows only the window for the current state. Each window gets a
 * callback that sets the state, so windows switch screens through the state setter. Updates and
 * input go only to the active window. Turning enable on or off shows the shared root and goes to
 * Main, or hides everything and goes to None. The screen size is checked on each Update, and when
 * it changes every window is laid out again at the start of the next Update.
 */
using System;
using UnityEngine;

    public class MainMenuGui
    {
        /// <summary>
        /// StateCount is only the array size and is never used as a state.
        /// </summary>
        public enum State
        {
            None,

            Main,

            Challenges,

            Network,

            Avatars,

            ProfileEditor,

            Shop,

            Castle,

            EndGameMenu,

            StateCount,
        }

        public MainMenuGui(Action iStartSession)
        {
            mStartSession = iStartSession;

            mRoot = CreateRoot();

            // The lambda goes through the state property, so a switch a window asks for runs
            // OnStateChange, and asking for the current state does nothing.
            Action<State> wStateSwitch = iState =>
                {
                    state = iState;
                };

            // There is one slot per enum value, indexed by its cast. Every slot is filled below,
            // because activeWindow and the loops use each one.
            mMenuWindows = new MenuWindow[(int)State.StateCount];
            mMenuWindows [(int)State.None] = new NoneWindow(wStateSwitch, this);
            mMenuWindows [(int)State.Main] = new MainWindow(mRoot, wStateSwitch, iStartSession, this);
            mMenuWindows [(int)State.Challenges] = new DebugChallangesWindow(mRoot, wStateSwitch, this);
            mMenuWindows [(int)State.Network] = new DebugNetworkWindow(mRoot, wStateSwitch, this);
            mMenuWindows [(int)State.ProfileEditor] = new DebugProfileEditorWindow(mRoot, wStateSwitch, this);
            mMenuWindows [(int)State.Shop] = new ShopWindow(mRoot, wStateSwitch, this);

            // castle window need to be created before avatars window
            // because avatars window need a link to castle window (to Display effects)
            mMenuWindows [(int)State.Castle] = new CastleWindow(mRoot, wStateSwitch, this);

            mMenuWindows [(int)State.Avatars] = new AvatarsWindow(mRoot, 
                                                                     wStateSwitch, 
                                                                     (CastleWindow)mMenuWindows[(int)State.Castle], this);
            mMenuWindows [(int)State.EndGameMenu] = new EndGameWindow(mRoot, wStateSwitch, iStartSession, this);
            
            // All windows are laid out now, including hidden ones, so each has positions before it
            // is first shown.
            foreach (var wWindow in mMenuWindows)
            {
                wWindow.UpdateGuiPositions();
            }

            // The size is recorded here so the first Update does not treat the starting size as a
            // resize.
            mLastScreenSize = new Vector2(Screen.width, Screen.height);
        }

        public State state
        {
            get
            {
                return mState;
            }
            set
            {
                // mState starts as None (the enum default), so the first switch to any other state
                // always goes through.
                if (mState == value)
                {
                    return;
                }

                mState = value;
                OnStateChange(mState);
            }
        }

        public bool enable
        {
            get
            {
                return mEnable;
            }
            set
            {
                if (mEnable == value)
                {
                    return;
                }

                mEnable = value;

                if (value)
                {
                    OnEnable();
                }
                else
                {
                    OnDisable();
                }
            }
        }

        public MenuWindow activeWindow
        {
            get
            {
                // While the menu is disabled the state is None, so this returns the None window.
                return mMenuWindows [(int)state];
            }
        }

        private GameObject CreateRoot()
        {
            var wRoot = new GameObject("Main Menu Root");
            wRoot.layer = (int)Layers.GUI;

            return wRoot;
        }

        public void Update(float iDeltaTime)
        {
            // A resize found at the end of one Update is handled here, at the start of the next,
            // before the active window updates.
            if (mUpdateGuiElementsPositions)
            {
                mUpdateGuiElementsPositions = false;

                foreach (var wWindow in mMenuWindows)
                {
                    wWindow.UpdateGuiPositions();
                }
            }

            activeWindow.Update(iDeltaTime);

            if (CheckScreenResize())
            {
                mUpdateGuiElementsPositions = true;
            }
        }

        public void ProcessInput(Touch iTouch)
        {
            activeWindow.ProcessInput(iTouch);
        }

        /// <summary>
        /// Every window is turned off first. Setting None then runs OnStateChange, which turns on
        /// only the None window, unless the state was already None.
        /// </summary>
        private void OnDisable()
        {
            foreach (var wWindow in mMenuWindows)
            {
                wWindow.enable = false;
            }

            mRoot.SetActive(false);
            state = State.None;
        }

        private void OnEnable()
        {
            mRoot.SetActive(true);
            state = State.Main;
        }

        /// <summary>
        /// All windows are turned off first, so only the target window is left enabled. The menu
        /// environment is turned off only when entering Main.
        /// </summary>
        private void OnStateChange(State iState)
        {
            foreach (var wWindow in mMenuWindows)
            {
                wWindow.enable = false;
            }

            if(iState == State.Main)
            {
                CommonObjects.menuEnvironment.Enable(false);
            }

            mMenuWindows [(int)iState].enable = true;
            // The new window is laid out and given a zero-time update so it looks right on the
            // frame it appears.
            mMenuWindows [(int)iState].UpdateGuiPositions();
            mMenuWindows [(int)iState].Update(0f);
        }

        private bool CheckScreenResize()
        {
            if (mLastScreenSize != new Vector2(Screen.width, Screen.height))
            {
                mLastScreenSize = new Vector2(Screen.width, Screen.height);
                return true;
            }
            return false;
        }

        public void DisplayEndGameMenu(SessionStats iSessionStats)
        {
            if(iSessionStats == null)
            {
                Debug.LogError("Unable to load EndGameWindow: Session stats is null");    
                return;
            }

            EndGameWindow wEndGameWindow = mMenuWindows[(int)State.EndGameMenu] as EndGameWindow;
            if(wEndGameWindow == null)
            {
                Debug.LogError("Unable to load EndGameWindow: State Window is not initialized");      
                return;
            }
            
            // The stats are loaded before the switch, so the zero-time update in OnStateChange
            // already uses them.
            wEndGameWindow.LoadSessionStats(iSessionStats);
            state = State.EndGameMenu;
        }

        public readonly Action mStartSession;

        public MenuWindow[] mMenuWindows;

        private bool mEnable;
        
        private Vector2 mLastScreenSize;
        
        private bool mUpdateGuiElementsPositions;

        private bool mTouchBegan;
        
        private Vector2 mInitialTouchPosition;

        private GameObject mRoot;

        private State mState;
    }
