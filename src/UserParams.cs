/*
 * Holds one player's profile, counters, server-sent values and social-network identity, plus a
 * coroutine that downloads the profile picture. GameFlags is shared state: bit 0x1 backs
 * showSocialURLToOther and bit 0x2 backs userReviewed. StartLoadSocialPictureTexture has to run to
 * completion before GetUserSocialPictureTexture can return a texture.
 */
using UnityEngine;
using System.Collections;

public class UserParams 
{
	public uint PlaceCups = uint.MaxValue;
	public uint PlaceMaxTower = uint.MaxValue;

	/// <summary>
	/// Starting at 1 sets bit 0x1 only, so showSocialURLToOther begins true and userReviewed begins
	/// false.
	/// </summary>
	public ushort GameFlags = 1;


	public float insideTimeToWheelSpin = float.MaxValue;


	public uint userID;
	private ushort maxTowerHeight;
	public uint ProgramVersion;
	public ulong CurrentTime;
	public uint TimeToSpinWheel;
	public uint Wins;
	public uint Fails;
	public uint Cups;
	public byte ServerError;
	public byte[] clientUUID = new byte[]{
		0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00
	};

	public System.Collections.ArrayList betsTableList;
	public System.Collections.ArrayList ratingTableList;
	public uint allPlacesNum;

	public uint[] WheelWinsBuf = new uint[]{
		50,100,500,10,200,350,150,700,50,600,300,100,1000,250,100,450
	}; //Data from server for wheel win values. May be not send from server

	public byte socialNetType; //0 - local userID
	public string socialNetURL = string.Empty;
	public string socialNetName = string.Empty;
	public string socialNetPictureURL = string.Empty;
	public Texture socialNetPictureTexture = null;

	/// <summary>
	/// The setter changes only bit 0x1 and keeps the other bits. For example, GameFlags 3 set to
	/// false becomes 2.
	/// </summary>
	public bool showSocialURLToOther
	{
		get{
			if((GameFlags & 0x1) == 0x1){
				return true;
			} else {
				return false;
			}
		}

		set{
			if(value){
				this.GameFlags = (ushort)(this.GameFlags | 0x1);
			} else {
				this.GameFlags = (ushort)(this.GameFlags & ~0x1);
			}
		}
	}

	/// <summary>
	/// There is no setter, so this changes only when GameFlags itself is assigned.
	/// </summary>
	public bool userReviewed
	{
		get{
			if((GameFlags & 0x2) == 0x2){
				return true;
			} else {
				return false;
			}
		}
	}



	/*
	 * Connection environment
	 * 
	 * */
	public ulong sessionStartTime;
	public uint sessionID;
	/*
	 * Game environment
	 * 
	 * */
	public Packet.GetServerParamsAnswer lastServerParams = null;

	public uint CoinsNum;

	public IEnumerator StartLoadSocialPictureTexture(string pictureURL)
	{
		// The old picture is cleared first, so GetUserSocialPictureTexture returns null while a
		// new one loads, or for good if the URL is null or empty or the download fails.
		this.socialNetPictureTexture = null;

		this.socialNetPictureURL = pictureURL;
		if(socialNetPictureURL != null && socialNetPictureURL.Length > 0){
			WWW www = new WWW(socialNetPictureURL);
			// Yielding the WWW suspends the coroutine until the download finishes.
			yield return www;

			// On a download error the texture stays null.
			if (string.IsNullOrEmpty(www.error))
				socialNetPictureTexture = www.texture;
		}
	}

	/// <summary>
	/// Uses the social name only when socialNetType is not SCOIAL_NET_ID_NONE and the name is
	/// non-empty. Otherwise it falls back to the decimal userID, so 42 gives "42".
	/// </summary>
	public string name
	{
		get{
			if(socialNetType != (int)ScoialNetID.SCOIAL_NET_ID_NONE && socialNetName != null && socialNetName != string.Empty){
				return socialNetName;
			}

			return userID.ToString();
		}
	}

	public ushort maxTower
	{
		set{
			this.maxTowerHeight = value;
		}
		get{
			return this.maxTowerHeight;
		}
	}

	public bool flgPlayWithBot = false;
	public Packet.GetBotOpponentAnswer botAnswer = null;


	/// <summary>
	/// Checks socialNetURL, not socialNetPictureURL, together with the type and the loaded texture.
	/// </summary>
	public Texture GetUserSocialPictureTexture()
	{
		if(socialNetType != (int)ScoialNetID.SCOIAL_NET_ID_NONE && socialNetURL != null && socialNetPictureTexture != null){
			return socialNetPictureTexture;
		}

		return null;
	}
}
