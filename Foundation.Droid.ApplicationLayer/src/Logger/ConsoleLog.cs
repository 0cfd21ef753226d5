/*
 * Writes tag-prefixed lines to the console, but only after InitializeLogger has set the shared
 * alpha-build flag to true.
 */
using System;
using Foundation.Core.BusinessLayer.Configuration;
using Foundation.Core.BusinessLayer.Logger;

namespace Foundation.Droid.ApplicationLayer.Logger
{
	public class ConsoleLog : IConsoleLog
	{
		public void InitializeLogger(bool isAlphaBuild)
		{
			AppData.IsAlphaBuild = isAlphaBuild;
		}

		public void Log(string logTag, string logMessage)
		{
			if (AppData.IsAlphaBuild)
			{
				string log = AppData.ApplicationName + " : " + logTag + " : " + logMessage;
				Console.WriteLine(log);
			}
		}
	}
}
