/*
 * Shares one statData instance, loading it on Awake and saving it on quit.
 */
using UnityEngine;

public class stats : MonoBehaviour
{
    public static statData data = new statData();

    void Awake()
    {
        data.Load();
    }

    void OnApplicationQuit()
    {
        data.Save();
    }
}
