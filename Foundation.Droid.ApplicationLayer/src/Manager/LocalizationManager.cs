/*
 * Builds a table from locale code to EnumLanguage, chosen by the application name and brand in
 * AppData, and uses it both ways. InitLanguage and UpdateLanguage look up the code for a language,
 * set it as the Android resource configuration locale and store the language in the configuration
 * manager. GetLanguage and GetLanguageCode do the plain lookups. The table is built once, in the
 * constructor, so it reflects AppData at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Foundation.Core.BusinessLayer.Configuration;
using Foundation.Core.BusinessLayer.DBManager;
using Foundation.Core.BusinessLayer.Logger;
using Foundation.Core.BusinessLayer.Manager;
using Java.Util;

namespace Foundation.Droid.ApplicationLayer.Manager
{
	public class LocalizationManager : ILocalizationManager
	{
		private readonly IFoundationConfigurationManager _configurationManager;
		private readonly ILogger _logger;
		/// <summary>
		/// Each table holds distinct language values, so a reverse lookup by language finds at most
		/// one code.
		/// </summary>
		private Dictionary<string, EnumLanguage> _supportedLanguages;

		public LocalizationManager(ILogger logger, IFoundationConfigurationManager configurationManager)
		{
			_supportedLanguages = GetSupportedLanguages();
			_configurationManager = configurationManager;
			_logger = logger;
		}

		Dictionary<string, EnumLanguage> ILocalizationManager.SupportedLanguages
		{
			get { return _supportedLanguages; }
		}
		/// <summary>
		/// Get the phone's locale, which should already be persistent and stor it in app settings, To be called in phone side
		/// When initializing the app. 
		/// </summary>
		public void InitLanguage(EnumLanguage initLanguage = EnumLanguage.English)
		{
			try
			{
				// When English (0) is passed, the device locale is used instead.
				var language = initLanguage == EnumLanguage.English ? GetLanguage(((Context)AppData.Context).Resources.Configuration.Locale.Language) : initLanguage;
				// Reverse lookup: the first code whose value equals the language, or null when the
				// language is not in the table. For example, Chinese_Traditional gives "zh_TW".
				var defaultLanguage = (from x in _supportedLanguages where x.Value.Equals(language) select x.Key).FirstOrDefault();
				// Traditional Chinese needs its country part, as in UpdateLanguage.
				((Context)AppData.Context).Resources.Configuration.Locale = "zh_TW".Equals(defaultLanguage, StringComparison.OrdinalIgnoreCase) ? Locale.Taiwan : new Locale(defaultLanguage);
					
				_configurationManager.Language = language;
				_configurationManager.IsLanguageInitialized = true;
			}

			catch (Exception e)
			{
				// Any failure, such as a missing context, lands here. IsLanguageInitialized then
				// stays unset, and only Language gets a fallback.
				_logger.Log("Android InitLocalization Failed. English is set as default language", e.StackTrace);
				if (EnumApplication.SpeechDemo == _configurationManager.AppName)
				{
					_configurationManager.Language = EnumLanguage.Chinese;
				}
				else
				{
					_configurationManager.Language = EnumLanguage.English;
				}
			}
		}

		/// <summary>
		/// A language that is not in the table leaves the locale, the resources and the stored
		/// Language unchanged.
		/// </summary>
		public void UpdateLanguage(EnumLanguage enumLanguage, Object context = null)
		{
			var configuration = ((Context)AppData.Context).Resources.Configuration;
			var locale = (from x in _supportedLanguages where x.Value.Equals(enumLanguage) select x.Key).FirstOrDefault();
			if (!string.IsNullOrEmpty(locale))
			{
				// Locale(string) takes only a language part, so the Traditional Chinese code is
				// mapped to Locale.Taiwan to supply its country.
				if (locale.Equals("zh_tw") || locale.Equals("zh_TW"))
				{
					configuration.Locale = Locale.Taiwan;
				}
				else
				{
					configuration.Locale = new Locale(locale);
				}
				// The context is bound at run time, so any object with
				// Resources.UpdateConfiguration works. A non-null object without that member
				// throws at run time.
				dynamic ctx = context;
				if (ctx != null)
				{
					ctx.Resources.UpdateConfiguration(configuration, null);

				}
				((Context)AppData.Context).Resources.UpdateConfiguration(configuration, null);
				_configurationManager.Language = enumLanguage;
			}

		}
		/// <summary>
		/// Unknown codes fall back to English. Under SoundWorld with the Zentario brand the table
		/// holds only "en", so "de" gives English there, while under SetAllLanguages it gives
		/// German.
		/// </summary>
		public EnumLanguage GetLanguage(string locale)
		{
			var language = EnumLanguage.English;
			if (_supportedLanguages.ContainsKey(locale))
			{
				_supportedLanguages.TryGetValue(locale, out language);
			}
			return language;
		}

		public string Localize(string key)
		{
			return string.Empty;
		}

		/// <summary>
		/// Returns null when the language is not in the current table.
		/// </summary>
		public string GetLanguageCode(EnumLanguage enumLanguage)
		{
			return (from x in _supportedLanguages where x.Value.Equals(enumLanguage) select x.Key).FirstOrDefault();
		}

		/// <summary>
		/// Sets the field as well as returning it. Other SoundWorld brands and Dalratia get the
		/// full list, ResortWireless gets 8 codes and SpeechDemo gets 3.
		/// </summary>
		public Dictionary<string, EnumLanguage> GetSupportedLanguages()
		{
			if (AppData.ApplicationName == EnumApplication.SoundWorld)
			{
				if (AppData.ApplicationBrand == EnumBrand.Zentario)
				{
					_supportedLanguages = new Dictionary<string, EnumLanguage>
					{
						{"en", EnumLanguage.English}
					};
				}
				else
				{
					SetAllLanguages();
				}
			}
			else if (AppData.ApplicationName == EnumApplication.ResortWireless)
			{
				_supportedLanguages = new Dictionary<string, EnumLanguage>
				{
					{"en", EnumLanguage.English},
					{"fr", EnumLanguage.French},
					{"es", EnumLanguage.Spanish},
					{"hi", EnumLanguage.Hindi},
					{"zh", EnumLanguage.Chinese},
					{"zh_TW", EnumLanguage.Chinese_Traditional},
					{"ja", EnumLanguage.Japanese},
					{"ru", EnumLanguage.Russian}
				};
			}
			else if (AppData.ApplicationName == EnumApplication.SpeechDemo)
			{
				_supportedLanguages = new Dictionary<string, EnumLanguage>
				{
					{"zh", EnumLanguage.Chinese},
					{"en", EnumLanguage.English},
					{"hi", EnumLanguage.Hindi}
				};
			}
			else if (AppData.ApplicationName == EnumApplication.Dalratia)
			{
				SetAllLanguages();
			}
			return _supportedLanguages;
		}

		/// <summary>
		/// Replaces the table with all 21 supported codes.
		/// </summary>
		private void SetAllLanguages()
		{
			_supportedLanguages = new Dictionary<string, EnumLanguage>
					{
						{"en", EnumLanguage.English},
						{"de", EnumLanguage.German},
						{"zh", EnumLanguage.Chinese},
						{"zh_TW", EnumLanguage.Chinese_Traditional},
						{"ja", EnumLanguage.Japanese},
						{"nl", EnumLanguage.Dutch},
						{"it", EnumLanguage.Italian},
						{"es", EnumLanguage.Spanish},
						{"fr", EnumLanguage.French},
						{"nb", EnumLanguage.Norwegian},
						{"tr", EnumLanguage.Turkish},
						{"cs", EnumLanguage.Czech},
						{"pl", EnumLanguage.Polish},
						{"pt", EnumLanguage.Portuguese},
						{"da", EnumLanguage.Danish},
						{"sv", EnumLanguage.Swedish},
						{"ru", EnumLanguage.Russian},
						{"ko", EnumLanguage.Korean},
						{"hu", EnumLanguage.Hungarian},
						{"fi", EnumLanguage.Finnish},
						{"th", EnumLanguage.Thai}
					};
		}
	}
}
