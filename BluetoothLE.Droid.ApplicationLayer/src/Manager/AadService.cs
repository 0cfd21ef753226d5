/*
 * Receives the activity-recognition updates that AadManager requests, on the IntentService worker
 * thread. Each intent's most probable activity is mapped to an EnumActivityType, stored as the
 * manager's CurrentActivity, logged, and passed to RunAad. Dependencies are resolved once in
 * OnCreate from the Autofac container.
 */
using System;
using Android.App;
using Android.Content;
using Android.Gms.Location;
using Android.Util;
using Autofac;
using BluetoothLE.Core.BusinessLayer.Manager;
using Foundation.Core.BusinessLayer.Commands;
using Foundation.Core.BusinessLayer.Configuration;
using Foundation.Core.BusinessLayer.Logger;




namespace BluetoothLE.Droid.ApplicationLayer.Manager
{
    [Service(Exported = false)]
    public class AadService : IntentService
    {
        private const string Tag = "AadService";

        private IAadManager _aadManager;

        private ILogger _logger;

        public AadService() : base("AadService")
        {
        }

        public override void OnCreate()
        {

            base.OnCreate();

            ResolveContainerObjects();

        }



        private void ResolveContainerObjects()

        {

            // Null-conditional access allows for a container that is not built yet. In that case
            // both fields stay null and OnHandleIntent ignores every intent.
            using (ILifetimeScope lifetime = AutofacContainer.IoCContainer?.BeginLifetimeScope())

            {

                _aadManager = lifetime?.Resolve<IAadManager>();

                _logger = lifetime?.Resolve<ILogger>();

            }

        }



        protected override void OnHandleIntent(Intent intent)
        {

            if (_aadManager == null)

            {

                return;

            }



            ActivityRecognitionResult result = ActivityRecognitionResult.ExtractResult(intent);

            DetectedActivity detectedActivity = result.MostProbableActivity;

            EnumActivityType activity = _aadManager.GetActivity(detectedActivity.Type);


            // Must be set before RunAad, which sends CurrentActivity.
            _aadManager.CurrentActivity = activity;



            _logger?.File(Tag, "Activity Detected : EnumActivity type = " + activity + " android activity type = " + detectedActivity.Type);

            _aadManager.RunAad(false);



        }

    }
}
