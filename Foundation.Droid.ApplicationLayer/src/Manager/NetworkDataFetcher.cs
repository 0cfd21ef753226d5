/*
 * Downloads a URI's body as a string with WebClient. On any failure it writes a message and the
 * stack trace to the file log and returns null, so callers must check for null.
 */
using System;
using System.IO;
using System.Net;
using Foundation.Core.BusinessLayer.Logger;
using Foundation.Core.BusinessLayer.Manager;

namespace Foundation.Droid.ApplicationLayer.Manager
{
	public class NetworkDataFetcher : INetworkDataFetcher
	{
		#region Properties

		private const string LogTag = "NetworkDataFetcher";
		private readonly ILogger _logger;

		#endregion

		#region Constructor

		public NetworkDataFetcher(ILogger logger)
		{
			_logger = logger;
		}

		#endregion

		#region Methods

		public string Retrieve(Uri uri)
		{
			try
			{
				using var client = new WebClient();
				return client.DownloadString(uri);
			}
			catch (Exception ex)
			{
				_logger.File(LogTag, "Webservice call to get the app version failed");
				_logger.File(LogTag, ex.StackTrace);
				// Null here stands for every failure, whether network or parsing.
				return null;
			}
		}

		#endregion
	}
}
