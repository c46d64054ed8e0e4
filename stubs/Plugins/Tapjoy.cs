// Stand-in for the Tapjoy ads and offers plug-in, written for this project. Connecting is accepted
// (HandleTapjoyConnectSuccess reaches the scripts on the next frame, as the plug-in's messages do);
// the balance is 0 and no offer or ad ever comes.
using System.Collections.Generic;
using UnityEngine;

public interface ITapjoyEvent
{
	void SendEventSucceeded(TapjoyEvent tapjoyEvent, bool contentIsAvailable);
	void SendEventFailed(TapjoyEvent tapjoyEvent, string error);
	void ContentIsReady(TapjoyEvent tapjoyEvent, int status);
	void ContentDidAppear(TapjoyEvent tapjoyEvent);
	void ContentDidDisappear(TapjoyEvent tapjoyEvent);
	void DidRequestAction(TapjoyEvent tapjoyEvent, TapjoyEventRequest request);
}

public enum TapjoyViewType
{
	FULLSCREEN_AD,
	OFFERWALL,
	VIDEO_AD
}

public class TapjoyEventRequest
{
	public void EventRequestCompleted()
	{
	}
}

public class TapjoyEvent
{
	readonly string name;
	readonly ITapjoyEvent callback;

	public TapjoyEvent(string eventName, ITapjoyEvent callback)
	{
		name = eventName;
		this.callback = callback;
	}

	public string GetName()
	{
		return name;
	}

	public void EnablePreload(bool shouldPreload)
	{
	}

	public void Send()
	{
		EngineHost.NextFrame(() => callback.SendEventSucceeded(this, false));
	}
}

public static class TapjoyPlugin
{
	public static void RequestTapjoyConnect(string appID, string secretKey, Dictionary<string, object> flags)
	{
		EngineHost.NextFrame(() => EngineHost.Broadcast("HandleTapjoyConnectSuccess"));
	}

	public static void GetTapPoints()
	{
		EngineHost.NextFrame(() => EngineHost.Broadcast("HandleGetTapPointsSucceeded", 0));
	}

	public static int QueryTapPoints()
	{
		return 0;
	}

	public static void AppPause()
	{
	}

	public static void AppResume()
	{
	}

	public static void ShowDefaultEarnedCurrencyAlert()
	{
	}
}
