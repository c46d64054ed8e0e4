/*
 * Holds one player's profile, stats, leaderboard places and social-network picture state. name
 * falls back to the numeric user ID when no social network or social name is set.
 */
using UnityEngine;

public enum EPictureLoadingState
{
    NOTHING_STATE,
    WAIT_LOADING,
    LOADED_STATE,
    LOADED_CHECKED_STATE
}

public class PlayerParams
{
    public byte socialNetType;
    public string socialNetName;
    public string socialNetURL;
    public string socialNetPictureURL;

    /// <summary>
    /// Example: with socialNetName null or empty and userID 42, name returns "42".
    /// </summary>
    public string name { 
        get { 
            if(socialNetType == (int)ScoialNetID.SCOIAL_NET_ID_NONE || socialNetName == null || socialNetName == string.Empty)
                return userID.ToString(); 
            return socialNetName; 
        } 
    }
    public Texture socialNetPictureTexture;

    public uint userID;
    public uint Wins;
    public uint Fails;
    public uint Cups;
    /// <summary>
    /// 0xFFFFFFFF means no leaderboard place; ShowCrownsIfNeed then shows no crown.
    /// </summary>
    public uint PlaceCups = 0xFFFFFFFF;
    public ushort maxTower;
    public uint PlaceMaxTower = 0xFFFFFFFF;
    public uint CoinsNum;

    public bool showSocialURLToOther;
    /// <summary>
    /// Tracks the picture download through EPictureLoadingState, starting at NOTHING_STATE.
    /// </summary>
    public EPictureLoadingState loadingPicture;
}
