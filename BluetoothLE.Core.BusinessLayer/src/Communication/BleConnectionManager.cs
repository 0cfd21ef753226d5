/*
 * Reacts to BLE connection events from the adapter and tries to bring the paired HIs back into RF
 * mode. An RF disconnect or Bluetooth turning off saves the latest active program info, stops Aad
 * and may fall back to acoustic mode. Reconnection then follows one of three routes: on Android,
 * direct Connect calls followed by InitiatePairing with up to three attempts; on other platforms,
 * a background polling task backed by an alarm; or a self-rescheduling timer in TryReconnection.
 * The flags _isPairing and _isPollingTaskRunning, the retry count and the timer are shared across
 * these paths, and _lockObject serializes the disconnect, Bluetooth-off and polling-start checks.
 * Every outcome reaches the UI through the registered connection callbacks.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using BluetoothLE.Core.BusinessLayer.Manager;
using BluetoothLE.Core.BusinessLayer.PairingManager;
using BluetoothLE.Core.BusinessLayer.Utilities;
using Foundation.Core.BusinessLayer.Configuration;
using Foundation.Core.BusinessLayer.DBManager;
using Foundation.Core.BusinessLayer.Logger;
using Foundation.Core.BusinessLayer.Utilities;
using Plugin.BLE.Abstractions.Contracts;

namespace BluetoothLE.Core.BusinessLayer.Communication
{
    public class BleConnectionManager : IBleConnectionManager
    {
        /// <summary>
        /// Passed to each ConnectWithTimeout call in the polling task. Left and right are awaited
        /// one after the other, so the task can wait up to twice this value.
        /// </summary>
        private const int ConnectionTimeout = 12000;
        private const string LogTag = "BleConnectionManager";
        /// <summary>
        /// Used in two places: as the Task.Delay in milliseconds before reconnecting after
        /// Bluetooth turns on, and as the foreground retry interval of TryReconnection.
        /// </summary>
        private const int ForegroundReconnectionTimerInterval = 2000;
        /// <summary>
        /// Retry interval of TryReconnection while the app is in the background.
        /// </summary>
        private const int BackgroundReconnectionTimerInterval = 5000;
        private readonly IAadManager _aadManager;
        private readonly IActiveProgramInfoManager _activeProgramInfoManager;
        private readonly IBleAdapter _bleAdapter;
        private IAndroidBleAdapter _androidBleAdapter;
        private readonly IBleNotificationManager _bleNotificationManager;
        private readonly IBlePairingManager _blePairingManager;
        private readonly IFoundationConfigurationManager _configurationManager;
        private readonly ILogger _logger;
        private readonly PairedHis _pairedHis;
        /// <summary>
        /// Five minutes: the alarm period for another polling round when the needed HIs are not all
        /// connected.
        /// </summary>
        private readonly TimeSpan _reconnectionTimeSpan = new TimeSpan(0, 5, 0);
        private readonly object _lockObject = new object();
        /// <summary>
        /// Stays null when no callback is registered; NotifyConnectionChangeToUi then does nothing.
        /// </summary>
        private IEnumerable<IBleConnectionCallback> _bleConnectionCallbacks;
        /// <summary>
        /// True while InitiatePairing runs, so a new RF-connected event does not start a second
        /// pairing. Bluetooth turning off also clears it.
        /// </summary>
        private bool _isPairing;
        /// <summary>
        /// Set to 3 on every RF connect and decremented once per pairing attempt, so the loop ends
        /// after attempt three: 3→2, 2→1, 1→0. If it is already 0 when pairing starts, the do-while
        /// still makes one attempt and stops at -1.
        /// </summary>
        private int _retryCount;
        /// <summary>
        /// Resolved anew in ReconnectHis; TryReconnection reschedules itself on it after a failed
        /// attempt.
        /// </summary>
        private ITimer _timer;
        private bool _isPollingTaskRunning;
        /// <summary>
        /// This field and _androidPairingManager are filled only if the container has a
        /// registration, so on other setups they stay null.
        /// </summary>
        private IAlarmService _alarmService;
        private IAndroidPairingManager _androidPairingManager;

        public BleConnectionManager(IBleAdapter bleAdapter, PairedHis pairedHis, IBlePairingManager blePairingManager,
            IFoundationConfigurationManager configurationManager, IAadManager aadManager,
            IActiveProgramInfoManager activeProgramInfoManager, ILogger logger, IBleNotificationManager bleNotificationManager)
        {
            _bleAdapter = bleAdapter;

            _blePairingManager = blePairingManager;
            _pairedHis = pairedHis;
            _configurationManager = configurationManager;
            _aadManager = aadManager;
            _activeProgramInfoManager = activeProgramInfoManager;
            _logger = logger;
            _bleNotificationManager = bleNotificationManager;

            // Runs last, after the injected services are stored, and fills the optional services
            // that the container may provide.
            ResolveContainerObjects();
        }

        public void RegisterConnectionChanges(IList<IDevice> connectedHis = null, bool isRegistrationRequired = false)
        {
            // Subscribes only when asked to; by default the call does nothing.
            if (isRegistrationRequired)
                _bleAdapter.RegisterConnectionState(ConnectionStateChanged);
        }

        public void UnRegisterConnectionChanges()
        {
            _bleAdapter.UnRegisterConnectionState();
        }

        public void ReconnectHis()
        {
            using (var outerScope = AutofacContainer.IoCContainer.BeginLifetimeScope())
            {
                // The timer is replaced before the running check, so IsTimerRunning and StopTimer
                // act on the instance just resolved.
                _timer = outerScope.Resolve<ITimer>();
            }

            if (_timer.IsTimerRunning())
            {
                _timer.StopTimer();
            }

            // Makes one immediate attempt; on failure TryReconnection starts the timer chain
            // itself.
            TryReconnection();
        }

        public void RunReconnectionPolling()
        {
            try
            {
                // The guard keeps a second polling task from starting while one is running; the
                // flag is set under the lock before the task starts, so of two calls close
                // together only one passes.
                bool isPollingAllowed;
                lock (_lockObject)
                {
                    isPollingAllowed = IsPollingAllowed();
                    _isPollingTaskRunning |= isPollingAllowed;
                }

                if (isPollingAllowed)
                {
                    // The token is passed to StartNew and also to ProceedToPairing, which cancels
                    // it once both sides or the single needed side are connected.
                    CancellationTokenSource tokenSource = new CancellationTokenSource();

                    Task.Factory.StartNew(async () =>
                    {
                        try
                        {
                            // Takes a snapshot of the stored devices. When neither is stored, the
                            // Android pairing manager supplies candidates: with two, the first
                            // becomes right and the second left; with one, it becomes right.
                            IDevice leftHi = _pairedHis.LeftHi;
                            IDevice rightHi = _pairedHis.RightHi;

                            bool isRightHiConnected = false;
                            bool isLeftHiConnected = false;

                            if (leftHi == null && rightHi == null)
                            {
                                var devices = _androidPairingManager.GetDevicesToBeConnected(EnumEarSide.Both);

                                if (devices != null)
                                {
                                    if (2 == devices.Count)
                                    {
                                        rightHi = devices[0];
                                        leftHi = devices[1];
                                    }
                                    else if (1 == devices.Count)
                                    {
                                        rightHi = devices[0];
                                    }
                                }
                            }

                            if (leftHi != null)
                            {
                                // Short-circuit: an HI that is already connected is not connected
                                // again. Only otherwise does the task wait for ConnectWithTimeout,
                                // left before right.
                                isLeftHiConnected = leftHi.State == Plugin.BLE.Abstractions.DeviceState.Connected ||
                                                    await _bleAdapter.ConnectWithTimeout(leftHi, ConnectionTimeout, false);
                            }

                            if (rightHi != null)
                            {
                                isRightHiConnected = rightHi.State == Plugin.BLE.Abstractions.DeviceState.Connected ||
                                                     await _bleAdapter.ConnectWithTimeout(rightHi, ConnectionTimeout, false);
                            }

                            // Both connected goes straight to pairing. With only one connected,
                            // binaural setups keep polling through the alarm, while single-HI
                            // setups pair at once. For example, binaural with only the right side
                            // connected starts the five-minute alarm unless it is already set.
                            if (isRightHiConnected && isLeftHiConnected)
                            {
                                ProceedToPairing(tokenSource);
                            }
                            else if (isRightHiConnected || isLeftHiConnected)
                            {
                                if (_configurationManager.IsBinuaralPairing)
                                {
                                    if (!_alarmService.IsAlarmSet(CustomIntentActions.ReconnectionPolling))
                                    {
                                        _alarmService.StartAlarm(_reconnectionTimeSpan, CustomIntentActions.ReconnectionPolling);
                                    }
                                }
                                else
                                {
                                    ProceedToPairing(tokenSource);
                                }
                            }
                            else
                            {
                                if (!_alarmService.IsAlarmSet(CustomIntentActions.ReconnectionPolling))
                                {
                                    _alarmService.StartAlarm(_reconnectionTimeSpan, CustomIntentActions.ReconnectionPolling);
                                }
                            }
                        }
                        catch (TaskCanceledException)
                        {
                        }
                        catch (Exception ex)
                        {
                            // Logged and not rethrown; the finally below still frees the guard.
                            _logger.Log(LogTag, ex.StackTrace + ex.Message);
                        }
                        finally
                        {
                            // Clears the guard however the task ends, so a later
                            // RunReconnectionPolling or alarm-driven call can start a new round.
                            _isPollingTaskRunning = false;
                        }
                    }, tokenSource.Token);
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                _logger.Log(LogTag, ex.Message + ex.Message);
            }
        }

        private void ConnectionStateChanged(IDevice hi, EnumBleConnectionState connectionState)
        {
            // Events outside these four states are ignored.
            switch (connectionState)
            {
                case EnumBleConnectionState.RfModeConnected:
                    OnRfModeConnected();
                    break;
                case EnumBleConnectionState.RfModeDisconnected:
                    OnRfDisconnected(hi);
                    break;
                case EnumBleConnectionState.BluetoothTurnedOff:
                    OnBluetoothTurnedOff();
                    break;
                case EnumBleConnectionState.BluetoothTurnedOn:
                    OnBluetoothTurnedOn();
                    break;
            }
        }

        private void OnRfModeConnected()
        {
            // Resets the attempt budget before the pairing check. An RF connect that arrives
            // during pairing also refills the budget of the running loop.
            _retryCount = 3;

            _logger.Log(LogTag, "OnRfModeConnected");
            _logger.Log(LogTag, " isPairing flag at OnRfModeConnected: " + _isPairing);

            if (!_isPairing)
            {
                _logger.Log(LogTag, "OnRfModeConnected - OnHiReConnected");
                NotifyConnectionChangeToUi(EnumBleConnectionState.OnHiReConnected);

                var connectedHis = _bleAdapter.GetConnectedDevices();

                // Only Android decides here whether to pair; other platforms get the reconnected
                // notice and nothing more.
                if (EnumPlatform.Android == AppData.ApplicationPlatform)
                {
                    if (connectedHis != null && connectedHis.Count > 0)
                    {
                        int connectedHisCount = connectedHis.Count;
                        // The connected count must match the setup exactly: two for binaural, one
                        // otherwise. For example, binaural with one device connected reports
                        // OnHiReConnectionFailed.
                        if (_configurationManager.IsBinuaralPairing && 2 == connectedHisCount)
                        {
                            InitiatePairing();
                        }
                        else if (!_configurationManager.IsBinuaralPairing && 1 == connectedHisCount)
                        {
                            InitiatePairing();
                        }
                        else
                        {
                            _logger.Log(LogTag, "1. OnRfModeConnected - OnHiReConnectionFailed");
                            NotifyConnectionChangeToUi(EnumBleConnectionState.OnHiReConnectionFailed);
                        }
                    }
                    else
                    {
                        _logger.Log(LogTag, "2. OnRfModeConnected - OnHiReConnectionFailed");
                        NotifyConnectionChangeToUi(EnumBleConnectionState.OnHiReConnectionFailed);
                    }
                }
            }
        }

        private void OnRfDisconnected(IDevice hi)
        {
            // The whole handler holds the lock, so it cannot interleave with Bluetooth-off
            // handling or the polling guard check.
            lock (_lockObject)
            {
                _logger.Log(LogTag, "RfModeDisConnected");

                // Nothing is done before the app mode has been initialized.
                if (_configurationManager.AppMode != EnumAppMode.Uninitialized)
                {
                    // earSide stays Both for single-HI setups, or when the device matches neither
                    // stored HI. With Both, no side-specific notice is sent.
                    var earSide = EnumEarSide.Both;

                    if (_configurationManager.IsBinuaralPairing)
                    {
                        // In a binaural pair, losing one side also disconnects the other, and
                        // earSide records which side dropped first.
                        if (hi.Equals(_pairedHis.LeftHi))
                        {
                            earSide = EnumEarSide.Left;
                            _bleAdapter.Disconnect(_pairedHis.RightHi);
                        }
                        else if (hi.Equals(_pairedHis.RightHi))
                        {
                            earSide = EnumEarSide.Right;
                            _bleAdapter.Disconnect(_pairedHis.LeftHi);
                        }
                    }

                    // RF-mode cleanup: notifications off, non-empty program info saved, Aad
                    // stopped, then a fallback to acoustic mode if acoustic pairing was done. The
                    // mode check happens once, so the side notice below is still sent after the
                    // fallback.
                    if (EnumAppMode.Rf == _configurationManager.AppMode)
                    {
                        _bleNotificationManager.UnRegisterNotifications();

                        var activeProgramInfo = _activeProgramInfoManager.GetLatestActiveProgramInfo();
                        if (activeProgramInfo != null && activeProgramInfo.Count > 0)
                        {
                            _activeProgramInfoManager.SaveActiveProgramInfo(activeProgramInfo);
                        }

                        _aadManager.StopAad();

                        if (_configurationManager.IsAcousticPairingDone)
                        {
                            _configurationManager.AppMode = EnumAppMode.Acoustic;
                            NotifyConnectionChangeToUi(EnumBleConnectionState.AcousticModeFallback);
                        }

                        // A side-specific notice needs Bluetooth on, the HI flagged as in RF
                        // state, and a known side.
                        if (_bleAdapter.GetBleState() && _configurationManager.IsHiInRfState && EnumEarSide.Both != earSide)
                        {
                            if (earSide == EnumEarSide.Left)
                            {
                                NotifyConnectionChangeToUi(EnumBleConnectionState.LeftHiDisconnected);
                            }
                            else if (EnumEarSide.Right == earSide)
                            {
                                NotifyConnectionChangeToUi(EnumBleConnectionState.RightHiDisconnected);
                            }
                        }
                    }

                    // Android reconnects directly, without waiting on Connect here; a later
                    // RfModeConnected event drives the pairing. Other platforms start polling
                    // instead.
                    if (EnumPlatform.Android == AppData.ApplicationPlatform)
                    {
                        try
                        {
                            if (_configurationManager.IsBinuaralPairing)
                            {
                                if (_pairedHis.LeftHi != null)
                                {
                                    _bleAdapter.Connect(_pairedHis.LeftHi, false);
                                }

                                if (_pairedHis.RightHi != null)
                                {
                                    _bleAdapter.Connect(_pairedHis.RightHi, false);
                                }
                            }
                            else if (hi != null)
                            {
                                _bleAdapter.Connect(hi, false);
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.Log(LogTag, "RfDisConnected - catch exception - OnHiReConnectionFailed");
                            NotifyConnectionChangeToUi(EnumBleConnectionState.OnHiReConnectionFailed);
                            _logger.File(LogTag, "Exception with in auto reconnection");
                            _logger.File(LogTag, ex.StackTrace);
                        }
                    }
                    else
                    {
                        InitiatePolling();
                    }
                }
            }
        }

        private void OnBluetoothTurnedOff()
        {
            // Cleared before taking the lock, so the next RF connect after Bluetooth returns can
            // start pairing.
            _isPairing = false;

            lock (_lockObject)
            {
                if (EnumAppMode.Rf == _configurationManager.AppMode)
                {
                    _bleNotificationManager.UnRegisterNotifications();

                    var activeProgramInfo = _activeProgramInfoManager.GetLatestActiveProgramInfo();
                    if (activeProgramInfo != null && activeProgramInfo.Count > 0)
                    {
                        _activeProgramInfoManager.SaveActiveProgramInfo(activeProgramInfo);
                    }

                    _aadManager.StopAad();

                    // Unlike an RF disconnect, on Android both stored HIs are disconnected
                    // explicitly.
                    if (EnumPlatform.Android == AppData.ApplicationPlatform)
                    {
                        DisconnectHis();
                    }

                    if (_configurationManager.IsAcousticPairingDone)
                    {
                        _configurationManager.AppMode = EnumAppMode.Acoustic;
                        NotifyConnectionChangeToUi(EnumBleConnectionState.AcousticModeFallback);
                    }
                }

                // Runs in every app mode. The null-conditional skips this where no Android adapter
                // is registered.
                _androidBleAdapter?.CloseGattReference(_pairedHis.LeftHi);
                _androidBleAdapter?.CloseGattReference(_pairedHis.RightHi);
            }
        }

        /// <summary>
        /// async void: the caller returns at once, and failures surface only through the catch
        /// below.
        /// </summary>
        private async void OnBluetoothTurnedOn()
        {
            if (_configurationManager.AppMode != EnumAppMode.Uninitialized)
            {
                // Waits 2000 ms before trying. After ConfigureAwait(false) the rest, including UI
                // callbacks, may run on a pool thread.
                await Task.Delay(ForegroundReconnectionTimerInterval).ConfigureAwait(false);

                try
                {
                    if (EnumPlatform.Android == AppData.ApplicationPlatform)
                    {
                        bool response = false;

                        // Binaural succeeds if either side connects. For example, left false and
                        // right true gives true, so ReconnectHis is skipped. A single-HI setup
                        // connects only the configured PairedHiSide.
                        if (_configurationManager.IsBinuaralPairing)
                        {
                            if (_pairedHis.LeftHi != null)
                            {
                                response = await _bleAdapter.Connect(_pairedHis.LeftHi, false);
                            }

                            if (_pairedHis.RightHi != null)
                            {
                                var rightHiResponse = await _bleAdapter.Connect(_pairedHis.RightHi, false);
                                response = response || rightHiResponse;
                            }
                        }
                        else
                        {
                            if (EnumEarSide.Left == _configurationManager.PairedHiSide && _pairedHis.LeftHi != null)
                            {
                                response = await _bleAdapter.Connect(_pairedHis.LeftHi, false);
                            }

                            if (EnumEarSide.Right == _configurationManager.PairedHiSide && _pairedHis.RightHi != null)
                            {
                                response = await _bleAdapter.Connect(_pairedHis.RightHi, false);
                            }
                        }

                        // A false result also covers having no stored device to connect. Either
                        // way, the timer-based TryReconnection takes over.
                        if (!response)
                        {
                            ReconnectHis();
                        }
                    }
                    else
                    {
                        InitiatePolling();
                    }
                }
                catch (Exception ex)
                {
                    _logger.Log(LogTag, "Bluetooth Tunred On - catch exception - OnHiReConnectionFailed");
                    NotifyConnectionChangeToUi(EnumBleConnectionState.OnHiReConnectionFailed);
                    _logger.File(LogTag, "Exception with in auto reconnection");
                    _logger.File(LogTag, ex.StackTrace);
                }
            }
        }

        private void DisconnectHis()
        {
            // Sides that are not stored are skipped.
            if (_pairedHis.LeftHi != null)
            {
                _bleAdapter.Disconnect(_pairedHis.LeftHi);
            }

            if (_pairedHis.RightHi != null)
            {
                _bleAdapter.Disconnect(_pairedHis.RightHi);
            }
        }

        private async Task InitiatePairing()
        {
            // Set before the first attempt, so RF-connected events that arrive meanwhile do not
            // start a parallel pairing.
            _isPairing = true;
            try
            {
                EnumBlePairingStatus pairingStatus;
                do
                {
                    // Checked at the top of each attempt, so pairing stops once another path has
                    // already reached RF mode.
                    if (EnumAppMode.Rf == _configurationManager.AppMode)
                    {
                        _isPairing = false;
                        return;
                    }

                    // With at least one stored device, both slots are passed, so the list can hold
                    // a null side; with none stored, the parameterless Pair is used.
                    if (_pairedHis.LeftHi != null || _pairedHis.RightHi != null)
                        pairingStatus = await _blePairingManager.Pair(new List<IDevice>
                        {
                            _pairedHis.LeftHi,
                            _pairedHis.RightHi
                        });
                    else
                        pairingStatus = await _blePairingManager.Pair();

                    if (EnumBlePairingStatus.PairingSuccess == pairingStatus)
                    {
                        _configurationManager.AppMode = EnumAppMode.Rf;
                        NotifyConnectionChangeToUi(EnumBleConnectionState.RfModeConnected);
                        _isPairing = false;
                        return;
                    }

                    // A firmware validation failure ends the loop without a retry.
                    if (EnumBlePairingStatus.FirmwareValidationFailed == pairingStatus)
                    {
                        NotifyConnectionChangeToUi(EnumBleConnectionState.FirmwareUpdatReconnectionFailed);
                        _isPairing = false;
                        return;
                    }

                    // Failures are reported on every attempt, while PairingInProgress is retried
                    // silently and reported once after the loop.
                    if (EnumBlePairingStatus.PairingInProgress != pairingStatus)
                    {
                        NotifyConnectionChangeToUi(EnumBleConnectionState.OnHiReConnectionFailed);
                    }

                    // Waits 1.5 s between attempts; the delay and the decrement also happen after
                    // the last attempt.
                    await Task.Delay(1500).ConfigureAwait(false);
                    _retryCount--;
                } while (EnumBlePairingStatus.PairingSuccess != pairingStatus &&
                         _retryCount > 0 && EnumAppMode.Rf != _configurationManager.AppMode);

                // A final in-progress status becomes a failure notice. Any other remaining failure
                // drops back to acoustic mode if acoustic pairing was done.
                if (EnumBlePairingStatus.PairingInProgress == pairingStatus)
                {
                    NotifyConnectionChangeToUi(EnumBleConnectionState.OnHiReConnectionFailed);
                }
                else if (_configurationManager.IsAcousticPairingDone && EnumAppMode.Rf != _configurationManager.AppMode)
                {
                    // A loop ended by another path reaching RF mode keeps that mode.
                    _configurationManager.AppMode = EnumAppMode.Acoustic;
                }
            }
            catch (Exception ex)
            {
                // Callers do not await this task, so a failure of the pairing manager is
                // reported here; finally frees the flag for later RF connects.
                _logger.Log(LogTag, "InitiatePairing - catch exception - OnHiReConnectionFailed");
                _logger.File(LogTag, ex.StackTrace + ex.Message);
                NotifyConnectionChangeToUi(EnumBleConnectionState.OnHiReConnectionFailed);
            }
            finally
            {
                _isPairing = false;
            }
        }

        /// <summary>
        /// Calls every registered callback in turn on the caller's thread, which may be a pool
        /// thread after the awaits in this class.
        /// </summary>
        private void NotifyConnectionChangeToUi(EnumBleConnectionState connectionState)
        {
            if (_bleConnectionCallbacks != null)
            {
                foreach (var callback in _bleConnectionCallbacks)
                {
                    callback.ConnectionChanged(connectionState);
                }
            }
        }

        private void ResolveContainerObjects()
        {
            // Each optional service is resolved only if registered, so missing ones leave their
            // field null rather than throwing.
            using (var outerScope = AutofacContainer.IoCContainer.BeginLifetimeScope())
            {
                if (outerScope.IsRegistered<IAlarmService>())
                {
                    _alarmService = outerScope.Resolve<IAlarmService>();
                }

                if (outerScope.IsRegistered<IAndroidPairingManager>())
                {
                    _androidPairingManager = outerScope.Resolve<IAndroidPairingManager>();
                }

                if (outerScope.IsRegistered<IBleConnectionCallback>())
                {
                    // Resolved as IEnumerable so that every registered callback is notified, not
                    // just one.
                    _bleConnectionCallbacks = outerScope.Resolve<IEnumerable<IBleConnectionCallback>>();
                }

                if (outerScope.IsRegistered<IAndroidBleAdapter>())
                {
                    _androidBleAdapter = outerScope.Resolve<IAndroidBleAdapter>();
                }
            }
        }

        private async void TryReconnection()
        {
            // Runs only in acoustic mode, with the HI flagged as in RF state and Bluetooth on.
            // When any of these no longer holds, the retry chain ends because no timer is started.
            if (EnumAppMode.Acoustic == _configurationManager.AppMode
                && _configurationManager.IsHiInRfState && _bleAdapter.GetBleState())
            {
                if (EnumAppState.Foreground == AppData.AppState)
                {
                    // Foreground and background differ only in logging and retry interval: 2000 in
                    // the foreground, 5000 in the background. An app state that is neither makes
                    // no attempt.
                    var pairingStatus = await _blePairingManager.Pair();
                    _logger.Log(LogTag, $"Foreground Reconnection : {pairingStatus}");

                    if (EnumBlePairingStatus.PairingSuccess == pairingStatus)
                    {
                        // Unlike InitiatePairing, success here also restarts Aad.
                        _configurationManager.AppMode = EnumAppMode.Rf;
                        _aadManager.StartAad();
                        NotifyConnectionChangeToUi(EnumBleConnectionState.RfModeConnected);
                        _logger.Log(LogTag, "Foreground Reconnection is successful");
                    }
                    else if (EnumBlePairingStatus.FirmwareValidationFailed == pairingStatus)
                    {
                        // A firmware validation failure is reported and does not schedule another
                        // attempt.
                        NotifyConnectionChangeToUi(EnumBleConnectionState.FirmwareUpdatReconnectionFailed);
                    }
                    else
                    {
                        if (_configurationManager.IsAcousticPairingDone)
                        {
                            _configurationManager.AppMode = EnumAppMode.Acoustic;
                        }

                        _logger.File(LogTag, $"Foreground Reconnection failed : {pairingStatus}");
                        _logger.File(LogTag, "Please make sure both HIs are CONNECTED in iOS SETTINGS, in case of  a binaural pair.");
                        // _timer comes from ReconnectHis, which the Bluetooth-on path also
                        // goes through.
                        _timer.StartTimer(ForegroundReconnectionTimerInterval, TryReconnection);
                    }
                }
                else if (EnumAppState.Background == AppData.AppState)
                {
                    var blePairingStatus = await _blePairingManager.Pair();
                    _logger.Log(LogTag, $"Background Reconnection : {blePairingStatus}");

                    if (EnumBlePairingStatus.PairingSuccess == blePairingStatus)
                    {
                        _configurationManager.AppMode = EnumAppMode.Rf;
                        _aadManager.StartAad();
                        NotifyConnectionChangeToUi(EnumBleConnectionState.RfModeConnected);
                        _logger.Log(LogTag, "Background Reconnection is successful");
                    }
                    else if (EnumBlePairingStatus.FirmwareValidationFailed == blePairingStatus)
                    {
                        NotifyConnectionChangeToUi(EnumBleConnectionState.FirmwareUpdatReconnectionFailed);
                    }
                    else
                    {
                        if (_configurationManager.IsAcousticPairingDone)
                        {
                            _configurationManager.AppMode = EnumAppMode.Acoustic;
                        }

                        _logger.Log(LogTag, "Background Reconnection failed");
                        _timer.StartTimer(BackgroundReconnectionTimerInterval, TryReconnection);
                    }
                }
            }
        }

        private void InitiatePolling()
        {
            try
            {
                if (_configurationManager.IsBinuaralPairing)
                {
                    // For a binaural pair, one connected side is enough to skip polling, since the
                    // connect events handle the rest.
                    if (_pairedHis.LeftHi.State == Plugin.BLE.Abstractions.DeviceState.Connected ||
                        _pairedHis.RightHi.State == Plugin.BLE.Abstractions.DeviceState.Connected)
                    {
                        return;
                    }
                }

                // Checked here without the lock; RunReconnectionPolling checks again under the
                // lock before starting the task.
                if (IsPollingAllowed())
                {
                    RunReconnectionPolling();
                }
            }
            catch (Exception ex)
            {
                _logger.Log(LogTag, "InitiatePolling - catch exception");
                _logger.Log(LogTag, ex.StackTrace + ex.Message);
            }
        }

        private void ProceedToPairing(CancellationTokenSource tokenSource)
        {
            // Stops the polling alarm before deciding. An uninitialized app drops the connections,
            // acoustic mode pairs, and RF mode does nothing more.
            _alarmService.StopAlarm();
            tokenSource.Cancel();

            var appMode = _configurationManager.AppMode;

            if (EnumAppMode.Uninitialized == appMode)
            {
                DisconnectHis();
            }
            else if (EnumAppMode.Acoustic == appMode)
            {
                InitiatePairing();
            }
        }

        private bool IsPollingAllowed()
        {
            // Polling needs all of these at once: no polling task running, the HI flagged as in RF
            // state, acoustic mode, and Bluetooth on.
            return !_isPollingTaskRunning && _configurationManager.IsHiInRfState
                   && EnumAppMode.Acoustic == _configurationManager.AppMode && _bleAdapter.GetBleState();
        }
    }
}
