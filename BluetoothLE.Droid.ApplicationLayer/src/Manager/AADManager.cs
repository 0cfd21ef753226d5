/*
 * Drives automatic activity detection: it subscribes AadService to Google activity-recognition
 * updates and turns the detected activity into AutoAdjustSensitivity commands. The constructor
 * hooks the client manager's connection events, so a connection that finishes later adds or
 * removes the updates according to IsAadEnabled. AadService stores each detected activity in
 * CurrentActivity and calls RunAad, which sends a command on a program change or on an activity
 * change in a simple or advanced program. SendAadCommandPeriodically resends after at least 29
 * seconds, and _lastKnownTimeStamp and _previousActivity carry the state between calls.
 */
using System;
using Android.App;
using Android.Content;
using Android.Gms.Location;
using Android.OS;
using Android.Util;
using Autofac;
using BluetoothLE.Core.BusinessLayer.Communication;
using BluetoothLE.Core.BusinessLayer.DataStructures.ActiveProgramInfo;
using BluetoothLE.Core.BusinessLayer.Manager;
using BluetoothLE.Core.BusinessLayer.Utilities;
using Foundation.Core.BusinessLayer.Commands;
using Foundation.Core.BusinessLayer.Configuration;
using Foundation.Core.BusinessLayer.DataStructures;
using Foundation.Core.BusinessLayer.DBManager;
using Foundation.Core.BusinessLayer.Logger;
using ICommandProcessor = Foundation.Core.BusinessLayer.CommandProcessor.ICommandProcessor;


namespace BluetoothLE.Droid.ApplicationLayer.Manager
{

    public class AadManager : IAadManager
    {

        private const string LogTag = "AadManager";



        private const int IntervalInSeconds = 30;



        private readonly IActiveProgramInfoManager _activeProgramInfoManager;

        private readonly ICommandProcessor _commandProcessor;

        private readonly IConfigFileManager _configFileManager;

        private readonly IFoundationConfigurationManager _configurationManager;

        private readonly GoogleApiClientManager _googleApiClientManager;

        private readonly ILogger _logger;

        private readonly IProgramManager _programManager;



        /// <summary>
        /// Time the last command was sent. It starts at construction, so the first timed resend
        /// waits at least 29 seconds from then.
        /// </summary>
        private DateTime _lastKnownTimeStamp = DateTime.Now;



        /// <summary>
        /// Activity last recorded by IsPeriodicCommandSendRequired, the only place that updates it.
        /// It starts at the enum's default value.
        /// </summary>
        private EnumActivityType _previousActivity;



        private BleUtilities _bleUtitlities;



        private Context _appDataContext;



        /// <summary>
        /// CurrentActivity is set to NotMoving and BleUtilities is resolved before the connection
        /// events are subscribed. Nothing here connects the client; StartAad does that.
        /// </summary>
        public AadManager(IFoundationConfigurationManager configurationManager, IConfigFileManager configFileManager, ICommandProcessor commandProcessor, ILogger logger, GoogleApiClientManager googleApiClientManager, IProgramManager programManager, IActiveProgramInfoManager activeProgramInfoManager)
        {
            _configurationManager = configurationManager;

            _configFileManager = configFileManager;

            _logger = logger;

            _commandProcessor = commandProcessor;

            _googleApiClientManager = googleApiClientManager;

            _programManager = programManager;

            _activeProgramInfoManager = activeProgramInfoManager;

            _appDataContext = AppData.Context;

            Initialize();

            ResolveContainerObjects();

            RegisterCallBacks();

        }

        public event EventHandler<EnumActivityType> ActivityTypeChanged;



        /// <summary>
        /// Builds a new Intent on each read. Request code 0 and the same AadService component make
        /// every read match one system pending intent, which is how RemoveUpdatesforAad cancels
        /// what AddUpdatesforAad registered.
        /// </summary>
        private PendingIntent ActivityDetectionPendingIntent
        {
            get
            {
                var intent = new Intent(_appDataContext, typeof(AadService));

                return PendingIntent.GetService(_appDataContext, 0, intent, PendingIntentFlags.UpdateCurrent);
            }
        }



        public bool IsLocationAuthorized { get; set; }

        public bool IsMotionActivityAuthorized { get; set; }

        public EnumActivityType CurrentActivity { get; set; }



