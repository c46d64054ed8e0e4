/*
 * Holds player settings in memory. Load reads volume and social network type through
 * EncryptedPlayerPrefs with defaults, and Save first copies the live volume from the sfx
 * AudioSource before writing both back.
 */
using UnityEngine;

public class statData
{
    //progress
    public int[] linesFinished;

    //gui
    public float volume;
    public int socialNetType;

    public statData(){
        volume = 1.0f;
        socialNetType = (int)ScoialNetID.SCOIAL_NET_ID_NONE;
    }

    public void Load()
    {
        volume = EncryptedPlayerPrefs.GetFloat("volume", volume);
        socialNetType = EncryptedPlayerPrefs.GetInt("socialNet", (int)ScoialNetID.SCOIAL_NET_ID_NONE);
    }

    public void Save()
    {
        volume = GameObject.Find("sfx").GetComponent<AudioSource>().volume;
        EncryptedPlayerPrefs.SetFloat("volume", this.volume);
        EncryptedPlayerPrefs.SetInt("socialNet", socialNetType);
    }
}
