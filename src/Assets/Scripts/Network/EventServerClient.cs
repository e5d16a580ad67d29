/*
 * Keeps the player's profile in step with a shared community event on the event server, and
 * reports this player's contributions to it. Update, called each frame through NetworkController,
 * sends one PUT request for the stored event; its reply either refreshes the stored EventData or
 * replaces it, and turns on eventAvalible. ProcessContribution turns a finished session's stats
 * into a number, adds it to the local total and sends it as a PATCH. The reply's contributor value
 * then updates the profile and goes to an optional handler. The mPendingCallback flag allows only
 * one request in flight, and each callback clears it.
 */
using System;
using AzureServicesForUnity.AppService;
using AzureServicesForUnity.Shared;
using Network.Api.Data;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Network {
    public class EventServerClient {
        /// <summary>
        /// Gets whether the server accepted the contribution and the rise in this contributor's
        /// server-side total, or false and 0 on failure.
        /// </summary>
        public delegate void ServerAprovedContributionHandler(bool iSucces, int iContribution);

        /// <summary>
        /// Set to true only after an event reply has been applied to the profile, and never set
        /// back to false.
        /// </summary>
        public bool eventAvalible { get; private set; }

        private readonly EasyAPIsClient                         mApiClient;
        /// <summary>
        /// Set after the first event reply, whether it succeeded or failed, so Update stops sending
        /// event requests for the life of this client.
        /// </summary>
        private          bool                                   mInitialEventRequestRecived;
        /// <summary>
        /// True from the moment a request is sent until its callback runs, which blocks new event
        /// requests and new contributions.
        /// </summary>
        private          bool                                   mPendingCallback;
        /// <summary>
        /// Holds the handler for the contribution now in flight, and is replaced on every
        /// ProcessContribution call that sends.
        /// </summary>
        private          ServerAprovedContributionHandler       mServerAprovedContributionCallback;

        public EventServerClient(string iServerUrl, GameObject iRoot) {
            mApiClient = CreateApiClient(iServerUrl, iRoot);
        }

        public void Update() {
            if( !NetworkController.isNetworkVerified )
                return;

            if( ProfileManager.profile == null )
                return;

            if( mPendingCallback )
                return;

            // Sends the stored event data, which may be null. SendEventRequest then falls back to
            // a default EventData.
            if( !mInitialEventRequestRecived )
                SendEventRequest( ProfileManager.profile.eventData );
        }

        /// <summary>
        /// Returns without sending, and without calling the handler, when the network is
        /// unverified, no event is known, a request is pending, or the computed contribution is
        /// zero or less.
        /// </summary>
        public void ProcessContribution(SessionStats iSessionStats, ServerAprovedContributionHandler iServerAprovedContributionCallback = null) {
            if( !NetworkController.isNetworkVerified )
                return;

            if( !eventAvalible )
                return;

            if( mPendingCallback )
                return;

            EventData eventData =  ProfileManager.profile.eventData;
            if( eventData == null )
                return;

            // An event type not covered in CalculateContribution throws here, before any state is
            // changed.
            int contribution = CalculateContribution( eventData, iSessionStats );
            if( contribution <= 0 )
                return;

            // The local total grows before the request is sent and is not changed by the reply.
            ProfileManager.profile.eventData.localContribution += contribution;

            EventContributionPacket contributionPacket = new EventContributionPacket {
                EventId = eventData.id,
                ContributorKey = eventData.contributorKey,
                ContributionValue = contribution
            };

            EasyAPIsClient.Instance.CallAPISingle<EventDataPacket, EventContributionPacket>( "api/Event",
                HttpMethod.Patch, ProcessContributionCallback, contributionPacket );

            // The handler is stored only after the request has been started.
            mServerAprovedContributionCallback = iServerAprovedContributionCallback;
            mPendingCallback = true;
        }

        private void InitializeEvent(EventDataPacket iDataPacket) {
            EventData eventData = ProfileManager.profile.eventData;

            if( eventData != null ) {
                // An id that differs means a new event, so a fresh EventData is built and its
                // localContribution starts at 0. With the same id, only the accumulated and server
                // totals are refreshed.
                if( eventData.id != iDataPacket.EventId )
                    eventData = EventData.CreateFromPacket( iDataPacket );
                else
                    eventData.Update( iDataPacket );
            }
            else {
                eventData = EventData.CreateFromPacket( iDataPacket );
            }

            ProfileManager.profile.eventData = eventData;
            eventAvalible = true;
        }

        private EasyAPIsClient CreateApiClient(string iServerUrl, GameObject iRoot) {
            // The client is a component on its own GameObject, placed under the network root in
            // the hierarchy.
            GameObject apiClientHolder = new GameObject( "Api Client" );
            apiClientHolder.transform.parent = iRoot.transform;

            EasyAPIsClient client = apiClientHolder.AddComponent<EasyAPIsClient>();
            client.Url = iServerUrl;

            return client;
        }

        private void SendEventRequest(EventData iEventData) {
            EventData eventData;

            // With no stored event, a default EventData supplies id 0 and a null contributor key.
            if(iEventData != null)
                eventData = iEventData;
            else
                eventData = new EventData();
        
            EventRequestPacket request = new EventRequestPacket {
                EventId = eventData.id,
                ContributorKey = eventData.contributorKey
            };

           EasyAPIsClient.Instance.CallAPISingle<EventDataPacket, EventRequestPacket>( "api/Event", HttpMethod.Put, ProcessEventRequestCallback, request );
           mPendingCallback = true;
        }

        private void ProcessContributionCallback(CallbackResponse<EventDataPacket[]> iCallbackResponse) {
            if( iCallbackResponse.Status == CallBackResult.Success ) {
                EventData clientsideEventData = ProfileManager.profile.eventData;
                if( clientsideEventData != null ) {
                    // The reply packet is read from downloadText, not from Result.
                    EventDataPacket packet = JsonConvert.DeserializeObject<EventDataPacket>( iCallbackResponse.downloadText );

                    // Computed before Update overwrites serverContribution. If the stored value is
                    // 100 and the reply carries 130, diff is 30; in the other order it would be 0.
                    int diff = packet.ContributorValue - clientsideEventData.serverContribution;

                    clientsideEventData.Update( packet );

                    if( mServerAprovedContributionCallback != null )
                        mServerAprovedContributionCallback( true, diff );
                }
            }
            else {
                // Failure details are logged only in the editor or in debug builds.
                if( Application.isEditor || Debug.isDebugBuild )
                    Debug.LogError( "Contribution error:\n" + iCallbackResponse.Exception.Message + " " + iCallbackResponse.Exception.InnerException );

                if(mServerAprovedContributionCallback != null) 
                    mServerAprovedContributionCallback( false, 0 );
            }

            mPendingCallback = false;
        }

        private void ProcessEventRequestCallback(CallbackResponse<EventDataPacket[]> iCallbackResponse) {
            if( iCallbackResponse.Status == CallBackResult.Success ) {
                EventDataPacket packet = JsonConvert.DeserializeObject<EventDataPacket>( iCallbackResponse.downloadText );
                InitializeEvent( packet );
            }
            else {
                if (Application.isEditor || Debug.isDebugBuild)
                    Debug.LogError( "Event Request error:\n" + iCallbackResponse.Exception.Message + " " + iCallbackResponse.Exception.InnerException );
            }

            mPendingCallback = false;
            // Set even when the request failed, so a failed first request is not retried by
            // Update.
            mInitialEventRequestRecived = true;
        }

        private int CalculateContribution(EventData iLocalEventData, SessionStats iSessionStats) {
            int contribution;

            switch( iLocalEventData.type ) {
                case EventData.EventType.Coins:
                    contribution = iSessionStats.coins;
                    break;

                case EventData.EventType.Distance:
                    // The cast drops the fraction, so a distance of 12.9 counts as 12.
                    contribution = (int)iSessionStats.distance;
                    break;

                case EventData.EventType.ObstacleDestroyed:
                    contribution = iSessionStats.destroyedObstacles;
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
            return contribution;
        }
    }
}
