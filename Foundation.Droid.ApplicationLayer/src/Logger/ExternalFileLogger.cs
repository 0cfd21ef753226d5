using System;
using System.IO;
using Android.OS;
using Foundation.Core.BusinessLayer.Logger;

namespace Foundation.Droid.ApplicationLayer.Logger
{
	/// <summary>
	/// This is used for logging the network polling reconnection logs into files saved to the external
	/// directory- the best directory to save no-disposable huge amount of files rather than LazyDroid/Documents directory.
	/// To access these files : connect the emulator to windows file explorer-> device-> internal storage-> android->data->LazyDroid->files->PollingLogs.txt
	/// </summary>
	public class ExternalFileLogger : IExternalFileLogger
	{
		#region Fields
		/// <summary>
		/// The counter starts at zero for each instance, so a new instance writes PollingLogs1.txt
		/// again and appends to what is already there.
		/// </summary>
		private int count = 0;
		private const string LogTag = "Android Polling";
		private readonly ILogger _logger;
		private const string SharedFolderName = "PollingReconnection";
		private string _filePath;
		private string _sharedFileName = "PollingLogs.txt";

		#endregion

		#region Constructor

		public ExternalFileLogger(ILogger logger)
		{
			_logger = logger;
		}

		#endregion

		#region IExternalFileLogger

		/// <summary>
		/// For Each Launch create New Logfile, in external dir so no need to delete the files
		/// </summary>
		/// <returns></returns>
		public bool CreateExternalStorageDirectory()
		{
			count++;
			// Every call moves output to a new numbered file, e.g. the second call gives
			// PollingLogs2.txt.
			_sharedFileName = "PollingLogs" + count + ".txt";
			_filePath = Android.OS.Environment.GetExternalStoragePublicDirectory(SharedFolderName) + "/" + _sharedFileName;
			var result = true;
			var directory = Android.OS.Environment.GetExternalStoragePublicDirectory(SharedFolderName);
			try
			{
				if (!directory.Exists())
				{
					result = directory.Mkdirs();
				}
				var file = new Java.IO.File(directory, _sharedFileName);
				_filePath = file.AbsolutePath;
			}

			catch (IOException e)
			{
				result = false;
				_logger.Log(LogTag, "External Storage : Unable to create " + directory + e.Message);
			}
			return result;
		}

		/// <summary>
		/// Appends a time-stamped line to the log file
		/// </summary>
		/// <param name="line"></param>
		public void WriteToFile(string line)
		{
			// The 12-hour "hh" format has no AM/PM marker, so 01.00.00 and 13.00.00 look the same.
			string lineToWrite = DateTime.Now.ToString("hh.mm.ss") + " : " + line;
			string[] lines = { lineToWrite };
			_logger.File(LogTag, lineToWrite);
			// CreateExternalStorageDirectory must have run first; until then _filePath is null and
			// this call throws.
			System.IO.File.AppendAllLines(_filePath, lines);
		}

		/// <summary>
		/// Clears the file.
		/// </summary>
		public bool ClearFileContent()
		{
			var result = true;
			try
			{
				System.IO.File.WriteAllText(_filePath, string.Empty);

			}
			catch (Exception e)
			{
				result = false;
				_logger.Log(LogTag, "External Storage : Error clearing " + _filePath + e.Message);
			}
			return result;
		}
		#endregion
	}
}
