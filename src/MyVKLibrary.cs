/*
 * Bridges Unity to a Java login class on Android through static AndroidJavaClass calls. Awake runs
 * Init, which gets the current Unity activity, binds the Java class and calls its init with that
 * activity and programId. The bound class in javaClass is the only state the other methods share,
 * and each of them checks it before calling Java. The Start methods pass the Java side a
 * GameObject name and a method name along with their arguments, and return only whether the call
 * was started.
 */
using UnityEngine;

public class MyVKLibrary : MonoBehaviour
{
    /// <summary>
    /// Set only by Init, and stays null until Init gets past the Java class lookup.
    /// </summary>
    private AndroidJavaClass javaClass;
    /// <summary>
    /// Read by Init and by each StartLogin call, so a value set after Awake reaches only later
    /// StartLogin calls.
    /// </summary>
    public static int programId = 0;

    public MyVKLibrary()
    {
    }

    public bool Init()
    {
        try
        {
            // Cleared first, so if a lookup fails before the Java class is bound, the later null
            // checks treat the wrapper as not initialised.
            javaClass = null;

            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            if (jc == null)
            {
                throw new System.Exception(".UnityPlayer not Found");
            }
            AndroidJavaObject activity = jc.GetStatic<AndroidJavaObject>("currentActivity");
            if (activity == null)
            {
                throw new System.Exception("currentActivity not Found");
            }

            javaClass = new AndroidJavaClass("com.ixnevo.myvklibrary.loginActivity");
            if (javaClass == null)
            {
                throw new System.Exception(".loginActivity not Found");
            }

            // An exception from any step in this block, including this call, is logged with the
            // "MyVKLibrary error:" prefix and turned into false.
            javaClass.CallStatic("init", new object[] { activity, programId });
        }
        catch (System.Exception ex)
        {
            Debug.Log("MyVKLibrary error:" + ex.Message);
            return false;
        }

        return true;
    }

    public bool StartLogin(string gameObjectName, string methodName, string permissionStr)
    {
        try
        {
            // Calling this before Init has bound the class gives a logged error and false rather
            // than a thrown exception.
            if (javaClass == null)
            {
                throw new System.Exception("javaClass == null");
            }

            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            if (jc == null)
            {
                throw new System.Exception(".UnityPlayer not Found");
            }

            // The activity is looked up again on each call instead of being kept from Init.
            AndroidJavaObject activity = jc.GetStatic<AndroidJavaObject>("currentActivity");
            if (activity == null)
            {
                throw new System.Exception("currentActivity not Found");
            }

            javaClass.CallStatic("startLogin", new object[] { gameObjectName, methodName, activity, programId, permissionStr });
        }
        catch (System.Exception ex)
        {
            Debug.Log("MyVKLibrary error:" + ex.Message);
            return false;
        }

        return true;

    }

    /// <summary>
    /// Unlike the Start methods, this method, LogOut and GetUserID have no try/catch, so an
    /// exception from the Java call reaches the caller.
    /// </summary>
    public bool IsLoggedIn()
    {
        if (javaClass == null)
        {
            return false;
        }

        return javaClass.CallStatic<bool>("isLoggedIn", new object[] { });
    }

    public void LogOut()
    {
        if (javaClass == null)
        {
            return;
        }

        javaClass.CallStatic("logOut", new object[] { });
    }

    public string GetUserID()
    {
        if (javaClass == null)
        {
            return string.Empty;
        }

        return javaClass.CallStatic<string>("getUSerID", new object[] { });
    }

    public bool StartGetUserParams(string gameObjectName, string methodName, string userParams)
    {
        if (javaClass == null)
        {
            return false;
        }

        try
        {
            bool result = javaClass.CallStatic<bool>("startGetUserParams", new object[] { gameObjectName, methodName, userParams });
            // A false result from Java is turned into an exception so it goes through the same
            // logging path and returns false.
            if (!result) 
            {
                throw new System.Exception("Can't start get user params");
            }
        }
        catch (System.Exception ex)
        {
            Debug.Log("MyVKLibrary error:" + ex.Message);
            return false;
        }

        return true;
    }

    public bool StartGetUsersParams(string gameObjectName, string methodName, string usersIds, string userParams)
    {
        if (javaClass == null)
        {
            return false;
        }

        try
        {
            bool result = javaClass.CallStatic<bool>("startGetUsersParams", new object[] { gameObjectName, methodName, usersIds, userParams });
            if (!result) 
            {
                throw new System.Exception("Can't start get user params");
            }
        }
        catch (System.Exception ex)
        {
            Debug.Log("MyVKLibrary error:" + ex.Message);
            return false;
        }

        return true;
    }

	// Use this for initialization
	void Awake () 
    {
        // The result is discarded, so a failed Init shows only in the log and in later calls that
        // return false or an empty string.
        Init();
	}
	
	void Start () 
    {
	}
	
	// Update is called once per frame
	void Update () 
    {
	}
}
