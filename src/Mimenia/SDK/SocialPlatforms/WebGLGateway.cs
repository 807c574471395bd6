namespace Mimenia.SDK.SocialPlatforms
{
	/// <summary>
	/// Bridge to the page's JavaScript in a browser build. This build runs in no browser, so there
	/// is no page to send the message to.
	/// </summary>
	public static class WebGLGateway
	{
		public static void SendMsg(string pMsg, string pEvent)
		{
		}
	}
}