        private void RegisterCallBacks()
        {
            _googleApiClientManager.ClientConnected += OnGoogleApiClientConnected;

            _googleApiClientManager.ClientConnectionSuspended += OnGoogleApiClientConnectionSuspended;

            _googleApiClientManager.ClientConnectionFailed += OnGoogleApiClientConnectionFailed;

        }



        /// <summary>
        /// Asks for an activity report about every 1000 ms, delivered to AadService through the
        /// pending intent. GetApiClient builds the client if none exists.
        /// </summary>
        private async void AddUpdatesforAad()

        {
            var result = await Android.Gms.Location.ActivityRecognition.ActivityRecognitionApi.RequestActivityUpdatesAsync(_googleApiClientManager.GetApiClient(), 1000, ActivityDetectionPendingIntent);

            HandleUpdatesStatus(result);

        }



        /// <summary>
        /// Uses the same pending intent to unsubscribe, and HandleRemovalStatus then decides
        /// whether the client is disconnected.
        /// </summary>
        private async void RemoveUpdatesforAad()

        {
            var result = await Android.Gms.Location.ActivityRecognition.ActivityRecognitionApi.RemoveActivityUpdatesAsync(_googleApiClientManager.GetApiClient(), ActivityDetectionPendingIntent);

            HandleRemovalStatus(result);

        }



        /// <summary>
        /// Turning IsAadEnabled off on failure makes IsAadAllowed false, so StartAad and RunAad do
        /// nothing until the flag is enabled again.
        /// </summary>
        private void HandleUpdatesStatus(Android.Gms.Common.Apis.Statuses status)

        {
            if (!status.IsSuccess)
            {
                Log.Error(LogTag, "Error adding activity detection: " + status.StatusMessage);

                _configurationManager.IsAadEnabled = false;

            }

        }



        /// <summary>
        /// On failure the client stays connected and IsAadEnabled is set back to true, because the
        /// updates are still registered. Only a successful removal disconnects the client.
        /// </summary>
        private void HandleRemovalStatus(Android.Gms.Common.Apis.Statuses status)

        {
            if (!status.IsSuccess)
            {
                Log.Error(LogTag, "Error removing activity detection: " + status.StatusMessage);
                _configurationManager.IsAadEnabled = true;
                return;
            }

            _googleApiClientManager.DisconnectApiClient();

        }



        private void OnGoogleApiClientConnectionFailed(object sender, EventArgs e)

        {



        }



        private void OnGoogleApiClientConnectionSuspended(object sender, EventArgs e)

        {



        }



        /// <summary>
        /// Runs when a connection started by StartAad completes. IsAadEnabled is read at that
        /// moment, so if it was switched off in the meantime, the updates are removed and the
        /// client is disconnected instead.
        /// </summary>
        private void OnGoogleApiClientConnected(object sender, EventArgs e)

        {
            if (_configurationManager.IsAadEnabled)
            {
                AddUpdatesforAad();
                return;

            }
            RemoveUpdatesforAad();

        }



        /// <summary>
        /// True only when a config file exists, the device runs Lollipop (API 21) or later, and the
        /// file's Aad flag is set.
        /// </summary>
        public bool IsAadAvailable()
        {
            ConfigFile configFile = _configFileManager.GetConfigFile();

            if (configFile != null && Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop && configFile.Aad)
            {

                return true;
            }

            return false;
        }



        /// <summary>
        /// StartAad and RunAad check this first. It also needs IsAadEnabled on and the app in
        /// BinaryUser mode.
        /// </summary>
        public bool IsAadAllowed()
        {

            return IsAadAvailable() && _configurationManager.IsAadEnabled && EnumAppMode.BinaryUser == _configurationManager.AppMode;

        }



        public void Initialize()

        {
            CurrentActivity = EnumActivityType.NotMoving;

        }



        /// <summary>
        /// A connected client gets updates at once. Otherwise ConnectApiClient is called on the
        /// client that GetApiClient just built or returned, and OnGoogleApiClientConnected adds the
        /// updates when the connection completes.
        /// </summary>
        public void StartAad()

        {
            if (IsAadAllowed())
            {
                var client = _googleApiClientManager.GetApiClient();
                if (client != null && client.IsConnected)
                {
                    AddUpdatesforAad();
                    return;
                }
                _googleApiClientManager.ConnectApiClient();


            }

        }



