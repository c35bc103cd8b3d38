// Stand-in for the Google Play Games sign-in: it answers "not signed in", so the game takes its guest login.
using System;

namespace TalvoVia
{
	public class GPGS
	{
		static GPGS sInstance;

		public static GPGS H
		{
			get
			{
				if (sInstance == null)
				{
					sInstance = new GPGS();
				}
				return sInstance;
			}
		}

		public bool bLogin;

		public void LoginGPGS(Action<bool> callback)
		{
			bLogin = false;
			if (callback != null)
			{
				callback(false);
			}
		}
	}
}
