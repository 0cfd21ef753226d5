/*
 * Counts app launches and offers a rate-the-app prompt every 20th launch. Initialize must run
 * first: it resolves the configuration manager from the Autofac container and adds one to the
 * stored launch count. LaunchStore opens the app's store page and falls back to a web address when
 * no activity handles the market link.
 */
using Android.Content;
using Android.Net;
using Autofac;
using Foundation.Core.BusinessLayer.Configuration;
using Foundation.Core.BusinessLayer.DBManager;
using Foundation.Core.BusinessLayer.Manager;
using System;

namespace Foundation.Droid.ApplicationLayer.Manager
{
	public class RateTheAppManager : IRateTheAppManager
	{
		private const int MaxCount = 20;
		private const string _playStoreAddress = "market://details?id=";
		private const string _hardCodedPlayStoreAddress = "http://play.google.com/store/apps/details?id=";
		IFoundationConfigurationManager _configurationManager;
		IPromptManager _promptManager;

		public void Initialize()
		{
			ResolveContainerObjects();
			_configurationManager.AppLaunchCount = _configurationManager.AppLaunchCount + 1;
		}

		public object ShowRateTheAppAlert(object screenReference)
		{
			// The launch count must be a multiple of 20, so a count of 40 prompts and 41 does not.
			// The prompt manager must also still be unresolved, so one instance prompts at most
			// once. The return value is always null.
			if (screenReference != null && _configurationManager.RateTheAppState == EnumRateTheAppState.None &&
				_configurationManager.AppLaunchCount % MaxCount == 0 && _promptManager == null)
			{
				ResolveContainerObjects(true);
				_promptManager.InvokeRateTheAppPrompt(screenReference);
			}
			return null;
		}

		public void LaunchStore(object screenReference)
		{
			Context context = (Context)screenReference;
			Android.Net.Uri uri = Android.Net.Uri.Parse(_playStoreAddress + context.PackageName);
			Intent intent = new Intent(Intent.ActionView, uri);
			intent.AddFlags(ActivityFlags.NoHistory | ActivityFlags.ClearWhenTaskReset | ActivityFlags.MultipleTask);
			try
			{
				context.StartActivity(intent);
			}
			catch (ActivityNotFoundException e)
			{
				Console.WriteLine("ActivityNotFoundException in LaunchMarket" + e.Message);
				// Reached only when no installed activity handles the market: scheme.
				context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(_hardCodedPlayStoreAddress + context.PackageName)));
			}
		}

		/// <summary>
		/// Opens a fresh lifetime scope on each call. The prompt manager is resolved only when
		/// asked for, which is what keeps it null until the first prompt.
		/// </summary>
		private void ResolveContainerObjects(bool processPromptManager = false)
		{
			using (ILifetimeScope scope = AutofacContainer.IoCContainer.BeginLifetimeScope())
			{
				_configurationManager = scope.Resolve<IFoundationConfigurationManager>();
				if (processPromptManager)
				{
					_promptManager = scope.Resolve<IPromptManager>();
				}
			}
		}
	}
}