        /// <summary>
        /// IsApiClientBuilt is checked first so GetApiClient does not build a client only to stop
        /// it. A client that is not connected is left alone, and nothing is removed.
        /// </summary>
        public void StopAad()

        {
            if (_googleApiClientManager.IsApiClientBuilt() && _googleApiClientManager.GetApiClient().IsConnected)
            {

                RemoveUpdatesforAad();



            }

        }



        /// <summary>
        /// A program change sends CurrentActivity at once, without updating _previousActivity.
        /// Otherwise a command goes out only on an activity change. Example: in a simple program,
        /// with NotMoving recorded, a Moving report sends once and a second Moving report sends
        /// nothing.
        /// </summary>
        public void RunAad(bool isProgramChanged = false)
        {
            if (IsAadAllowed())
            {
                if (isProgramChanged)
                {

                    SendAadCommand(CurrentActivity);
                }
                else
                {

                    if (IsPeriodicCommandSendRequired())
                    {
                        SendAadCommand(CurrentActivity);
                    }
                }

            }

        }



        /// <summary>
        /// detectedActivity.Type arrives boxed and is unboxed to int here. Google's codes collapse
        /// to five values: in vehicle to Car, bicycle to Bike, running, on foot and walking to
        /// Moving, still and tilting to NotMoving, and unknown or any other code to Invalid.
        /// </summary>
        public EnumActivityType GetActivity(object activityType)
        {

            switch ((int)activityType)

            {

                case DetectedActivity.InVehicle:

                    return EnumActivityType.Car;



                case DetectedActivity.OnBicycle:

                    return EnumActivityType.Bike;



                case DetectedActivity.Running:

                case DetectedActivity.OnFoot:

                case DetectedActivity.Walking:

                    return EnumActivityType.Moving;



                case DetectedActivity.Still:

                case DetectedActivity.Tilting:

                    return EnumActivityType.NotMoving;



                case DetectedActivity.Unknown:

                    return EnumActivityType.Invalid;

                default:

                    return EnumActivityType.Invalid;

            }

        }



        /// <summary>
        /// Any value outside the five members also reads Invalid.
        /// </summary>
        public string GetActivityName(EnumActivityType activityType)
        {

            switch (activityType)

            {

                case EnumActivityType.Car:

                    return "Car";



                case EnumActivityType.Bike:

                    return "Bike";



                case EnumActivityType.Moving:

                    return "Moving";



                case EnumActivityType.NotMoving:

                    return "NotMoving";



                case EnumActivityType.Invalid:

                    return "Invalid";

                default:

                    return "Invalid";

            }



        }



        /// <summary>
        /// The activity's enum value travels as the command's one-byte payload in DataCollection
        /// mode. Stamping the time afterwards restarts the 29-second wait of
        /// SendAadCommandPeriodically. This method itself does not check IsAadAllowed.
        /// </summary>
        public void SendAadCommand(EnumActivityType activityType)
        {
            _commandProcessor.Process(new Command(EnumCommand.AutoAdjustSensitivity, (byte)activityType, EnumAppMode.DataCollection));

            _lastKnownTimeStamp = DateTime.Now;

            _logger.File(LogTag, "Firing AAD commad : " + GetActivityName(activityType));

        }



        /// <summary>
        /// True only in a simple or advanced program, and only when CurrentActivity differs from
        /// the last one recorded. The new activity is recorded as a side effect, so an immediate
        /// second call returns false. Changes seen in other programs are not recorded.
        /// </summary>
        private bool IsPeriodicCommandSendRequired()
        {
            Program currentProgram = GetCurrentProgramFromActiveProgramInfo();

            if ((int)EnumProgramMode.SimpleProgram == currentProgram.ProgramNameLabel || (int)EnumProgramMode.AdvancedProgram == currentProgram.ProgramNameLabel)
            {
                if (_previousActivity != CurrentActivity)
                {
                    _previousActivity = CurrentActivity;

                    return true;
                }
            }

            return false;

        }



