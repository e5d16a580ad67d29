/*
 * Runs the in-game tutorial as a fixed list of override instructions chosen by the profile's
 * tutorial stage; each names a hand-built tile block plus catch-separation, resurrection and
 * monster-time overrides. GenerateTutorialPathBlock queues the active instruction's block and then
 * advances the list, so progress is one step per queued block, not per tile passed. Instructions
 * with overlays or a freeze place a trigger id on their block's first tile; when the runner
 * reports it, overlays are broadcast and time stops until the matching move is seen. Deaths rewind
 * to the last restore point, and queueing the last block advances the profile's stage.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using UnityEngine;


/// <summary>
/// Holds the tutorial state for one run. Its public override properties report neutral values
/// whenever enabled is false, so code reading them needs no separate tutorial check, except
/// GenerateTutorialPathBlock, which throws when called while disabled.
/// </summary>
public class TutorialController
{
    /*=======================================================
     *      EXTERNAL METHODS
    =======================================================*/
    public TutorialController( PathDesigner iPathDesigner, RoadRunner iRunnerController, CatchRunner iCatchRunner )
    {
        // cache these for construction sake
        mPathDesigner = iPathDesigner;
        mRunnerController = iRunnerController;
        mCatchRunner = iCatchRunner;

        // register for road runner's death and such
        mRunnerController.runnerDied += OnRunnerDied;
        // Both handlers stay attached for the controller's lifetime and guard themselves:
        // OnRunnerDied does nothing while disabled, and OnRunnerTrigger does nothing until some
        // session has loaded an instruction list.
        mRunnerController.broadcastTrigger += OnRunnerTrigger;
    }

    /// <summary>
    /// Decides whether this run gets a tutorial and, if so, loads the list for the current stage
    /// and makes its first instruction active. Each early return leaves enabled as it was and
    /// mInstructions untouched, so the override properties keep reporting whatever state was
    /// already there.
    /// </summary>
    public void InitializeSession()
    {
        // A freeze left pending by a session ended from the pause menu would stop the new run.
        timeFreeze = TimeFreezeType.None;

        // see if there is a chance for a tutorial
        if( ProfileManager.profile.tutorialState == TutorialState.Completed )
        { return; }

        // The Resurrection stage has no instruction list of its own; the session starts no
        // sequence, and OnAfterResurrection can start the monster list later once the profile
        // stage reads Monster.
        if( ProfileManager.profile.tutorialState == TutorialState.Resurrection )
        { return; }

        
        // see if the player has options enabling this
        PathDesignerOptions lOptions = PathDesignerOptions.Load();

        // Only option mode 0 runs the tutorial; any other mode returns before an instruction list
        // is chosen.
        if( lOptions.mMode != 0 )
        { return; }
        // endif mode not main



        // load in the current state instruction sequence
        mInstructions = GetTutorialInstructions( ProfileManager.profile.tutorialState );

        // Completed and Resurrection have already returned above, so GetTutorialInstructions gives
        // null here only for a stage value outside the four named ones.
        if( mInstructions == null )
        {
            // The error names the stage, which is logged as its enum name or, for an out-of-range
            // value, as the raw number.
            Debug.LogError( "Tutorial Controller: Unable to load Instructions for " + ProfileManager.profile.tutorialState + " sequence." );
            return;
        }



        // start up sequence processor
        enabled = true;
        // Starting at -1 lets the shared advance step move to index 0 and reset the instruction
        // timer. For an empty list the check -1 >= 0 - 1 holds, so the sequence would end at once
        // and the stage would advance.
        mInstructionIndex = -1;
        CompleteActiveInstruction();
    }

    /// <summary>
    /// Called each frame with the frame's elapsed time. It releases leftover freezes while
    /// disabled, ends time-based instructions, and turns the pending freeze into the time scale
    /// setting, so it must keep running for a freeze to take hold or clear.
    /// </summary>
    public void Update( float iDeltaTime )
    {
        if( enabled == false )
        {
            // While disabled nothing below runs, so this is the only place a freeze still pending
            // from the ended sequence gets dropped; it acts only once time actually reads Stopped
            // or AnimatingStopped, and a pending freeze while time still runs is left alone.
            if( timeFreeze != TimeFreezeType.None )
            {
                if( TimeScaleController.timeScale == TimeScaleController.TimeScaleType.Stopped
                    || TimeScaleController.timeScale == TimeScaleController.TimeScaleType.AnimatingStopped )
                {
                    // The freeze is cleared before time is set running again, so the next frame
                    // does not see it and stop time once more.
                    timeFreeze = TimeFreezeType.None;
                    TimeScaleController.timeScale = TimeScaleController.TimeScaleType.Running;
                }
            }
        }

        // Everything past here assumes an active instruction exists, which holds whenever enabled
        // is true.
        if( enabled == false )
        { return; }


        // update the time and see if we need to wrap up the instruction due to a timeout
        mActiveInstructionTime += iDeltaTime;

        // The timer counts from the moment the instruction became active, since
        // CompleteActiveInstruction resets it. With an endTime of 2 and frames of 0.5 seconds, the
        // sum reaches 2.0 on the fourth frame and the instruction completes then.
        if( mActiveOverrideInstruction != null
            && mActiveOverrideInstruction.mEndTriggerType == OverrideInstruction.EndTriggerType.Time
            && mActiveInstructionTime >= mActiveOverrideInstruction.endTime )
        {
            CompleteActiveInstruction();
        }


        // set the time freeze type
        if( timeFreeze != TimeFreezeType.None && TimeScaleController.timeScale == TimeScaleController.TimeScaleType.Running )
        {
            TimeScaleController.timeScale = TimeScaleController.TimeScaleType.AnimatingStopped;
        }
        else if( timeFreeze == TimeFreezeType.None )
        {
            // While enabled with no freeze pending, this resets a Stopped or AnimatingStopped
            // scale to Running on every frame, whatever set it.
            if( TimeScaleController.timeScale == TimeScaleController.TimeScaleType.Stopped
                || TimeScaleController.timeScale == TimeScaleController.TimeScaleType.AnimatingStopped )
            {
                TimeScaleController.timeScale = TimeScaleController.TimeScaleType.Running;
            }
        }
    }

    /// <summary>
    /// Clears the pending freeze when the move it waits for shows up; time itself is restarted by
    /// the next Update. It does not check enabled, so it also clears a freeze left over after the
    /// sequence ended.
    /// </summary>
    public void ProcessMovementActionInput( InputProcessor.InterpretedAction iInterpretedAction )
    {
        // With no freeze pending, input has nothing to release, so it is ignored.
        if( timeFreeze == TimeFreezeType.None )
        { return; }


        // Jump and slide freezes also accept the runner's current state, so a jump or slide
        // already under way when the freeze lands releases it without a new swipe.
        if( timeFreeze == TimeFreezeType.Jump
            && (iInterpretedAction == InputProcessor.InterpretedAction.Jump || mRunnerController.isJumping == true) )
        { timeFreeze = TimeFreezeType.None; }
        else if( timeFreeze == TimeFreezeType.Slide
            && ( iInterpretedAction == InputProcessor.InterpretedAction.Slide || mRunnerController.isSliding == true ))
        { timeFreeze = TimeFreezeType.None; }
        else if( timeFreeze == TimeFreezeType.TurnL
            && iInterpretedAction == InputProcessor.InterpretedAction.TurnLeft )
        { timeFreeze = TimeFreezeType.None; }
        else if( timeFreeze == TimeFreezeType.TurnR
            && iInterpretedAction == InputProcessor.InterpretedAction.TurnRight )
        { timeFreeze = TimeFreezeType.None; }
        else if( timeFreeze == TimeFreezeType.MonsterMode
            && mRunnerController.isInMonsterMode == true )
        { timeFreeze = TimeFreezeType.None; }
    }

    /// <summary>
    /// Order matters: OnTutorialSequenceEnded advances the stage by adding 1, so finishing Controls
    /// gives Resurrection and finishing Monster gives Completed.
    /// </summary>
    public enum TutorialState
    {
        Controls,
        Resurrection,
        Monster,
        Completed
    }

    /// <summary>
    /// Each value other than None selects one block builder in GenerateTutorialPathBlock; None has
    /// no builder and makes that method throw.
    /// </summary>
    public enum PathDesignerOverride
    {
        None,
        Filler,
        JumpSequenceOne,
        JumpSequenceTwo,
        SlideSequence,
        ForestTransition,
        Resurrection,
        GyroSequence,
        TurnRightSequence,
        TurnLeftSequence,
        MonsterTransition,
        ForestFiller
    }

    /// <summary>
    /// Every Controls instruction, the resurrection and forest exit instructions, and three of the
    /// four Monster instructions use InstantBlink; the final Monster instruction leaves the default
    /// None.
    /// </summary>
    public enum ResurrectionOverride
    {
        None,
        InstantBlink
    }

    /// <summary>
    /// Returns None while disabled; otherwise it reads the active instruction, which is always
    /// assigned while enabled because InitializeSession moves to index 0 before returning and a
    /// death or skip replaces it with another instance.
    /// </summary>
    public PathDesignerOverride pathDesignerOverride
    {
        get
        {
            if( enabled == false )
            { return PathDesignerOverride.None; }
            
            return mActiveOverrideInstruction.pathDesignerOverride;
        }
    }

    /// <summary>
    /// Same pattern as pathDesignerOverride: None while disabled, otherwise the active
    /// instruction's value.
    /// </summary>
    public ResurrectionOverride resurrectionOverride
    {
        get
        {
            if( enabled == false )
            { return ResurrectionOverride.None; }

            return mActiveOverrideInstruction.resurrectionOverride;
        }
    }

    /// <summary>
    /// False while disabled; every instruction here except the final Monster one sets it to true.
    /// </summary>
    public bool catchSeparationOverride
    {
        get
        {
            if( enabled == false )
            { return false; }

            return mActiveOverrideInstruction.catchSeparationOverride;
        }
    }

    /// <summary>
    /// 0 while disabled; the lists here use 3 for the early Controls steps and resurrection, 4 for
    /// the Monster steps, and 7 from the gyro step onward and for the forest exit.
    /// </summary>
    public float catchSeparationOverrideDistance
    {
        get
        {
            if( enabled == false )
            { return 0f; }

            return mActiveOverrideInstruction.catchSeparationOverrideDistance;
        }
    }

    /// <summary>
    /// True when the active instruction has overlays or a freeze. GenerateTutorialPathBlock reads
    /// this together with tileTriggerId to decide whether the new block's first tile carries a
    /// trigger.
    /// </summary>
    public bool imbedTileTrigger
    {
        get
        {
            if( enabled == false )
            { return false; }

            return mActiveOverrideInstruction.imbedTileTrigger;
        }
    }

    /// <summary>
    /// 0 while disabled; otherwise the random id drawn when the active instruction first got
    /// overlays or a freeze.
    /// </summary>
    public int tileTriggerId
    {
        get
        {
            if( enabled == false )
            { return 0; }

            return mActiveOverrideInstruction.tileTriggerId;
        }
    }

    /// <summary>
    /// False while disabled; set on three of the four Monster instructions and on none of the
    /// Controls ones.
    /// </summary>
    public bool unendingMonsterTimeOverride
    {
        get
        {
            if( enabled == false )
            { return false; }

            return mActiveOverrideInstruction.unendingMonsterTimeOverride;
        }
    }

    /// <summary>
    /// Receives one overlay at a time; callers get each overlay of an instruction in array order.
    /// </summary>
    public delegate void OverlayBroadcastHandler( TutorialOverlayGui.Overlay iOverlay );

    /// <summary>
    /// With no subscriber, overlays from deaths and triggers are skipped rather than queued for
    /// later.
    /// </summary>
    public event OverlayBroadcastHandler overlayBroadcast;

    /// <summary>
    /// Moves to the next instruction, or ends the sequence when the active index is already the
    /// last one. With the 4-entry Monster list, completing index 3 hits 3 &gt;= 3 and ends;
    /// completing index 2 moves to 3 and resets the timer. After a skip sets the index to Length,
    /// the check also ends the sequence.
    /// </summary>
    private void CompleteActiveInstruction()
    {
        if( mInstructionIndex >= mInstructions.Length - 1 )
        {
            OnTutorialSequenceEnded();
            return;
        }

        mInstructionIndex++;
        // The index is advanced before reading the array, so index -1 leads to entry 0 and a
        // rewound index of restore - 1 leads back to the restore entry.
        mActiveOverrideInstruction = mInstructions[mInstructionIndex];
        mActiveInstructionTime = 0f;

        // The restore index is recorded only when a restore-point entry becomes active; it is not
        // reset by InitializeSession, so before the first restore point of a session it keeps its
        // earlier value, 0 on a new controller.
        if( mActiveOverrideInstruction.isRestorePoint == true )
        {
            mRestoreInstructionIndex = mInstructionIndex;
        }
    }

    /// <summary>
    /// Disables the controller and advances the profile's stage; after this every override property
    /// reports its neutral value.
    /// </summary>
    private void OnTutorialSequenceEnded()
    {
        enabled = false;

        // levvvvvvvvvel uuuuuuuppppppppppp
        PlayerProfile lProfile = ProfileManager.profile;
        // Relies on the enum order: Controls (0) becomes Resurrection (1), and Monster (2) becomes
        // Completed (3).
        lProfile.tutorialState = lProfile.tutorialState + 1;
    }

    /// <summary>
    /// Called at the end of every GenerateTutorialPathBlock, so an instruction ending on
    /// PathSequenceGenerated lasts for exactly one queued block.
    /// </summary>
    private void OnPathGenerated()
    {
        if( enabled == false )
        { return; }

        // Instructions ending on Time are advanced only by Update's timer, never by path
        // generation.
        if( mActiveOverrideInstruction == null || mActiveOverrideInstruction.mEndTriggerType != OverrideInstruction.EndTriggerType.PathSequenceGenerated )
        { return; }

        CompleteActiveInstruction();
    }

    /// <summary>
    /// Starts the monster list after a resurrection, but only while no sequence is running and the
    /// profile stage already reads Monster.
    /// </summary>
    public void OnAfterResurrection()
    {
        if( enabled == false && ProfileManager.profile.tutorialState == TutorialState.Monster )
        { InitializeSession(); }
    }

    /// <summary>
    /// Rewinds the sequence to the last restore point by placing a one-off resurrection instruction
    /// between the death and that entry, and shows its overlays at once.
    /// </summary>
    private void OnRunnerDied()
    {
        if( enabled == false )
        { return; }

        // Example: a death at Controls index 9, with the restore point at 6, sets the index to 5;
        // the resurrection block is queued next, and its completion advances to 6, which
        // re-records 6 as the restore point.
        mInstructionIndex = mRestoreInstructionIndex - 1;
        // The resurrection instruction is built fresh on each death and sits outside the array, so
        // a new trigger id is drawn every time.
        mActiveOverrideInstruction = GetResurrectionInstruction();

        // Overlays go out at the moment of death rather than waiting for the resurrection block's
        // trigger tile.
        if( mActiveOverrideInstruction.overlays != null && overlayBroadcast != null )
        {
            foreach( TutorialOverlayGui.Overlay iOverlay in mActiveOverrideInstruction.overlays )
            {
                overlayBroadcast( iOverlay );
            }
        }
    }

    /// <summary>
    /// Handles a trigger id reported by the runner: finds the instruction that embedded it, applies
    /// its freeze and broadcasts its overlays.
    /// </summary>
    private void OnRunnerTrigger( int iId )
    {
        if( mInstructions == null )
        { return; }

        // Searches the whole instruction array, not only the active instruction, since the trigger
        // tile may be reached after the instruction that built it has already been completed by
        // later path generation; then the active one, which a skip takes from outside the array.
        OverrideInstruction lInstruction = mInstructions.Append( mActiveOverrideInstruction ).FirstOrDefault( _instruction => 
                _instruction.imbedTileTrigger
                && _instruction.tileTriggerId == iId );

        // Ids from an earlier list or an old resurrection instruction no longer present match
        // nothing and are ignored. If two instructions drew the same id, FirstOrDefault takes the
        // one earlier in the array.
        if(lInstruction == null)
        { return; }

        // This is assigned even when the instruction's freeze is None, so reaching an overlay-only
        // trigger releases any freeze still pending.
        timeFreeze = lInstruction.timeFreeze;


        // Overlays are sent after the freeze is set, so a handler already sees time held when it
        // receives them.
        if( lInstruction.overlays != null && overlayBroadcast != null )
        {
            foreach( var iOverlay in lInstruction.overlays )
            {
                overlayBroadcast( iOverlay );
            }
        }
    }

    /// <summary>
    /// Reached through the skip overlay on the first Controls instruction. Jumps straight to the
    /// forest exit instruction, whose block is queued next; its completion then finds the index
    /// past the end and finishes the Controls stage.
    /// </summary>
    private void OnControlsTutorialSkip()
    {
        // Kill is called before the index and instruction are set, so if the death handler runs
        // inside Kill, its rewind and resurrection instruction are overwritten by the next two
        // lines.
        mRunnerController.Kill();
        // With the index at Length, the next CompleteActiveInstruction sees Length >= Length - 1
        // and ends the sequence instead of reading the array.
        mInstructionIndex = mInstructions.Length;
        mActiveOverrideInstruction = GetForestExitInstruction();
    }

    /// <summary>
    /// Builds a one-block instruction that queues the resurrection tile, keeps the catcher
    /// separation at 3, uses the instant blink resurrection and clears old overlays before showing
    /// its message.
    /// </summary>
    private OverrideInstruction GetResurrectionInstruction()
    {
        OverrideInstruction lInstruction = new OverrideInstruction( OverrideInstruction.EndTriggerType.PathSequenceGenerated );
        lInstruction.pathDesignerOverride = PathDesignerOverride.Resurrection;
        lInstruction.catchSeparationOverride = true;
        lInstruction.catchSeparationOverrideDistance = 3f;
        lInstruction.resurrectionOverride = ResurrectionOverride.InstantBlink;
        // Setting overlays embeds a trigger id, so the resurrection block's first tile carries a
        // trigger too.
        lInstruction.overlays = new TutorialOverlayGui.Overlay[] { new TutorialOverlayGui.OverlayCleaner( 0f ),
                                                                new TutorialOverlayGui.OverlayMessage( "Git gud", 0f ) };

        return lInstruction;
    }

    /// <summary>
    /// Matches the last Controls instruction: the forest transition block at separation 7 with the
    /// completion message, so a skip leaves the run in the same place as finishing normally.
    /// </summary>
    private OverrideInstruction GetForestExitInstruction()
    {
        OverrideInstruction lInstruction= new OverrideInstruction( OverrideInstruction.EndTriggerType.PathSequenceGenerated );
        lInstruction.pathDesignerOverride = PathDesignerOverride.ForestTransition;
        lInstruction.catchSeparationOverride = true;
        lInstruction.catchSeparationOverrideDistance = 7f;
        lInstruction.resurrectionOverride = ResurrectionOverride.InstantBlink;
        lInstruction.overlays = new TutorialOverlayGui.Overlay[] { new TutorialOverlayGui.OverlayMessage( "Controls Tutorial\nCompleted", 0f ) };

        return lInstruction;
    }

    /// <summary>
    /// Only Controls and Monster have lists; any other stage returns null, which InitializeSession
    /// logs as an error.
    /// </summary>
    private OverrideInstruction[] GetTutorialInstructions(TutorialState iState)
    {
        switch( iState )
        {
            case TutorialState.Controls:
                return GetInstructionsControls();

            case TutorialState.Monster:
                return GetInstructionsMonster();
        }


        return null;
    }

    /// <summary>
    /// Builds the 4-step monster list. Step 0 is the only restore point, step 1 freezes time until
    /// the runner is in monster mode, step 2 queues the road detour, and step 3 returns to forest
    /// tiles; queueing step 3 ends the Monster stage.
    /// </summary>
    private OverrideInstruction[] GetInstructionsMonster()
    {
        // A new array and new instances are built on each call, so each session draws new trigger
        // ids.
        OverrideInstruction[] lInstructions = new OverrideInstruction[] {
            new OverrideInstruction( OverrideInstruction.EndTriggerType.PathSequenceGenerated )
            {
                // The first step is the restore point, so a death anywhere in this list rewinds to
                // the start, shown with the stage title.
                pathDesignerOverride = PathDesignerOverride.Filler,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 4f,
                resurrectionOverride = ResurrectionOverride.InstantBlink,
                isRestorePoint = true,
                unendingMonsterTimeOverride = true,
                overlays = new TutorialOverlayGui.Overlay[] { new TutorialOverlayGui.OverlayCleaner( 0f ),
                                                        new TutorialOverlayGui.OverlayMessage( "Monster Tutorial", 0f )}
            },

            new OverrideInstruction( OverrideInstruction.EndTriggerType.PathSequenceGenerated )
            {
                pathDesignerOverride = PathDesignerOverride.Filler,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 4f,
                resurrectionOverride = ResurrectionOverride.InstantBlink,
                timeFreeze = TimeFreezeType.MonsterMode,
                unendingMonsterTimeOverride = true,
                overlays = new TutorialOverlayGui.Overlay[] { new TutorialOverlayGui.OverlayCleaner( 0f ),
                                                        new TutorialOverlayGui.OverlayMessage( "Tap", 0f ),
                                                        new TutorialOverlayGui.OverlayGesture(TutorialOverlayGui.OverlayGesture.GestureType.MonsterBtnTap, 0f) }
            },

            new OverrideInstruction( OverrideInstruction.EndTriggerType.PathSequenceGenerated )
            {
                pathDesignerOverride = PathDesignerOverride.MonsterTransition,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 4f,
                resurrectionOverride = ResurrectionOverride.InstantBlink,
                overlays = new TutorialOverlayGui.Overlay[] { new TutorialOverlayGui.OverlayCleaner( 0f ),
                                                        new TutorialOverlayGui.OverlayMessage( "Smash!", 0f ) }
            },

            new OverrideInstruction( OverrideInstruction.EndTriggerType.PathSequenceGenerated )
            {
                pathDesignerOverride = PathDesignerOverride.ForestFiller,
                unendingMonsterTimeOverride = true
            }
        };
        
        return lInstructions;
    }

    /// <summary>
    /// Builds the 20-step controls list: an intro with the skip overlay, a first jump run, then
    /// jump, slide, gyro and turn steps. Restore points sit at indices 2 and 6, so deaths before 6
    /// rewind to 2 and deaths from 6 onward rewind to 6.
    /// </summary>
    private OverrideInstruction[] GetInstructionsControls()
    {
        OverrideInstruction[] lInstructions = new OverrideInstruction[] {

            
            new OverrideInstruction( OverrideInstruction.EndTriggerType.PathSequenceGenerated )
            {
                // Step 0 carries the skip overlay, whose callback is OnControlsTutorialSkip bound
                // to this controller.
                pathDesignerOverride = PathDesignerOverride.Filler,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 3f,
                resurrectionOverride = ResurrectionOverride.InstantBlink,
                overlays = new TutorialOverlayGui.Overlay[] { new TutorialOverlayGui.OverlayTutorialSkip( OnControlsTutorialSkip ) }
            },

            new OverrideInstruction( OverrideInstruction.EndTriggerType.PathSequenceGenerated )
            {
                pathDesignerOverride = PathDesignerOverride.Filler,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 3f,
                resurrectionOverride = ResurrectionOverride.InstantBlink,
                overlays = new TutorialOverlayGui.Overlay[] { new TutorialOverlayGui.OverlayMessage( "Lets Do This!", 0f ) }                
            },

            new OverrideInstruction( OverrideInstruction.EndTriggerType.PathSequenceGenerated )
            {
                pathDesignerOverride = PathDesignerOverride.Filler,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 3f,
                resurrectionOverride = ResurrectionOverride.InstantBlink,
                isRestorePoint = true
            },
            
            new OverrideInstruction( OverrideInstruction.EndTriggerType.PathSequenceGenerated )
            {
                pathDesignerOverride = PathDesignerOverride.JumpSequenceOne,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 3f,
                resurrectionOverride = ResurrectionOverride.InstantBlink,
                overlays = new TutorialOverlayGui.Overlay[] { new TutorialOverlayGui.OverlayGesture( TutorialOverlayGui.OverlayGesture.GestureType.SwipeUp, 0f ),
                                                        new TutorialOverlayGui.OverlayMessage( "Swipe Up", 0f ),
                                                        new TutorialOverlayGui.OverlayGesture( TutorialOverlayGui.OverlayGesture.GestureType.SwipeUp, 4f ),
                                                        new TutorialOverlayGui.OverlayMessage( "Swipe Up", 4f )}
            },

            new OverrideInstruction( OverrideInstruction.EndTriggerType.PathSequenceGenerated )
            {
                pathDesignerOverride = PathDesignerOverride.Filler,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 3f,
                resurrectionOverride = ResurrectionOverride.InstantBlink
            },
            new OverrideInstruction( OverrideInstruction.EndTriggerType.PathSequenceGenerated )
            {
                pathDesignerOverride = PathDesignerOverride.Filler,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 3f,
                resurrectionOverride = ResurrectionOverride.InstantBlink,
                overlays = new TutorialOverlayGui.Overlay[] { new TutorialOverlayGui.OverlayCleaner( 0f ),
                                                        new TutorialOverlayGui.OverlayMessage( "Awesome", 0f ),
                                                        new TutorialOverlayGui.OverlayMessage( "Lets try this\nFor real", 4f )}
            },

            new OverrideInstruction( OverrideInstruction.EndTriggerType.PathSequenceGenerated )
            {
                pathDesignerOverride = PathDesignerOverride.Filler,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 3f,
                resurrectionOverride = ResurrectionOverride.InstantBlink,
                isRestorePoint = true
            },

            new OverrideInstruction( OverrideInstruction.EndTriggerType.PathSequenceGenerated )
            {
                pathDesignerOverride = PathDesignerOverride.Filler,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 3f,
                resurrectionOverride = ResurrectionOverride.InstantBlink
            },
            
            new OverrideInstruction( OverrideInstruction.EndTriggerType.PathSequenceGenerated )
            {
                pathDesignerOverride = PathDesignerOverride.JumpSequenceTwo,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 3f,
                resurrectionOverride = ResurrectionOverride.InstantBlink,
                timeFreeze = TimeFreezeType.Jump,
                overlays = new TutorialOverlayGui.Overlay[] { new TutorialOverlayGui.OverlayGesture( TutorialOverlayGui.OverlayGesture.GestureType.SwipeUp, 0f ),
                                                        new TutorialOverlayGui.OverlayMessage( "Swipe Up", 0f ) }
            },

            new OverrideInstruction( OverrideInstruction.EndTriggerType.PathSequenceGenerated )
            {
                pathDesignerOverride = PathDesignerOverride.JumpSequenceTwo,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 3f,
                resurrectionOverride = ResurrectionOverride.InstantBlink,
                timeFreeze = TimeFreezeType.Jump,
                overlays = new TutorialOverlayGui.Overlay[] { new TutorialOverlayGui.OverlayGesture( TutorialOverlayGui.OverlayGesture.GestureType.SwipeUp, 0f ),
                                                        new TutorialOverlayGui.OverlayMessage( "Swipe Up", 0f ) }
            },

            new OverrideInstruction( OverrideInstruction.EndTriggerType.PathSequenceGenerated )
            {
                pathDesignerOverride = PathDesignerOverride.Filler,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 3f,
                resurrectionOverride = ResurrectionOverride.InstantBlink,
                overlays = new TutorialOverlayGui.Overlay[] { new TutorialOverlayGui.OverlayCleaner( 0f ),
                                                        new TutorialOverlayGui.OverlayMessage( "You are a champion!\nWow!", 0f ) }
            },

            new OverrideInstruction( OverrideInstruction.EndTriggerType.PathSequenceGenerated )
            {
                pathDesignerOverride = PathDesignerOverride.Filler,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 3f,
                resurrectionOverride = ResurrectionOverride.InstantBlink,
                overlays = new TutorialOverlayGui.Overlay[] { new TutorialOverlayGui.OverlayMessage( "Now Slide and\nstuff", 0f ) }
            },
            
            new OverrideInstruction( OverrideInstruction.EndTriggerType.PathSequenceGenerated )
            {
                pathDesignerOverride = PathDesignerOverride.SlideSequence,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 3f,
                resurrectionOverride = ResurrectionOverride.InstantBlink,
                timeFreeze = TimeFreezeType.Slide,
                overlays = new TutorialOverlayGui.Overlay[] { new TutorialOverlayGui.OverlayGesture( TutorialOverlayGui.OverlayGesture.GestureType.SwipeDown, 0f ),
                                                        new TutorialOverlayGui.OverlayMessage( "Swipe Down", 0f ) }
            },

            new OverrideInstruction( OverrideInstruction.EndTriggerType.PathSequenceGenerated )
            {
                pathDesignerOverride = PathDesignerOverride.SlideSequence,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 3f,
                resurrectionOverride = ResurrectionOverride.InstantBlink,
                timeFreeze = TimeFreezeType.Slide,
                overlays = new TutorialOverlayGui.Overlay[] { new TutorialOverlayGui.OverlayGesture( TutorialOverlayGui.OverlayGesture.GestureType.SwipeDown, 0f ),
                                                        new TutorialOverlayGui.OverlayMessage( "Swipe Down", 0f ) }
            },

            new OverrideInstruction( OverrideInstruction.EndTriggerType.PathSequenceGenerated )
            {
                pathDesignerOverride = PathDesignerOverride.GyroSequence,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 7f,
                resurrectionOverride = ResurrectionOverride.InstantBlink,
                overlays = new TutorialOverlayGui.Overlay[] { new TutorialOverlayGui.OverlayMessage( "shake this shit", 0f ),
                                                        new TutorialOverlayGui.OverlayGesture( TutorialOverlayGui.OverlayGesture.GestureType.DeviceShake, 0f ) }
            },

            new OverrideInstruction( OverrideInstruction.EndTriggerType.PathSequenceGenerated )
            {
                pathDesignerOverride = PathDesignerOverride.Filler,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 7f,
                resurrectionOverride = ResurrectionOverride.InstantBlink
            },

            new OverrideInstruction( OverrideInstruction.EndTriggerType.PathSequenceGenerated )
            {
                pathDesignerOverride = PathDesignerOverride.TurnLeftSequence,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 7f,
                resurrectionOverride = ResurrectionOverride.InstantBlink,
                timeFreeze = TimeFreezeType.TurnL,
                overlays = new TutorialOverlayGui.Overlay[] { new TutorialOverlayGui.OverlayMessage( "Swipe left", 0f ),
                                                        new TutorialOverlayGui.OverlayGesture( TutorialOverlayGui.OverlayGesture.GestureType.SwipeLeft, 0f ) }
            },

            new OverrideInstruction( OverrideInstruction.EndTriggerType.PathSequenceGenerated )
            {
                pathDesignerOverride = PathDesignerOverride.TurnRightSequence,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 7f,
                resurrectionOverride = ResurrectionOverride.InstantBlink,
                timeFreeze = TimeFreezeType.TurnR,
                overlays = new TutorialOverlayGui.Overlay[] { new TutorialOverlayGui.OverlayMessage( "Swipe right", 0f ),
                                                        new TutorialOverlayGui.OverlayGesture( TutorialOverlayGui.OverlayGesture.GestureType.SwipeRight, 0f ) }
            },

            new OverrideInstruction( OverrideInstruction.EndTriggerType.PathSequenceGenerated )
            {
                pathDesignerOverride = PathDesignerOverride.Filler,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 7f,
                resurrectionOverride = ResurrectionOverride.InstantBlink
            },
            new OverrideInstruction( OverrideInstruction.EndTriggerType.PathSequenceGenerated )
            {
                pathDesignerOverride = PathDesignerOverride.ForestTransition,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 7f,
                resurrectionOverride = ResurrectionOverride.InstantBlink,
                overlays = new TutorialOverlayGui.Overlay[] { new TutorialOverlayGui.OverlayMessage( "Controls Tutorial\nCompleted", 0f ) }
            }
        };

        return lInstructions;
    }

    /// <summary>
    /// Each non-None value is matched by one branch in ProcessMovementActionInput that decides
    /// which move releases it.
    /// </summary>
    private enum TimeFreezeType
    {
        None,
        Jump,
        Slide,
        TurnL,
        TurnR,
        MonsterMode
    }

    /*=======================================================
     *      PRIVATE FIELDS
    =======================================================*/
    private PathDesigner mPathDesigner;
    /// <summary>
    /// Its runnerDied and broadcastTrigger events drive OnRunnerDied and OnRunnerTrigger, and its
    /// isJumping, isSliding and isInMonsterMode flags release freezes.
    /// </summary>
    private RoadRunner mRunnerController;
    private CatchRunner mCatchRunner;

    /// <summary>
    /// May point outside mInstructions: the resurrection and forest exit instructions are only ever
    /// held here.
    /// </summary>
    private OverrideInstruction mActiveOverrideInstruction;
    private OverrideInstruction[] mInstructions;
    /// <summary>
    /// Index of the active entry in mInstructions: -1 before the first advance, restore - 1 during
    /// a resurrection, Length after a skip.
    /// </summary>
    private int mInstructionIndex;
    /// <summary>
    /// Index of the last restore-point entry made active; OnRunnerDied rewinds to it.
    /// </summary>
    private int mRestoreInstructionIndex;

    /// <summary>
    /// Seconds since the active instruction became active; only Time-ended instructions use it.
    /// </summary>
    private float mActiveInstructionTime;

    /// <summary>
    /// The move the player must make before time runs again; set by OnRunnerTrigger and cleared by
    /// input, by Update once disabled, and at each InitializeSession.
    /// </summary>
    private TimeFreezeType timeFreeze { get; set; }

    /// <summary>
    /// True only between a successful InitializeSession and the end of the sequence; all override
    /// properties and handlers key off it.
    /// </summary>
    public bool enabled { get; private set; }

    /// <summary>
    /// True while a freeze waits for its move; only that move lets time go again.
    /// </summary>
    public bool isHoldingTime
    {
        get { return timeFreeze != TimeFreezeType.None; }
    }

    
    
    
    
    /// <summary>
    /// One tutorial step: how it ends, which block to queue and which overrides apply while it is
    /// active. Giving it overlays or a freeze gives it a trigger id for its block's first tile.
    /// </summary>
    private class OverrideInstruction
    {
        public enum EndTriggerType
        {
            PathSequenceGenerated,
            Time
        }

        /// <summary>
        /// Fixed at construction; every instance built in this class uses PathSequenceGenerated.
        /// </summary>
        public readonly EndTriggerType mEndTriggerType;
        public PathDesignerOverride pathDesignerOverride;
        public ResurrectionOverride resurrectionOverride;
        public bool catchSeparationOverride;
        public float catchSeparationOverrideDistance;
        public bool isRestorePoint;
        /// <summary>
        /// Seconds after activation at which a Time-ended instruction completes; unused for
        /// PathSequenceGenerated.
        /// </summary>
        public float endTime;
        public bool unendingMonsterTimeOverride;

        
        /// <summary>
        /// Setting a freeze other than None embeds a trigger if none exists yet. Setting None later
        /// keeps an existing trigger, so the id is drawn once even when both overlays and freeze
        /// are set.
        /// </summary>
        public TimeFreezeType timeFreeze
        {
            get { return mTimeFreeze; }
            set
            {
                mTimeFreeze = value;
                if( mTimeFreeze != TimeFreezeType.None && imbedTileTrigger == false )
                {
                    imbedTileTrigger = true;
                    // Random.Range with int arguments excludes the maximum, so the id falls in
                    // int.MinValue to int.MaxValue - 1; separate instructions can draw the same
                    // id.
                    tileTriggerId = UnityEngine.Random.Range( int.MinValue, int.MaxValue );
                }
            }
        }
        
        /// <summary>
        /// Any non-null array, even an empty one, embeds a trigger; whichever of overlays or
        /// timeFreeze is set first draws the id and the other keeps it.
        /// </summary>
        public TutorialOverlayGui.Overlay[] overlays
        {
            get { return mOverlays; }
            set
            {
                mOverlays = value;
                if( mOverlays != null && imbedTileTrigger == false )
                {
                    imbedTileTrigger = true;
                    tileTriggerId = UnityEngine.Random.Range( int.MinValue, int.MaxValue );
                }
            }
        }

        /// <summary>
        /// Only the two setters above turn this on, and nothing turns it off.
        /// </summary>
        public bool imbedTileTrigger { get; private set; }

        public int tileTriggerId { get; private set; }

        private TutorialOverlayGui.Overlay[] mOverlays;
        private TimeFreezeType mTimeFreeze;


        /// <summary>
        /// Takes only the end trigger; all other settings start at their defaults until set,
        /// typically through an object initializer.
        /// </summary>
        public OverrideInstruction( EndTriggerType iEndTriggerType )
        {
            mEndTriggerType = iEndTriggerType;
        }
    }

    /// <summary>
    /// Queues the active instruction's tile block through the supplied callback and then advances
    /// the instruction. It must be called only while enabled: disabled, the override reads None,
    /// the switch throws and no instruction advances.
    /// </summary>
    public void GenerateTutorialPathBlock( TileCatalog iTileCatalog, Action<Tile, Instruction[]> iEnqueueTile )
    {
        InstructionBroadcastTrigger lInstTrigger = null;
        // The trigger is built only for instructions with overlays or a freeze; the others pass
        // null and their blocks carry no trigger.
        if( imbedTileTrigger == true )
        {
            lInstTrigger = new InstructionBroadcastTrigger( tileTriggerId );
        }

        switch( pathDesignerOverride )
        {
            case PathDesignerOverride.Filler:
                GenerateFillerPathBlock( iTileCatalog, iEnqueueTile, lInstTrigger );
                break;

            case PathDesignerOverride.JumpSequenceOne:
                GenerateJumpPathBlockPart1( iTileCatalog, iEnqueueTile, lInstTrigger );
                break;

            case PathDesignerOverride.JumpSequenceTwo:
                GenerateJumpPathBlockPart2( iTileCatalog, iEnqueueTile, lInstTrigger );
                break;

            case PathDesignerOverride.SlideSequence:
                GenerateSlidePathBlock( iTileCatalog, iEnqueueTile, lInstTrigger );
                break;

            case PathDesignerOverride.ForestTransition:
                GenerateForestTransitionPathBlock( iTileCatalog, iEnqueueTile, lInstTrigger );
                break;

            case PathDesignerOverride.Resurrection:
                GenerateResurrectionPathBlock( iTileCatalog, iEnqueueTile, lInstTrigger );
                break;

            case PathDesignerOverride.GyroSequence:
                GenerateGyroPathBlock( iTileCatalog, iEnqueueTile, lInstTrigger );
                break;

            case PathDesignerOverride.TurnLeftSequence:
                GenerateTurnLeftPathBlock( iTileCatalog, iEnqueueTile, lInstTrigger );
                break;

            case PathDesignerOverride.TurnRightSequence:
                GenerateTurnRightPathBlock( iTileCatalog, iEnqueueTile, lInstTrigger );
                break;

            case PathDesignerOverride.MonsterTransition:
                GenerateMonsterTransitionPathBlock( iTileCatalog, iEnqueueTile, lInstTrigger );
                break;

            case PathDesignerOverride.ForestFiller:
                GenerateForestFillerPathBlock( iTileCatalog, iEnqueueTile, lInstTrigger );
                break;

            // Also reached for None, which is what pathDesignerOverride returns while disabled.
            default:
                throw new ArgumentOutOfRangeException();
        }

        // Runs only after the block is fully queued; advancing first would make the properties
        // above describe the next instruction mid-build.
        OnPathGenerated();
    }

    /// <summary>
    /// Queues 4 castle clean tiles picked at random from three names, each with NoPickups, and puts
    /// the trigger on the first one.
    /// </summary>
    private void GenerateFillerPathBlock( TileCatalog iTileCatalog, Action<Tile, Instruction[]> EnqueueTile, InstructionBroadcastTrigger iBroadcastTrigger )
    {
        string[] lPossibleTiles = new string[] {"castle_set_clean_tile_01", "castle_set_clean_tile_02", "castle_set_clean_tile_05"};

        const int cTileCount = 4;
        for( int i = 0; i < cTileCount; i++ )
        {
            // Random.Range(0, 3) with ints gives 0, 1 or 2, so each of the three names can be
            // chosen and indexing never goes past the end.
            string lCleanTileName = lPossibleTiles[UnityEngine.Random.Range( 0, lPossibleTiles.Length )];
            // If no clean tile in the castle set has that name, FirstOrDefault yields null and
            // that null is what gets enqueued.
            Tile lCleanTile = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault( _t => _t.name.Equals( lCleanTileName ) );

            // Only the first tile gets the trigger, so overlays and freezes fire as the block
            // begins.
            if( i == 0 && iBroadcastTrigger != null)
            { EnqueueTile( lCleanTile, new Instruction[] { new NoPickups(), iBroadcastTrigger } ); }
            else
            { EnqueueTile( lCleanTile, new Instruction[] { new NoPickups() } ); }
        }
    }

    /// <summary>
    /// Queues two fixed forest clean tiles; unlike the castle blocks, no NoPickups instruction is
    /// attached, and the second tile has no instructions at all.
    /// </summary>
    private void GenerateForestFillerPathBlock( TileCatalog iTileCatalog, Action<Tile, Instruction[]> EnqueueTile, InstructionBroadcastTrigger iBroadcastTrigger )
    {
        Tile lForestClean02 = iTileCatalog.sets["ZR Forest"][Tile.TileType.Clean].FirstOrDefault( _t => _t.name.Equals( "forest_set_clean_tile_02" ) );
        if( iBroadcastTrigger != null)
        { EnqueueTile( lForestClean02, new Instruction[] { iBroadcastTrigger } ); }
        else
        { EnqueueTile( lForestClean02, null ); }
        

        Tile lForestClean03 = iTileCatalog.sets["ZR Forest"][Tile.TileType.Clean].FirstOrDefault( _t => _t.name.Equals( "forest_set_clean_tile_03" ) );
        EnqueueTile( lForestClean03, null );
    }

    /// <summary>
    /// Queues five castle clean tiles, 04, 02, 04, 02 and 03, all with NoPickups and no obstacle,
    /// with the trigger on the first.
    /// </summary>
    private void GenerateJumpPathBlockPart1( TileCatalog iTileCatalog, Action<Tile, Instruction[]> EnqueueTile, InstructionBroadcastTrigger iBroadcastTrigger )
    {
        // This one array serves every tile after the first; the first tile gets its own array when
        // it carries the trigger.
        Instruction[] lSafeInstruction = new Instruction[] { new NoPickups() };

        Tile lCastleClean04 = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault( _t => _t.name.Equals( "castle_set_clean_tile_04" ) );
        if( iBroadcastTrigger != null)
        { EnqueueTile( lCastleClean04, new Instruction[] { new NoPickups(), iBroadcastTrigger } ); }
        else
        { EnqueueTile( lCastleClean04, new Instruction[] { new NoPickups() } ); }
        

        Tile lCastleClean02 = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault( _t => _t.name.Equals( "castle_set_clean_tile_02" ) );
        EnqueueTile( lCastleClean02, lSafeInstruction );

        Tile lCastleClean04_2 = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault( _t => _t.name.Equals( "castle_set_clean_tile_04" ) );
        EnqueueTile( lCastleClean04_2, lSafeInstruction );

        Tile lCastleClean02_2 = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault( _t => _t.name.Equals( "castle_set_clean_tile_02" ) );
        EnqueueTile( lCastleClean02_2, lSafeInstruction );

        Tile lCastleClean03 = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault( _t => _t.name.Equals( "castle_set_clean_tile_03" ) );
        EnqueueTile( lCastleClean03, lSafeInstruction );
    }

    /// <summary>
    /// Queues the castle jump obstacle first, carrying the trigger so a Jump freeze lands on it,
    /// then two clean tiles.
    /// </summary>
    private void GenerateJumpPathBlockPart2( TileCatalog iTileCatalog, Action<Tile, Instruction[]> EnqueueTile, InstructionBroadcastTrigger iBroadcastTrigger )
    {
        Instruction[] lSafeInstruction = new Instruction[] { new NoPickups() };

        Tile lCastleJump03 = iTileCatalog.sets["ZR Castle"][Tile.TileType.Obsticle].FirstOrDefault( _t => _t.name.Equals( "castle_set_jump_tile_03" ) );
        if( iBroadcastTrigger != null)
        { EnqueueTile( lCastleJump03, new Instruction[] { new NoPickups(), iBroadcastTrigger } ); }
        else
        { EnqueueTile( lCastleJump03, new Instruction[] { new NoPickups() } ); }
        

        Tile lCastleClean02 = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault( _t => _t.name.Equals( "castle_set_clean_tile_02" ) );
        EnqueueTile( lCastleClean02, lSafeInstruction );

        Tile lCastleClean04 = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault( _t => _t.name.Equals( "castle_set_clean_tile_04" ) );
        EnqueueTile( lCastleClean04, lSafeInstruction );
    }

    /// <summary>
    /// Queues the castle slide obstacle first with the trigger, so a Slide freeze lands on it, then
    /// three clean tiles.
    /// </summary>
    private void GenerateSlidePathBlock( TileCatalog iTileCatalog, Action<Tile, Instruction[]> EnqueueTile, InstructionBroadcastTrigger iBroadcastTrigger )
    {
        Instruction[] lSafeInstruction = new Instruction[] { new NoPickups() };

        Tile lCastleSlide02 = iTileCatalog.sets["ZR Castle"][Tile.TileType.Obsticle].FirstOrDefault( _t => _t.name.Equals( "castle_set_slide_tile_02" ) );
        if( iBroadcastTrigger != null)
        { EnqueueTile( lCastleSlide02, new Instruction[] { new NoPickups(), iBroadcastTrigger } ); }
        else
        { EnqueueTile( lCastleSlide02, new Instruction[] { new NoPickups() } ); }
        

        Tile lCastleClean02 = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault( _t => _t.name.Equals( "castle_set_clean_tile_02" ) );
        EnqueueTile( lCastleClean02, lSafeInstruction );

        Tile lCastleClean04 = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault( _t => _t.name.Equals( "castle_set_clean_tile_04" ) );
        EnqueueTile( lCastleClean04, lSafeInstruction );

        Tile lCastleClean02_2 = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault( _t => _t.name.Equals( "castle_set_clean_tile_02" ) );
        EnqueueTile( lCastleClean02_2, lSafeInstruction );
    }

    /// <summary>
    /// Queues one castle clean tile with the trigger, a castle transition tile that switches the
    /// set, then three forest clean tiles and a forest jump obstacle with no instructions.
    /// </summary>
    private void GenerateForestTransitionPathBlock( TileCatalog iTileCatalog, Action<Tile, Instruction[]> EnqueueTile, InstructionBroadcastTrigger iBroadcastTrigger )
    {
        Instruction[] lSafeInstruction = new Instruction[] { new NoPickups() };

        Tile lCastleClean02 = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault( _t => _t.name.Equals( "castle_set_clean_tile_02" ) );
        if( iBroadcastTrigger != null)
        { EnqueueTile( lCastleClean02, new Instruction[] { new NoPickups(), iBroadcastTrigger } ); }
        else
        { EnqueueTile( lCastleClean02, new Instruction[] { new NoPickups() } );}
        

        // The transition tile is picked at random from the castle set's Transition tiles, and its
        // ChangeTilesetInstruction moves generation onto the forest set for the tiles that follow.
        Tile lCastleTransition = iTileCatalog.sets["ZR Castle"].Random( Tile.TileType.Transition );
        EnqueueTile( lCastleTransition, new Instruction[] { new ChangeTilesetInstruction( "ZR Forest" ) } );

        Tile lForestClean01 = iTileCatalog.sets["ZR Forest"][Tile.TileType.Clean].FirstOrDefault( _t => _t.name.Equals( "forest_set_clean_tile_01" ) );
        // Forest tiles get null instructions, so NoPickups is not applied to them.
        EnqueueTile( lForestClean01, null );

        Tile lForestClean03 = iTileCatalog.sets["ZR Forest"][Tile.TileType.Clean].FirstOrDefault( _t => _t.name.Equals( "forest_set_clean_tile_03" ) );
        EnqueueTile( lForestClean03, null );

        Tile lForestClean02 = iTileCatalog.sets["ZR Forest"][Tile.TileType.Clean].FirstOrDefault( _t => _t.name.Equals( "forest_set_clean_tile_02" ) );
        EnqueueTile( lForestClean02, null );

        Tile lForestJump01 = iTileCatalog.sets["ZR Forest"][Tile.TileType.Obsticle].FirstOrDefault( _t => _t.name.Equals( "forest_set_jump_tile_01" ) );
        EnqueueTile( lForestJump01, null );
    }

    /// <summary>
    /// Queues a single castle clean tile with NoPickups, carrying the trigger when the instruction
    /// has one.
    /// </summary>
    private void GenerateResurrectionPathBlock( TileCatalog iTileCatalog, Action<Tile, Instruction[]> EnqueueTile, InstructionBroadcastTrigger iBroadcastTrigger )
    {
        Tile lCastleClean03 = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault( _t => _t.name.Equals( "castle_set_clean_tile_03" ) );
        
        if( iBroadcastTrigger != null)
        { EnqueueTile( lCastleClean03, new Instruction[] { new NoPickups(), iBroadcastTrigger } ); }
        else
        { EnqueueTile( lCastleClean03, new Instruction[] { new NoPickups() } ); }
    }

    /// <summary>
    /// Queues seven castle clean tiles: two with NoPickups, two forcing pickups in the left lane,
    /// one with NoPickups, then two forcing pickups in the right lane.
    /// </summary>
    private void GenerateGyroPathBlock( TileCatalog iTileCatalog, Action<Tile, Instruction[]> EnqueueTile, InstructionBroadcastTrigger iBroadcastTrigger )
    {
        Instruction[] lSafeInstruction = new Instruction[] { new NoPickups() };

        Tile lCastleClean03 = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault( _t => _t.name.Equals( "castle_set_clean_tile_03" ) );
        if( iBroadcastTrigger != null)
        { EnqueueTile( lCastleClean03, new Instruction[] { new NoPickups(), iBroadcastTrigger } ); }
        else
        { EnqueueTile( lCastleClean03, new Instruction[] { new NoPickups() } ); }
        

        Tile lCastleClean02 = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault( _t => _t.name.Equals( "castle_set_clean_tile_02" ) );
        EnqueueTile( lCastleClean02, lSafeInstruction );

        Tile lCastleClean02_3 = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault( _t => _t.name.Equals( "castle_set_clean_tile_02" ) );
        // Pickups are forced into the left lane on these two tiles and into the right lane on the
        // last two.
        EnqueueTile( lCastleClean02_3, new Instruction[] { new ForcePickups( ForcePickups.Lane.Left ) } );

        Tile lCastleClean04_3 = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault( _t => _t.name.Equals( "castle_set_clean_tile_04" ) );
        EnqueueTile( lCastleClean04_3, new Instruction[] { new ForcePickups( ForcePickups.Lane.Left ) } );

        Tile lCastleClean02_2 = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault( _t => _t.name.Equals( "castle_set_clean_tile_02" ) );
        EnqueueTile( lCastleClean02_2, lSafeInstruction );

        Tile lCastleClean04_2 = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault( _t => _t.name.Equals( "castle_set_clean_tile_04" ) );
        EnqueueTile( lCastleClean04_2, new Instruction[] { new ForcePickups( ForcePickups.Lane.Right ) } );

        Tile lCastleClean04 = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault( _t => _t.name.Equals( "castle_set_clean_tile_04" ) );
        EnqueueTile( lCastleClean04, new Instruction[] { new ForcePickups( ForcePickups.Lane.Right ) } );
    }

    /// <summary>
    /// Queues the castle left-turn tile first with the trigger, so a TurnL freeze lands on it, then
    /// three clean tiles with NoPickups.
    /// </summary>
    private void GenerateTurnLeftPathBlock( TileCatalog iTileCatalog, Action<Tile, Instruction[]> EnqueueTile, InstructionBroadcastTrigger iBroadcastTrigger )
    {
        Instruction[] lSafeInstruction = new Instruction[] { new NoPickups() };

        Tile lCastleTurn01 = iTileCatalog.sets["ZR Castle"][Tile.TileType.Turn].FirstOrDefault( _t => _t.name.Equals( "castle_set_turn_L_01" ) );
        if( iBroadcastTrigger != null)
        { EnqueueTile( lCastleTurn01, new Instruction[] { new NoPickups(), iBroadcastTrigger } ); }
        else
        { EnqueueTile( lCastleTurn01, new Instruction[] { new NoPickups() } ); }
        

        Tile lCastleClean02 = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault( _t => _t.name.Equals( "castle_set_clean_tile_02" ) );
        EnqueueTile( lCastleClean02, lSafeInstruction );

        Tile lCastleClean03 = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault( _t => _t.name.Equals( "castle_set_clean_tile_03" ) );
        EnqueueTile( lCastleClean03, lSafeInstruction );

        Tile lCastleClean02_2 = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault( _t => _t.name.Equals( "castle_set_clean_tile_02" ) );
        EnqueueTile( lCastleClean02_2, lSafeInstruction );
    }

    /// <summary>
    /// Queues the castle right-turn tile first with the trigger, so a TurnR freeze lands on it,
    /// then three clean tiles with NoPickups.
    /// </summary>
    private void GenerateTurnRightPathBlock( TileCatalog iTileCatalog, Action<Tile, Instruction[]> EnqueueTile, InstructionBroadcastTrigger iBroadcastTrigger )
    {
        Instruction[] lSafeInstruction = new Instruction[] { new NoPickups() };

        Tile lCastleTurn01 = iTileCatalog.sets["ZR Castle"][Tile.TileType.Turn].FirstOrDefault( _t => _t.name.Equals( "castle_set_turn_R_01" ) );
        if( iBroadcastTrigger != null)
        { EnqueueTile( lCastleTurn01, new Instruction[] { new NoPickups(), iBroadcastTrigger } ); }
        else
        { EnqueueTile( lCastleTurn01, new Instruction[] { new NoPickups() } ); }
        

        Tile lCastleClean02 = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault( _t => _t.name.Equals( "castle_set_clean_tile_02" ) );
        EnqueueTile( lCastleClean02, lSafeInstruction );

        Tile lCastleClean03 = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault( _t => _t.name.Equals( "castle_set_clean_tile_03" ) );
        EnqueueTile( lCastleClean03, lSafeInstruction );

        Tile lCastleClean02_2 = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault( _t => _t.name.Equals( "castle_set_clean_tile_02" ) );
        EnqueueTile( lCastleClean02_2, lSafeInstruction );
    }

    /// <summary>
    /// Queues a castle clean tile with the trigger, a castle transition into the road set, one road
    /// clean and two road curve tiles, a road transition back to the forest set, and two forest
    /// clean tiles.
    /// </summary>
    private void GenerateMonsterTransitionPathBlock( TileCatalog iTileCatalog, Action<Tile, Instruction[]> EnqueueTile, InstructionBroadcastTrigger iBroadcastTrigger )
    {
        Instruction[] lSafeInstruction = new Instruction[] { new NoPickups() };

        Tile lCastleClean02 = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault( _t => _t.name.Equals( "castle_set_clean_tile_02" ) );
        if( iBroadcastTrigger != null)
        { EnqueueTile( lCastleClean02, new Instruction[] { new NoPickups(), iBroadcastTrigger } ); }
        else
        { EnqueueTile( lCastleClean02, new Instruction[] { new NoPickups() } ); }
        

        Tile lCastleTransition = iTileCatalog.sets["ZR Castle"].Random( Tile.TileType.Transition );
        // Tiles after this one are looked up in the road set, so its name must match the
        // ChangeTilesetInstruction argument and the lookups below.
        EnqueueTile( lCastleTransition, new Instruction[] { new ChangeTilesetInstruction( "ZR Road ExtraPainTest" ) } );

        Tile lRoadClean01 = iTileCatalog.sets["ZR Road ExtraPainTest"][Tile.TileType.Clean].FirstOrDefault( _t => _t.name.Equals( "road_set_clean_tile_01" ) );
        EnqueueTile( lRoadClean01, null );

        Tile lRoadObsRoad01 = iTileCatalog.sets["ZR Road ExtraPainTest"][Tile.TileType.Obsticle].FirstOrDefault( _t => _t.name.Equals( "road_set_curve_tile_01" ) );
        EnqueueTile( lRoadObsRoad01, null );

        Tile lRoadObsRoad02 = iTileCatalog.sets["ZR Road ExtraPainTest"][Tile.TileType.Obsticle].FirstOrDefault( _t => _t.name.Equals( "road_set_curve_tile_02" ) );
        EnqueueTile( lRoadObsRoad02, null );

        Tile lRoadTransition = iTileCatalog.sets["ZR Road ExtraPainTest"].Random( Tile.TileType.Transition );
        // Switches generation to the forest set, so the monster list's final ForestFiller block
        // continues in the forest.
        EnqueueTile( lRoadTransition, new Instruction[] { new ChangeTilesetInstruction( "ZR Forest" ) } );

        Tile lForestClean01 = iTileCatalog.sets["ZR Forest"][Tile.TileType.Clean].FirstOrDefault( _t => _t.name.Equals( "forest_set_clean_tile_01" ) );
        EnqueueTile( lForestClean01, null );

        Tile lForestClean03 = iTileCatalog.sets["ZR Forest"][Tile.TileType.Clean].FirstOrDefault( _t => _t.name.Equals( "forest_set_clean_tile_03" ) );
        EnqueueTile( lForestClean03, null );
    }
}
