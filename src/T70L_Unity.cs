using UnityEngine;

public static class T70L_Unity
{
	/// <summary>
	/// The folder that a platform's asset bundles are built into.
	/// </summary>
	public static string PlatformName
	{
		get
		{
			switch (Application.platform)
			{
				case RuntimePlatform.Android:
					return "Android";
				case RuntimePlatform.IPhonePlayer:
					return "iOS";
				case RuntimePlatform.WebGLPlayer:
					return "WebGL";
				case RuntimePlatform.OSXPlayer:
					return "OSX";
				case RuntimePlatform.WindowsPlayer:
					return "Windows";
				default:
					return "Linux";
			}
		}
	}
}
