/*
 * Forwards error and exception log messages to a remote script as GET requests while the component
 * is enabled, tagging each with the platform and bundle version. Requests go out only when
 * internet is reachable and ServerDataTransfer.isOnline agrees; their responses are ignored.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;

public class RemoteLogger : MonoBehaviour
{
	public static RemoteLogger instance;
	public bool LogInEditor;
	public string url = "https://script.google.com/macros/s/YOUR_SCRIPT_ID/exec";
	
	/// <summary>
	/// Keeps ASCII letters and digits, turns spaces into "+", and writes everything else as "%"
	/// plus its char code in lowercase hex. Example: "a b!" becomes "a+b%21"; codes above 255 give
	/// more than two hex digits.
	/// </summary>
	string UrlEncode(string instring)
	{
		StringReader strRdr = new StringReader(instring);
		StringWriter strWtr = new StringWriter();
		int charValue = strRdr.Read();
		while (charValue != -1)
		{
			if (((charValue >= 48) && (charValue <= 57))
			    || ((charValue >= 65) && (charValue <= 90))
			    || ((charValue >= 97) && (charValue <= 122)))
			{
				strWtr.Write((char)charValue);
			}
			else if (charValue == 32)
			{
				strWtr.Write("+");
			}
			else
			{
				strWtr.Write("%{0:x2}", charValue);
			}
			charValue = strRdr.Read();
		}
		return strWtr.ToString();
	}

    IEnumerator WaitForRequest(WWW www)
    {
        yield return www;
    }
	
	public void OnEnable()
	{
		Application.logMessageReceived += HandleLog;
	}
	
	private void OnDisable()
	{
		Application.logMessageReceived -= HandleLog;
	}

	
	private void HandleLog(string logString, string stackTrace, LogType type)
	{
		if((type == LogType.Error || type == LogType.Exception) && Application.internetReachability != NetworkReachability.NotReachable)
		{
			string platformName = Mimenia.SDK.Config.CurrentBundle.platform.ToString();
			if(Mimenia.SDK.Networking.ServerDataTransfer.isOnline)
			{
				// The revision is appended unencoded, and the version pair is wrapped in quote
				// characters.
				string url2 = url + 
							"?l=" + UrlEncode(logString) + 
							"&s=" + UrlEncode(stackTrace) + 
							"&t=" + type +
							"&p=" + UrlEncode(platformName) +
							"&v=\"" + UrlEncode(Mimenia.SDK.Config.CurrentBundle.version) + '.' + Mimenia.SDK.Config.CurrentBundle.revision + '\"';
							
				WWW reg = new WWW(url2);
				StartCoroutine(WaitForRequest(reg));
			}
		}
	}
}
