// Stand-in for Unity's Android bridge (AndroidJNI, AndroidJavaClass, AndroidJavaObject), written for
// this project. There is no Java VM here: the two Java classes the scripts name are served in C#,
// "com.unity3d.player.UnityPlayer" (its currentActivity) and the VK plug-in's
// "com.ixnevo.myvklibrary.loginActivity" (VKPlugin). Any other class is not found, as on a device
// without it.
using System;

namespace UnityEngine
{
	public static class AndroidJNI
	{
		public static int AttachCurrentThread()
		{
			return 0;
		}
	}

	public class AndroidJavaObject
	{
		internal readonly string className;

		internal AndroidJavaObject(string className)
		{
			this.className = className;
		}

		public ReturnType GetStatic<ReturnType>(string fieldName)
		{
			if (className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity")
				return (ReturnType)(object)new AndroidJavaObject("com.unity3d.player.UnityPlayerActivity");
			throw new Exception("java.lang.NoSuchFieldError: " + fieldName);
		}

		public void CallStatic(string methodName, params object[] args)
		{
			CallStatic<object>(methodName, args);
		}

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			if (className == VKPlugin.ClassName)
				return (ReturnType)VKPlugin.Call(methodName, args);
			throw new Exception("java.lang.NoSuchMethodError: " + methodName);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
			if (className != "com.unity3d.player.UnityPlayer" && className != VKPlugin.ClassName)
				throw new Exception("java.lang.ClassNotFoundException: " + className);
		}
	}
}
