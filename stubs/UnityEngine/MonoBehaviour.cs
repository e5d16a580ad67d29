// Stand-in for the Unity engine: MonoBehaviour, the game's scripts and the messages the engine sends them.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Messages are found by reflection (public or private instance methods without parameters,
    /// the most derived one of each name). Awake runs once, when the script is first on an active
    /// object; OnEnable / OnDisable follow enabled and the object's activeInHierarchy; Start runs
    /// before the first Update; OnDestroy runs when a script that had its Awake is destroyed. An
    /// exception in a message is logged (Debug.LogException) and the frame goes on.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        private enum Message
        {
            Awake,
            OnEnable,
            Start,
            Update,
            LateUpdate,
            OnGUI,
            OnDisable,
            OnDestroy,
            Count
        }

        private static readonly List<MonoBehaviour> sAll = new List<MonoBehaviour>();
        private static readonly Dictionary<Type, MethodInfo[]> sMessageMethods = new Dictionary<Type, MethodInfo[]>();

        /// <summary>Above zero while Instantiate builds a copy: no messages until it is complete.</summary>
        internal static int sSuspended;

        internal bool mAwoken;
        internal bool mStarted;
        /// <summary>OnEnable ran and OnDisable has not since.</summary>
        internal bool mOnEnabled;
        private bool mDestroySent;
        private Action[] mHandlers;

        internal static void Register(MonoBehaviour iBehaviour)
        {
            sAll.Add(iBehaviour);
        }

        /// <summary>Brings the script's messages up to date with its enabled flag and its object's active state.</summary>
        internal void RefreshState()
        {
            if (mDestroyed || sSuspended > 0 || mGameObject == null || mGameObject.mIsAsset)
            {
                return;
            }
            if (!mGameObject.activeInHierarchy)
            {
                if (mOnEnabled)
                {
                    mOnEnabled = false;
                    Send(Message.OnDisable);
                }
                return;
            }
            if (!mAwoken)
            {
                mAwoken = true;
                Send(Message.Awake);
                if (mDestroyed || !mGameObject.activeInHierarchy)
                {
                    return;
                }
            }
            if (mEnabled && !mOnEnabled)
            {
                mOnEnabled = true;
                Send(Message.OnEnable);
            }
            else if (!mEnabled && mOnEnabled)
            {
                mOnEnabled = false;
                Send(Message.OnDisable);
            }
        }

        internal void SendDisableForDestroy()
        {
            if (mOnEnabled)
            {
                mOnEnabled = false;
                Send(Message.OnDisable);
            }
        }

        internal void SendDestroy()
        {
            if (mAwoken && !mDestroySent)
            {
                mDestroySent = true;
                Send(Message.OnDestroy);
            }
        }

        /// <summary>Start for the enabled scripts not yet started.</summary>
        internal static void RunStart()
        {
            foreach (MonoBehaviour lBehaviour in sAll.ToArray())
            {
                if (!lBehaviour.mDestroyed && lBehaviour.mOnEnabled && !lBehaviour.mStarted)
                {
                    lBehaviour.mStarted = true;
                    lBehaviour.Send(Message.Start);
                }
            }
        }

        internal static void RunUpdate()
        {
            RunStarted(Message.Update);
        }

        internal static void RunLateUpdate()
        {
            RunStarted(Message.LateUpdate);
        }

        internal static void RunOnGUI()
        {
            RunStarted(Message.OnGUI);
        }

        /// <summary>Forgets the destroyed scripts (end of frame).</summary>
        internal static void Compact()
        {
            sAll.RemoveAll(lBehaviour => lBehaviour.mDestroyed);
        }

        private static void RunStarted(Message iMessage)
        {
            foreach (MonoBehaviour lBehaviour in sAll.ToArray())
            {
                if (!lBehaviour.mDestroyed && lBehaviour.mOnEnabled && lBehaviour.mStarted)
                {
                    lBehaviour.Send(iMessage);
                }
            }
        }

        private void Send(Message iMessage)
        {
            if (mHandlers == null)
            {
                MethodInfo[] lMethods = GetMessageMethods(GetType());
                mHandlers = new Action[lMethods.Length];
                for (int i = 0; i < lMethods.Length; i++)
                {
                    if (lMethods[i] != null)
                    {
                        mHandlers[i] = (Action)lMethods[i].CreateDelegate(typeof(Action), this);
                    }
                }
            }
            Action lHandler = mHandlers[(int)iMessage];
            if (lHandler == null)
            {
                return;
            }
            try
            {
                lHandler();
            }
            catch (Exception lException)
            {
                Debug.LogException(lException);
            }
        }

        /// <summary>Calls iMessage(argument) (or iMessage() when it takes none) if the script has it.</summary>
        internal void SendMessageWithArgument(string iMessage, object iArgument)
        {
            for (Type lType = GetType(); lType != null && lType != typeof(MonoBehaviour); lType = lType.BaseType)
            {
                foreach (MethodInfo lMethod in lType.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (lMethod.Name != iMessage || lMethod.ReturnType != typeof(void) || lMethod.IsGenericMethodDefinition)
                    {
                        continue;
                    }
                    ParameterInfo[] lParameters = lMethod.GetParameters();
                    object[] lArguments;
                    if (lParameters.Length == 0)
                    {
                        lArguments = new object[0];
                    }
                    else if (lParameters.Length == 1 && (iArgument == null || lParameters[0].ParameterType.IsInstanceOfType(iArgument)))
                    {
                        lArguments = new[] { iArgument };
                    }
                    else
                    {
                        continue;
                    }
                    try
                    {
                        lMethod.Invoke(this, lArguments);
                    }
                    catch (TargetInvocationException lException)
                    {
                        Debug.LogException(lException.InnerException ?? lException);
                    }
                    return;
                }
            }
        }

        private static MethodInfo[] GetMessageMethods(Type iType)
        {
            MethodInfo[] lMethods;
            if (sMessageMethods.TryGetValue(iType, out lMethods))
            {
                return lMethods;
            }
            lMethods = new MethodInfo[(int)Message.Count];
            for (int i = 0; i < lMethods.Length; i++)
            {
                string lName = ((Message)i).ToString();
                for (Type lType = iType; lType != null && lType != typeof(MonoBehaviour); lType = lType.BaseType)
                {
                    MethodInfo lMethod = lType.GetMethod(lName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (lMethod != null && !lMethod.IsGenericMethodDefinition && lMethod.ReturnType == typeof(void))
                    {
                        lMethods[i] = lMethod;
                        break;
                    }
                }
            }
            sMessageMethods[iType] = lMethods;
            return lMethods;
        }
    }
}
