/// <summary>
/// The social network a user signed in with, as the server and user.socialNetType store it.
/// </summary>
public enum ScoialNetID {
	SCOIAL_NET_ID_NONE = 0,
	SCOIAL_NET_ID_VK = 1,
	SCOIAL_NET_ID_GOOGLE_PLUS = 2
}
