// Stand-in for the Google Play Games plug-in, written for this project. Signed out unless the caller
// (a test, or the example from an option) has set the account it signs in; Authenticate answers at
// once, as the plug-in does when the account is already known to the device.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		public class Account
		{
			public string Id = "";
			public string Name = "";
			public string ImageUrl = "";
		}

		/// <summary>The account a sign-in signs in; null: the sign-in fails.</summary>
		public static Account SignInAccount;
		public static bool DebugLogEnabled { get; set; }

		static PlayGamesPlatform instance;
		readonly LocalUser user = new LocalUser();

		public static PlayGamesPlatform Instance {
			get {
				if (instance == null)
					instance = new PlayGamesPlatform();
				return instance;
			}
		}

		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}

		public ILocalUser localUser {
			get { return user; }
		}

		public string GetUserImageUrl()
		{
			return user.signedIn != null ? user.signedIn.ImageUrl : null;
		}

		public void SignOut()
		{
			user.signedIn = null;
		}

		/// <summary>Signs out and forgets the account (for a host or a test starting anew).</summary>
		public static void Reset()
		{
			SignInAccount = null;
			if (instance != null)
				instance.user.signedIn = null;
		}

		class LocalUser : ILocalUser
		{
			internal Account signedIn;

			public string id {
				get { return signedIn != null ? signedIn.Id : "0"; }
			}

			public string userName {
				get { return signedIn != null ? signedIn.Name : "Unknown"; }
			}

			public void Authenticate(Action<bool> callback)
			{
				signedIn = SignInAccount;
				callback(signedIn != null);
			}
		}
	}
}
