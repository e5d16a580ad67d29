/*
 * Owns the game's network objects: a root GameObject, a reachability verifier, the event server
 * client and a NetworkTime. Initialize builds each of them once and forwards the verifier's status
 * changes through networkStatusChanged. It then runs Update straight away, so work can begin at
 * once when the network is already verified. Update does nothing until Initialize has run and the
 * verifier reports NetVerified.
 */
using UnityEngine;

namespace Assets.Scripts.Network {
    public static class NetworkController {
        /// <summary>
        /// The environment variable overrides the default server address.
        /// </summary>
        private static readonly string EventServerUrl = System.Environment.GetEnvironmentVariable( "ZR_EVENT_SERVER_URL" ) ?? "http://eventserver.example/";

        public static event InternetReachabilityVerifier.StatusChangedDelegate networkStatusChanged;
        public  static NetworkTime         networkTime            { get; private set; }
        public  static EventServerClient   eventServerClient      { get; private set; }
        /// <summary>
        /// Reads the verifier, so it needs Initialize to have run first.
        /// </summary>
        public  static bool                isNetworkVerified      { get { return mInternetReachabilityVerifier.status == InternetReachabilityVerifier.Status.NetVerified; } }
        public  static InternetReachabilityVerifier.Status networkState { get { return mInternetReachabilityVerifier.status; } }

        private static InternetReachabilityVerifier  mInternetReachabilityVerifier;
        private static bool                          mInitialized;
        private static GameObject                    mRoot;

        public static void Initialize() {
            // A new root is created on every call, while the other objects are created only while
            // they are still null.
            mRoot = CreateRoot();

            if( mInternetReachabilityVerifier == null ) {
                mInternetReachabilityVerifier = CreateInternetReachabilityVerifier(mRoot);
                // Re-raises each verifier status change to anyone subscribed to
                // networkStatusChanged.
                mInternetReachabilityVerifier.statusChangedDelegate += delegate(InternetReachabilityVerifier.Status iStatus) {
                    if( networkStatusChanged != null )
                        networkStatusChanged( iStatus );
                };
            }

            if( eventServerClient == null )
                eventServerClient = new EventServerClient(EventServerUrl, mRoot);

            if( networkTime == null )
                networkTime = new NetworkTime();

            mInitialized = true;
            Update();
        }

        public static void Update() {
            if( !mInitialized )
                return;

            if( !isNetworkVerified )
                return;

            // Network time is updated before the event client on each tick.
            networkTime.Update();
            eventServerClient.Update();
        }

        private static InternetReachabilityVerifier CreateInternetReachabilityVerifier(GameObject iRoot) {
            GameObject verifierHolder   = new GameObject( "Internet Reachability Verifier" );
            verifierHolder.transform.parent = iRoot.transform;

            return verifierHolder.AddComponent<InternetReachabilityVerifier>();
        }

        private static GameObject CreateRoot() {
            return new GameObject( "Network Root" );
        }
    }
}
