using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Foundation.Core.BusinessLayer.Configuration;
using Foundation.Core.BusinessLayer.Logger;
using Foundation.Core.BusinessLayer.Manager;
using System.IO;

namespace Foundation.Droid.ApplicationLayer.Manager
{
	/// <summary>
	/// Keeps one pairing id per brand and ear as "Brand_SharedPairingId_Side=value" lines in a text
	/// file in public external storage.
	/// </summary>
	public class SharedPairingChannel : ISharedPairingChannel
	{
		#region Fields

		private const string SharedFolderName = "Taltalin";
		private const string DictionaryKeyPrefix = "_SharedPairingId_";
		private const string SharedFileName = "Settings.txt";
		private const string LogTag = "Error";
		private readonly ILogger _logger;
		private string _filePath;

		#endregion

		#region Constructors

		public SharedPairingChannel(ILogger logger)
		{
			_logger = logger;
			_filePath = Android.OS.Environment.GetExternalStoragePublicDirectory(SharedFolderName) + "/" + SharedFileName;
		}

		#endregion

		#region ISharedPairingChannel Members

		/// <summary>
		/// Checks to see if the defined file contains the pairing id
		/// </summary>
		/// <param name="hiSide"></param>
		/// <returns>Returns true if the pairing id is exist in the defined file else false</returns>
		public bool IsPairingIdExists(EnumEarSide hiSide)
		{
			bool isIdExist = false;
			// Null when the file is missing, unreadable or empty, and all of these count as "no
			// id".
			Dictionary<string, string> dict = ParseFileContent();
			if (dict != null && dict.Count > 0)
			{
				if (dict.ContainsKey(GetAppBrandString() + DictionaryKeyPrefix + Enum.GetName(typeof(EnumEarSide), hiSide)))
				{
					isIdExist = true;
				}
			}
			return isIdExist;
		}

		/// <summary>
		/// Checks to see if the saved pairingId (from the sharedfile) is different from the one passed
		/// </summary>
		/// <param name="pairingId"></param>
		/// <param name="hiSide"></param>
		/// <returns>Returns true if the saved pairingId (from sharedfile) is different from the one passed</returns>
		public bool IsPairingIdChanged(byte pairingId, EnumEarSide hiSide)
		{
			// A missing entry reads as 0, so passing 0 when nothing is saved reports no change.
			var pId = GetPairingId(hiSide);
			if (pairingId != pId)
			{
				return true;
			}
			return false;
		}

		public byte GetPairingId(EnumEarSide hiSide)
		{
			Dictionary<string, string> dict = ParseFileContent();
			byte pId = 0;
			if (dict != null && dict.Count > 0)
			{
				try
				{
					if (dict.ContainsKey(GetAppBrandString() + DictionaryKeyPrefix + Enum.GetName(typeof(EnumEarSide), hiSide)))
					{
						// A stored value outside 0 to 255, or one that is not a number, makes
						// Convert.ToByte throw; the id then reads as 0.
						pId = Convert.ToByte(dict[GetAppBrandString() + DictionaryKeyPrefix + Enum.GetName(typeof(EnumEarSide), hiSide)]);
					}
				}
				catch (Exception ex) when (ex is FormatException || ex is OverflowException)
				{
					_logger.Log(LogTag, "Convert.ToByte : " + ex.Message);
				}
			}
			return pId;
		}


		public void SavePairingId(int pairingNumber, EnumEarSide hiSide)
		{
			Dictionary<string, string> dict = ParseFileContent() ?? new Dictionary<string, string>();
			// Remove then Add replaces the entry, since Add alone throws when the key already
			// exists.
			dict.Remove(GetAppBrandString() + DictionaryKeyPrefix + Enum.GetName(typeof(EnumEarSide), hiSide));
			dict.Add(GetAppBrandString() + DictionaryKeyPrefix + Enum.GetName(typeof(EnumEarSide), hiSide), pairingNumber.ToString());
			// The id is only written when the directory can be made; otherwise the change is
			// silently dropped.
			if (CreateExternalStorageDirectory())
			{
				WriteToFile(dict);
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Overwrites the entire dictionary to File
		/// </summary>
		/// <param name="dict"></param>
		private void WriteToFile(Dictionary<string, string> dict)
		{
			// WriteAllLines already overwrites the file, so this clear makes no difference to what
			// is finally stored.
			ClearFileContents();
			string[] linesToWrite = dict.Select(kvp => kvp.Key + "=" + kvp.Value).ToArray();
			System.IO.File.WriteAllLines(_filePath, linesToWrite);
		}

		/// <summary>
		/// Opens the File in readonly mode
		/// </summary>
		/// <returns>Each Line as array</returns>
		private string[] ReadFile()
		{
			string[] linesFromFile = null;
			try
			{
				if (FileExists())
				{
					linesFromFile = System.IO.File.ReadAllLines(_filePath);
				}
			}
			catch (Exception e)
			{
				_logger.Log(LogTag, "External Storage : Error writing " + _filePath + e.Message);
			}
			return linesFromFile;
		}

		/// <summary>
		/// Clears the file.
		/// </summary>
		private bool ClearFileContents()
		{
			bool result = true;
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

		/// <summary>
		/// Returns true or false , depends on the presence of file
		/// </summary>
		private bool FileExists()
		{
			return System.IO.File.Exists(_filePath);
		}

		/// <summary>
		/// Parses the entire file contents to Dictionary
		/// </summary>
		private Dictionary<string, string> ParseFileContent()
		{
			Dictionary<string, string> dict = null;
			string[] lines = ReadFile();
			if (lines != null && lines.Length > 0)
			{
				// Each line must hold an '='; a line without one throws on s[1], and a repeated
				// key throws in ToDictionary. Text after a second '=' is dropped.
				dict = lines.Select(l => l.Split('=')).ToDictionary(s => s[0], s => s[1]);
			}
			return dict;
		}

		/// <summary>
		/// Creates the shared directory in the external storage and sets the file path
		/// </summary>
		/// <returns>true if the directory was created or already exists</returns>
		private bool CreateExternalStorageDirectory()
		{
			var result = true;

			var directory = Android.OS.Environment.GetExternalStoragePublicDirectory(SharedFolderName);
			try
			{
				if (!directory.Exists())
				{
					result = directory.Mkdirs();
				}
				var file = new Java.IO.File(directory, SharedFileName);
				// The path is reset to the same folder and file name that the constructor built.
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
		/// Brand to differentiate keys in file 
		/// </summary>
		private string GetAppBrandString()
		{
			// The brand prefix lets several brands share one file without overwriting each other's
			// ids.
			return AppData.ApplicationBrand.ToString();
		}

		#endregion
	}
}
