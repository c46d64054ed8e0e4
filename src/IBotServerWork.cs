/// <summary>
/// Declares one operation, GetBotToPlay, which takes a flag for offline mode.
/// </summary>
public interface IBotServerWork {
	void GetBotToPlay(bool offlineMode);
}