        /// <summary>
        /// Chooses the program AAD is judged by. With one side paired, that side's entry gives the
        /// program number, or 0 if it has none. With both sides paired, a simple or advanced
        /// program on the right wins, then one on the left, then the right side's program of any
        /// kind. If none of these applies, program 0 is looked up. Example: with the left side in a
        /// simple program and the right in another kind, the right check fails and the left program
        /// is returned.
        /// </summary>
        private Program GetCurrentProgramFromActiveProgramInfo()

        {
            var activeProgramInfoDictionary = _activeProgramInfoManager.GetLatestActiveProgramInfo();

            ActiveProgramInfo activeProgramInfo = null;

            EnumEarSide pairedSensor = _configurationManager.PairedHiSide;

            int currentProgram = 0;

            if (pairedSensor == EnumEarSide.Binaural)
            {
                activeProgramInfoDictionary.TryGetValue(EnumEarSide.Left, out ActiveProgramInfo leftSideProgram);

                activeProgramInfoDictionary.TryGetValue(EnumEarSide.Right, out ActiveProgramInfo rightSideProgram);

                Program leftSideProgramInfo = null;

                Program rightSideProgramInfo = null;

                if (leftSideProgram != null)

                {

                    leftSideProgramInfo = _programManager.GetProgram(leftSideProgram.UserControl.CurrentProgram);

                }

                if (rightSideProgram != null)

                {

                    rightSideProgramInfo = _programManager.GetProgram(rightSideProgram.UserControl.CurrentProgram);

                }

                if (rightSideProgramInfo != null)

                {

                    if ((int)EnumProgramMode.SimpleProgram == rightSideProgramInfo.ProgramNameLabel ||
                        (int)EnumProgramMode.AdvancedProgram == rightSideProgramInfo.ProgramNameLabel)
                    {

                        return _programManager.GetProgram(rightSideProgram.UserControl.CurrentProgram);

                    }




                }



                if (leftSideProgramInfo != null)

                {

                    if ((int)EnumProgramMode.SimpleProgram == leftSideProgramInfo.ProgramNameLabel ||
                        (int)EnumProgramMode.AdvancedProgram == leftSideProgramInfo.ProgramNameLabel)
                    {

                        return _programManager.GetProgram(leftSideProgram.UserControl.CurrentProgram);

                    }

                }



                if (rightSideProgramInfo != null)

                {

                    return _programManager.GetProgram(rightSideProgram.UserControl.CurrentProgram);

                }

            }

            else if (pairedSensor == EnumEarSide.Left)
            {

                activeProgramInfoDictionary.TryGetValue(EnumEarSide.Left, out activeProgramInfo);

            }

            else if (pairedSensor == EnumEarSide.Right)
            {

                activeProgramInfoDictionary.TryGetValue(EnumEarSide.Right, out activeProgramInfo);

            }



            if (activeProgramInfo != null)

            {

                currentProgram = activeProgramInfo.UserControl.CurrentProgram;

            }

            return _programManager.GetProgram(currentProgram);

        }

        /// <summary>
        /// Resolves only while the field is null, so a later call keeps the first instance.
        /// </summary>
        private void ResolveContainerObjects()
        {

            using (ILifetimeScope lifetime = AutofacContainer.IoCContainer.BeginLifetimeScope())
            {

                if (_bleUtitlities == null)
                    _bleUtitlities = lifetime.Resolve<BleUtilities>();

            }
        }



        /// <summary>
        /// Resends CurrentActivity when at least 29 seconds have passed since the last command and
        /// a simple or advanced program is active. A call 20 seconds after a command does nothing.
        /// A call 31 seconds after sends the command and restarts the wait. The program comes from
        /// GetCurrentProgramFromActiveProgramInfo.
        /// </summary>
        public void SendAadCommandPeriodically(EnumEarSide earSide, ActiveProgramInfo activeProgramInfo)
        {
            int diffInSeconds = _bleUtitlities.DifferenceInSeconds(_lastKnownTimeStamp, DateTime.Now);

            if (diffInSeconds >= 29)
            {
                Program program = GetCurrentProgramFromActiveProgramInfo();

                if ((int)EnumProgramMode.SimpleProgram == program.ProgramNameLabel || (int)EnumProgramMode.AdvancedProgram == program.ProgramNameLabel)
                {
                    _logger.File(LogTag, "diff is > 30 seconds, so firing AAD command");
                    SendAadCommand(CurrentActivity);
                }
            }





        }







    }

}
