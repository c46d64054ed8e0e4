/*
 * Holds audio clips assigned in the editor for other scripts to play, such as stonePlace used by
 * stoneNetwork. At start it applies the saved volume from stats.data to this object's AudioSource.
 */
using System;
using UnityEngine;

public class sounds : MonoBehaviour
{
    public UnityEngine.AudioClip[] stonePlace;
    public UnityEngine.AudioClip[] click;
    public UnityEngine.AudioClip[] coinGift;
    public UnityEngine.AudioClip[] stoneFall;
    public UnityEngine.AudioClip[] gameOver;
    public UnityEngine.AudioClip[] searchPlayerOnline;
    public UnityEngine.AudioClip endTime;
    public UnityEngine.AudioClip win;
    public UnityEngine.AudioClip transitionRun;
    public UnityEngine.AudioClip arrow;
    public UnityEngine.AudioClip wheelWin;
    public UnityEngine.AudioClip cashbox;

    private void Start()
    {
        GetComponent<AudioSource>().volume = stats.data.volume;
    }
    private void Update()
    {
    }

    public void playClickSound()
    {
        // Integer Random.Range excludes its upper bound, so the index spans the whole click array.
        GetComponent<AudioSource>().PlayOneShot(click[UnityEngine.Random.Range(0, click.Length)]);
    }
}
