using UnityEngine;
using System;
using System.Collections.Generic;

public class TapJoyScript : MonoBehaviour , ITapjoyEvent
{
	static string ENABLE_LOGGING_IOS     = "TJC_OPTION_ENABLE_LOGGING";
	static string ENABLE_LOGGING_ANDROID = "enable_logging";	
	
	bool viewIsShowing;
	
	bool shouldTransition;				// Whether content is about to disappear (and we want to rotate the Unity root VC before that)	
	string tapPointsLabel = string.Empty;
	
	TapjoyEvent directPlayEvent;
	TapjoyEvent sampleEvent;	
    int sdkLevel_ = Int32.MaxValue;

void Start()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			// The Android plugin calls into Java, so the Unity thread is attached to the JVM
			// before any plugin call.
			AndroidJNI.AttachCurrentThread();
		}
		
		Dictionary<string, System.Object> connectFlags = new Dictionary<string, System.Object>();
		
		if (Application.platform == RuntimePlatform.Android)
		{
			connectFlags.Add(ENABLE_LOGGING_ANDROID, false);
			try {
				// Exceptions from the Android connect call are swallowed, so a failed connect here
				// leaves no trace in the game.
				TapjoyPlugin.RequestTapjoyConnect("YOUR_TAPJOY_APP_ID", "YOUR_TAPJOY_SECRET_KEY", connectFlags);
			} catch {} //Android workaround for now.
		}
		else if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			connectFlags.Add(ENABLE_LOGGING_IOS, false);
			connectFlags.Add("TJC_OPTION_COLLECT_MAC_ADDRESS", "1"); // We do NOT recommend you add this line, but this is for testing on the iPhone simulator.
			
			TapjoyPlugin.RequestTapjoyConnect("YOUR_TAPJOY_APP_ID", "YOUR_TAPJOY_SECRET_KEY", connectFlags);
			
		}
	}
	
	void Awake(){}	
	
	void OnDisable()
	{
	}
	
	//called when application pauses
	void OnApplicationPause(bool pause)
	{
        // sdkLevel_ starts at Int32.MaxValue and is never lowered in this class, so these early
        // returns do not fire.
        if (sdkLevel_ < 10)
            return;
		// While shouldTransition is set, pause and resume are not forwarded to the plugin.
		if(!shouldTransition){
			if (pause){
				TapjoyPlugin.AppPause();
			}else{
				TapjoyPlugin.AppResume();
			}
		}
	}
	
	public void HandleTapjoyConnectSuccess(){
        if (sdkLevel_ < 10)
            return;
		TapjoyPlugin.GetTapPoints();
	}

	
	public void HandleTapjoyConnectFailed() {
		
	}

	
	void HandleGetTapPointsSucceeded(int points) {
		// The label shows the plugin's queried total rather than the callback argument.
		tapPointsLabel = "Total TapPoints: " + TapjoyPlugin.QueryTapPoints();	
	}
	
	public void HandleGetTapPointsFailed() {
	}

	public void HandleSpendTapPointsSucceeded(int points) {
		tapPointsLabel = "Total TapPoints: " + TapjoyPlugin.QueryTapPoints();
	}

	public void HandleSpendTapPointsFailed() {
	}

	public void HandleAwardTapPointsSucceeded() {
		tapPointsLabel = "Total TapPoints: " + TapjoyPlugin.QueryTapPoints();
	}
	public void HandleAwardTapPointsFailed() {
	}

	public void HandleTapPointsEarned(int points) {
		// This label shows only the amount just earned, not the running total.
		tapPointsLabel = "Currency Earned: " + points;
		TapjoyPlugin.ShowDefaultEarnedCurrencyAlert(); //show the default earned currency popup in Unity view.
	}
	
	public void HandleGetFullScreenAdSucceeded() {
	}

	public void HandleGetFullScreenAdFailed() {
	}

	public void HandleVideoAdStarted() {
	}

	public void HandleVideoAdFailed() {
	}

	public void HandleVideoAdCompleted() {
	}

	public void HandleViewOpened(TapjoyViewType viewType) {
		viewIsShowing= true;

	}

	public void HandleViewClosed(TapjoyViewType viewType) {
		viewIsShowing = false;
	}
	
	public void HandleShowOffersFailed() {
	}

	public void SendEventSucceeded(TapjoyEvent tapjoyEvent, bool contentIsAvailable) {
		
	}

	public void ContentIsReady(TapjoyEvent tapjoyEvent, int status) {
		
	}
	
	public void SendEventFailed(TapjoyEvent tapjoyEvent, string error) {
		
	}
	
	
	public void ContentDidAppear(TapjoyEvent tapjoyEvent) {
	}
	
	public void ContentDidDisappear(TapjoyEvent tapjoyEvent) {
		
		// directPlayEvent is set only here, so until then no content is taken for it.
		if(directPlayEvent != null && tapjoyEvent.GetName() == directPlayEvent.GetName()){
			//reset the direct play event and pre-cache content for the next call
			directPlayEvent = new TapjoyEvent("video_unit", this);
			directPlayEvent.EnablePreload(true);
			directPlayEvent.Send();
			tapPointsLabel = "Loading next direct play event.";
		}
	}
		
		
	public void DidRequestAction(TapjoyEvent tapjoyEvent, TapjoyEventRequest request) {
		//The request will complete immediately unless StartEventRequest is called
		request.EventRequestCompleted();
	}


}
