// Stand-in for the game's VK Java plug-in (com.ixnevo.myvklibrary.loginActivity), written for this
// project. It signs in the account the caller set (a test, or the example from an option), and is
// signed out otherwise. Answers reach the scripts through UnitySendMessage on the next frame, as the
// plug-in's do, with the JSON the VK API gives ({"response":[{...}]}).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public static class VKPlugin
	{
		public const string ClassName = "com.ixnevo.myvklibrary.loginActivity";

		public class Account
		{
			public long Id;
			public string FirstName = "";
			public string LastName = "";
		}

		/// <summary>The account a login signs in; null: the login fails.</summary>
		public static Account SignInAccount;
		public static bool LoggedIn;
		/// <summary>photo_100 of a user is PhotoURLPrefix + id + ".png".</summary>
		public static string PhotoURLPrefix = "http://127.0.0.1:8081/avatar/vk";

		public static void Reset()
		{
			SignInAccount = null;
			LoggedIn = false;
		}

		internal static object Call(string method, object[] args)
		{
			switch (method) {
			case "init":
				return null;
			case "startLogin":
				LoggedIn = SignInAccount != null;
				UnitySendMessage((string)args[0], (string)args[1], LoggedIn ? SignInAccount.Id.ToString() : "");
				return null;
			case "isLoggedIn":
				return LoggedIn;
			case "logOut":
				LoggedIn = false;
				return null;
			case "getUSerID":
				return LoggedIn ? SignInAccount.Id.ToString() : "";
			case "startGetUserParams":
				if (!LoggedIn)
					return false;
				UnitySendMessage((string)args[0], (string)args[1], Response(new[] { SignInAccount.Id.ToString() }, (string)args[2]));
				return true;
			case "startGetUsersParams":
				UnitySendMessage((string)args[0], (string)args[1], Response(((string)args[2]).Split(','), (string)args[3]));
				return true;
			}
			throw new Exception("java.lang.NoSuchMethodError: " + method);
		}

		static string Response(string[] ids, string fields)
		{
			var wanted = new HashSet<string>();
			foreach (string f in fields.Split(','))
				wanted.Add(f.Trim());
			var sb = new StringBuilder("{\"response\":[");
			for (int i = 0; i < ids.Length; i++) {
				long id;
				if (!long.TryParse(ids[i].Trim(), out id))
					continue;
				bool own = SignInAccount != null && SignInAccount.Id == id;
				if (sb[sb.Length - 1] == '}')
					sb.Append(',');
				sb.Append("{\"id\":").Append(id);
				if (own && wanted.Contains("first_name"))
					sb.Append(",\"first_name\":").Append(Quote(SignInAccount.FirstName));
				if (own && wanted.Contains("last_name"))
					sb.Append(",\"last_name\":").Append(Quote(SignInAccount.LastName));
				if (wanted.Contains("photo_100"))
					sb.Append(",\"photo_100\":").Append(Quote(PhotoURLPrefix + id + ".png"));
				sb.Append('}');
			}
			return sb.Append("]}").ToString();
		}

		static string Quote(string s)
		{
			return System.Text.Json.JsonSerializer.Serialize(s);
		}

		static void UnitySendMessage(string objectName, string method, string message)
		{
			EngineHost.NextFrame(() => {
				GameObject target = GameObject.Find(objectName);
				if (target != null)
					EngineHost.SendMessage(target, method, message);
			});
		}
	}
}
