/*
 * Reads a file from a hearing instrument over Bluetooth LE as a run of numbered frames and hands
 * the joined bytes to the BLE answer parser. A public read sets the timeout and the file-type
 * parameters, then ReadDataFromHi sends a command for frame 0 and awaits a shared
 * TaskCompletionSource. Each notification callback appends the matching frame, then either
 * requests the next frame or completes the task. The frame counter, buffer, completion source and
 * cancellation source live in fields shared by both reads. For that reason only one read should
 * run at a time, and Fb4H notifications must be registered before ReadFb4HData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using BluetoothLE.Core.BusinessLayer.AnswerParser;
using BluetoothLE.Core.BusinessLayer.Communication;
using BluetoothLE.Core.BusinessLayer.Configuration;
using BluetoothLE.Core.BusinessLayer.DataStructures;
using BluetoothLE.Core.BusinessLayer.DBManager;
using Foundation.Core.BusinessLayer.AnswerParser;
using Foundation.Core.BusinessLayer.Commands;
using Foundation.Core.BusinessLayer.CommandProcessor;
using Foundation.Core.BusinessLayer.Configuration;
using Foundation.Core.BusinessLayer.DataStructures;
using Foundation.Core.BusinessLayer.DBManager;
using Foundation.Core.BusinessLayer.Logger;
using Plugin.BLE.Abstractions.Contracts;

namespace BluetoothLE.Core.BusinessLayer.DataFetchingService
{
    public class DataFetchingService : IDataFetchingService
    {
        #region Private fields

        private const string LogTag = "DataFetchingService";
        /// <summary>
        /// Timeout in seconds for a whole read, covering every frame round trip rather than each
        /// frame alone.
        /// </summary>
        private const int TimeOut = 120;
        /// <summary>
        /// Count of leading buffered bytes kept from an Fb4H read; extra trailing bytes from the
        /// last frame are cut off by Take.
        /// </summary>
        const int NumberOfFitbitBytes = 93;
        /// <summary>
        /// Count of leading buffered bytes kept from a config file read after its 4 frames are
        /// joined.
        /// </summary>
        const int NumberOfConfigFileBytes = 75;

        private readonly IBleAdapter _bleAdapter;
        private readonly IBleAnswerParser _bleAnswerParser;
        private readonly IFoundationConfigurationManager _configurationManager;
        private readonly IFb4HDataManager _fb4HDataManager;
        private readonly AnswerParserUtils _answerParserUtils;
        private readonly ILogger _logger;
        private readonly IAppCenterTracker _appCenterTracker;

        /// <summary>
        /// Recreated at the start of each read and disposed in that read's finally block;
        /// cancelling it faults a pending read through the registered callback.
        /// </summary>
        private CancellationTokenSource _cancellationToken;
        /// <summary>
        /// Resolved lazily on the first frame request and reused for the lifetime of this instance.
        /// </summary>
        private ICommandProcessor _commandProcessor;

        /// <summary>
        /// Fb4H frames are numbered 0 to 4; frame 4 carries the operation timer used to decide
        /// whether the data is newer than what is stored.
        /// </summary>
        const int NumberOfFitbitFrames = 5;
        const int NumberOfConfigFileFrames = 4;
        /// <summary>
        /// Set only by ReadConfigFile; Dispose and the last config frame stop notifications on it.
        /// </summary>
        private ICharacteristic _configFileChar;
        private readonly PairedHis _pairedHis;
        /// <summary>
        /// Overwritten by each read from the device id; sent with every frame command so the
        /// command targets the matching ear.
        /// </summary>
        private EnumEarSide _hiSide = EnumEarSide.Both;


        #endregion

        #region Protected/Private fields
        /// <summary>
        /// Chooses which read command GetFrame sends while frames are being collected.
        /// </summary>
        private EnumFileType _currentFileType;
        /// <summary>
        /// Operation timer stored for today; an Fb4H read completes only if the last frame reports
        /// a larger value.
        /// </summary>
        private int _lastKnownOperationTimer;
        private List<byte> _dataInputBuffer;
        /// <summary>
        /// Index of the next expected frame; frames whose leading byte differs from it are dropped
        /// without error.
        /// </summary>
        private int _frameToBeCollected;
        private int _numberOfFrames;
        private int _numberOfValidBytes;
        /// <summary>
        /// Completed by the notification callbacks, faulted by the timeout callback or by a
        /// callback exception, and awaited by ReadDataFromHi.
        /// </summary>
        private TaskCompletionSource<byte[]> _taskCompletionSource;
        #endregion

        #region Construcgtor
        /// <summary>
        /// Only stores the dependencies; the command processor is resolved later from the Autofac
        /// container.
        /// </summary>
        public DataFetchingService(IBleAdapter bleAdapter,
            IBleAnswerParser bleAnswerParser,
            IFoundationConfigurationManager configurationManager,
            ILogger logger,
            IFb4HDataManager fb4HDataManager,
            AnswerParserUtils answerParserUtils,
            PairedHis pairedHis,
            IAppCenterTracker appCenterTracker)
        {
            _bleAdapter = bleAdapter;
            _bleAnswerParser = bleAnswerParser;
            _configurationManager = configurationManager;
            _logger = logger;
            _fb4HDataManager = fb4HDataManager;
            _answerParserUtils = answerParserUtils;
            _pairedHis = pairedHis;
            _appCenterTracker = appCenterTracker;
        }
        #endregion

        /// <summary>
        /// Subscribes to the config file characteristic, requests frames 0 to 3 one by one, and
        /// parses the first 75 joined payload bytes. Any failure, including the timeout, is logged,
        /// cancels the read and surfaces as a DataFetchingException wrapping the cause.
        /// </summary>
        public async Task<ConfigFile> ReadConfigFile(IDevice hiDevice)
        {
            _logger.File(LogTag, "ReadConfigFile invoked");

            try
            {
                var configService = await _bleAdapter.GetService(hiDevice, Configuration.Services.TaltalinHi);
                _configFileChar = await _bleAdapter.GetCharacteristic(configService, "C8F76C20-21B2-45B8-87F8-BD49A13EFF49");

                //Step-1 : Register for notification
                await _bleAdapter.StartNotify(_configFileChar, ConfigFileDataReceived);

                //Step-2 : Timeoout mechanism
                // The token cancels itself after TimeOut seconds, 120 here, counted from now and
                // including the time spent waiting for every frame.
                _cancellationToken = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut));
                // Runs when the token fires after 120 seconds or when Dispose cancels it. A read
                // that has already completed is left untouched.
                _cancellationToken.Token.Register(() =>
                {
                    if (!_taskCompletionSource.Task.IsCompleted)
                    {
                        _taskCompletionSource.TrySetException(
                            new DataFetchingException("Read config file runs into timeout"));
                    }
                });

                // Step-3 : File type specific parameters
                _numberOfFrames = NumberOfConfigFileFrames;
                _numberOfValidBytes = NumberOfConfigFileBytes;
                _currentFileType = EnumFileType.ConfigFile;
                // The device id is matched against the configured left and right RF addresses; an
                // unmatched device gives EnumEarSide.None.
                _hiSide = GetEarSide(hiDevice.Id.ToString());

                //Step-4 : Write CP command for requested file type
                var bytes = await ReadDataFromHi();

                _logger.File(LogTag, $"ConfigFile Data (Hex) : {BitConverter.ToString(bytes)}");
                // Step-5 : Send requested frame to ParseData method
                return _bleAnswerParser.Parse("C8F76C20-21B2-45B8-87F8-BD49A13EFF49", bytes);


            }
            catch (Exception e)
            {
                _logger.File(LogTag, "Exception occured in ReadConfigFile()\n" + e.Message + "\n" + e.StackTrace);
                // Cancels the token and stops config file notifications before the wrapped
                // exception is thrown to the caller.
                Dispose();
                throw new DataFetchingException("Exception occured in ReadConfigFile()", e);
            }
            finally
            {
                _logger.File(LogTag, "Dispose cancellation token after successful/failed config file read from HI");
                // Runs on success and failure alike, so the next read always starts with a fresh
                // buffer and a new token.
                _dataInputBuffer?.Clear();
                _cancellationToken?.Dispose();
            }
        }

        /// <summary>
        /// Collects Fb4H frames 0 to 4 and parses the first 93 bytes. The read completes only when
        /// the last frame reports an operation timer newer than today's stored one. Otherwise the
        /// read waits until the 120 second timeout and then throws.
        /// </summary>
        public async Task<List<Fb4HPackage>> ReadFb4HData(IDevice hiDevice)
        {
            _logger.File(LogTag, "ReadFb4HData invoked");
            try
            {
                //Step-1 : Timeoout mechanism
                // Registration for Fb4H notifications is separate (RegisterFb4HNotification) and
                // must happen before this call, or no frames arrive.
                _cancellationToken = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut));
                _cancellationToken.Token.Register(() =>
                {
                    if (!_taskCompletionSource.Task.IsCompleted)
                    {
                        _taskCompletionSource.TrySetException(
                            new DataFetchingException("Read fitbit data runs into timeout"));
                    }
                });

                // Step-2 : File type specific parameters
                _numberOfFrames = NumberOfFitbitFrames;
                _numberOfValidBytes = NumberOfFitbitBytes;
                _currentFileType = EnumFileType.Fb4H;
                // Read before the first frame is requested, so the Fb4HDataReceived comparison
                // uses today's stored value.
                _lastKnownOperationTimer = GetLastKnownOperationTimer();
                _hiSide = GetEarSide(hiDevice.Id.ToString());
                //Step-3 : Write CP command for requested file type
                var bytes = await ReadDataFromHi();

                _logger.File(LogTag, $"FB4H Data (Hex) : {BitConverter.ToString(bytes)}");
                // Step-4 : Send requested frame to ParseData method
                return _bleAnswerParser.Parse("C8F73C59-21B2-45B8-87F8-BD49A13EFF49", bytes);


            }
            catch (Exception e)
            {
                _logger.File(LogTag, "Exception occured in ReadFb4HData()\n" + e.Message + "\n" + e.StackTrace);
                Dispose();
                throw new DataFetchingException("Exception occured in ReadFb4HData()", e);
            }
            finally
            {
                _logger.File(LogTag, "Dispose cancellation token after successful/failed Fitbit data read from HI");
                _dataInputBuffer?.Clear();
                _cancellationToken?.Dispose();
            }
        }

        /// <summary>
        /// Looks up the stored Fb4H details under today's local date key and returns their last
        /// known operation timer. It returns 0 when nothing is stored, so any positive timer from
        /// the device counts as newer.
        /// </summary>
        private int GetLastKnownOperationTimer()
        {
            var lastKnownOperationTimer = 0;
            // The key is month, day and four-digit year with no separators, built from local time,
            // so records switch over at local midnight.
            var currentDate = DateTime.Now.ToString("MMddyyyy");
            var fb4hDetails = _fb4HDataManager.GetFb4HCalculationDetails(currentDate);
            if (fb4hDetails != null)
                lastKnownOperationTimer = fb4hDetails.LastKnownOpTimer;

            _logger.File("Fb4h : ", $"LastKnownOperationTimer : {lastKnownOperationTimer}");
            return lastKnownOperationTimer;
        }

        /// <summary>
        /// Subscribes Fb4HDataReceived to the Fb4H characteristic of a paired device and returns
        /// whether the subscription succeeded; a null device returns false without touching the
        /// adapter.
        /// </summary>
        public async Task<bool> RegisterFb4HNotification(IDevice hiDevice)
        {
            if (hiDevice != null)
            {
                var fb4hChar = _pairedHis.GetCharacteristic(hiDevice, "C8F73C59-21B2-45B8-87F8-BD49A13EFF49");
                _logger.File(LogTag, "Register for notification of fb4h char  :" + fb4hChar.Id + " in HI : " + hiDevice.Id);
                var result = await _bleAdapter.StartNotify(fb4hChar, Fb4HDataReceived);
                if (result)
                    _logger.File(LogTag, "Fb4h notification registration is successfull");
                else
                {
                    _logger.File(LogTag, "Fb4h notification registration FAILED");
                }
                return result;
            }

            return false;
        }

        /// <summary>
        /// Stops Fb4H notifications for the device; a null device does nothing.
        /// </summary>
        public async Task UnregisterFb4HNotification(IDevice hiDevice)
        {
            if (hiDevice != null)
            {
                var fb4hChar = _pairedHis.GetCharacteristic(hiDevice, "C8F73C59-21B2-45B8-87F8-BD49A13EFF49");
                _logger.File(LogTag, "Unsubscribe FB4H notification in HI : " + hiDevice.Id);
                _bleAdapter.StopNotify(fb4hChar);
            }
        }


        /// <summary>
        /// Resets the shared completion source and buffer, requests frame 0, and waits until a
        /// callback, the timeout or Dispose settles the task.
        /// </summary>
        private async Task<byte[]> ReadDataFromHi()
        {
            _logger.File(LogTag, "ReadDataFromHi invoked");
            
            _taskCompletionSource = new TaskCompletionSource<byte[]>();
            _dataInputBuffer = new List<byte>();

            // Frame numbering starts at 0, and the callbacks compare each incoming frame's leading
            // byte against this counter.
            _frameToBeCollected = 0;
            GetFrame(_currentFileType, _frameToBeCollected);

            return await _taskCompletionSource.Task;
        }

        

        /// <summary>
        /// Sends the read command for one frame number; the number is cast to a byte, which fits
        /// frame indexes 0 to 4. An unknown file type throws before any command is sent.
        /// </summary>
        private void GetFrame(EnumFileType fileType, int frame)
        {
            _logger.File("GetFrame : ", $"Requested Frame number : {frame}");

            // The command processor must exist before Process is called; later calls find it
            // cached and skip the lookup.
            ResolveContainerObjects();

            switch (fileType)
            {
                case EnumFileType.ConfigFile:
                    _commandProcessor.Process(new Command(EnumCommand.ReadConfigFile, (byte)frame, _hiSide));
                    break;

                case EnumFileType.Fb4H:
                    _commandProcessor.Process(new Command(EnumCommand.ReadFb4H, (byte)frame, _hiSide));
                    break;

                default:
                    throw new DataFetchingException("GetFrame() failed " + fileType);
            }

        }

        /// <summary>
        /// Handles a config file notification. Byte 0 is the frame number and the remaining bytes
        /// are payload. A matching frame is appended and the next one is requested until all 4 have
        /// arrived.
        /// </summary>
        private void ConfigFileDataReceived(string uuid, string hiId, byte[] data)
        {
            _logger.File(LogTag, $"DataReceived from HI : {hiId} from characteristic : {uuid}");
            try
            {
                _logger.File("ReceivedFrame : ", $"Received number of bytes : {data.Count()}");
                _logger.File("ReceivedFrame : ", "bytes : " + BitConverter.ToString(data));
                int receivedFrame = data[0];
                var bytes = data.Skip(1).ToArray();
                _logger.File("ReceivedFrame : ", $"Received Frame number : {receivedFrame}");
                // Out-of-order or repeated frames are ignored, so the read keeps waiting for the
                // expected frame until the timeout.
                if (_frameToBeCollected == receivedFrame)
                {
                    _dataInputBuffer.AddRange(bytes);
                    _frameToBeCollected++;

                    // After frame 3 the counter becomes 4 and equals _numberOfFrames, so
                    // notifications stop and the task completes with the first 75 buffered bytes.
                    if (_numberOfFrames == _frameToBeCollected)
                    {
                        if (_configFileChar != null)
                            _bleAdapter.StopNotify(_configFileChar);
                        _taskCompletionSource.TrySetResult(_dataInputBuffer.Take(_numberOfValidBytes).ToArray());
                    }
                    else
                        GetFrame(_currentFileType, _frameToBeCollected);

                }
            }
            catch (Exception e)
            {
                // Cancels the token and stops notifications so that no further frames change the
                // buffer of the failed read.
                Dispose();
                _taskCompletionSource.TrySetException(new DataFetchingException("Exception occured in ConfigFileDataReceived",
                    e));
            }
        }

        /// <summary>
        /// Handles an Fb4H notification in the same frame-number-plus-payload form as the config
        /// file. Frames 0 to 3 are appended and each one triggers a request for the next frame.
        /// Frame 4 is checked against the stored operation timer before the read completes.
        /// </summary>
        private void Fb4HDataReceived(string uuid, string hiId, byte[] data)
        {
            _logger.File(LogTag, $"Fb4HDataReceived from HI : {hiId} from characteristic : {uuid}");
            try
            {
                // Null or empty notifications are logged and ignored, and the expected frame
                // number stays unchanged.
                if (data != null && data.Length != 0)
                {
                    _logger.File("ReceivedFrame : ", $"Received number of bytes : {data.Count()}");
                    _logger.File("ReceivedFrame : ", "bytes : " + BitConverter.ToString(data));

                    int receivedFrame = data[0];
                    var bytes = data.Skip(1).ToArray();
                    data = null;
                    _logger.File("ReceivedFrame : ", $"Received Frame number : {receivedFrame}");

                    if (receivedFrame == _frameToBeCollected)
                    {
                        // If it is last frame - validate whether the data is latest
                        if (NumberOfFitbitFrames - 1 == receivedFrame)
                        {
                            // Takes the last three payload bytes and reverses their order before
                            // conversion. For example, a payload ending 0x10 0x20 0x30 passes 0x30
                            // 0x20 0x10 to ByteArrayToInt.
                            var timerBytes = bytes.Skip(bytes.Length - 3).ToArray();
                            var lastOptBytes = new byte[3];
                            lastOptBytes[0] = timerBytes[2];
                            lastOptBytes[1] = timerBytes[1];
                            lastOptBytes[2] = timerBytes[0];
                            int currentOperationTimer = _answerParserUtils.ByteArrayToInt(lastOptBytes);
                            // The comparison is strictly greater, so a timer equal to the stored
                            // one also counts as already seen.
                            if (currentOperationTimer > _lastKnownOperationTimer)
                            {
                                _dataInputBuffer.AddRange(bytes);
                                _logger.File("Fb4h : ", $"Added frame {receivedFrame} to the buffer");
                                _logger.File("Fb4h : ", $"Buffer length {_dataInputBuffer.Count()}");

                                _logger.File("Fb4h : ", "Collected all required frames");

                                _taskCompletionSource.TrySetResult(_dataInputBuffer.Take(_numberOfValidBytes).ToArray());
                            }
                            else
                            {
                                // The counter is not advanced and no new frame is requested, so
                                // the pending read ends only by the timeout or by a later newer
                                // frame 4.
                                _logger.File("Fb4h : ", "Ignored the frame data as it is not valid");
                            }
                        }
                        else
                        {
                            _dataInputBuffer.AddRange(bytes);
                            _logger.File("Fb4h : ", $"Added frame {receivedFrame} to the buffer");
                            _logger.File("Fb4h : ", $"Buffer length {_dataInputBuffer.Count()}");

                            // Advancing the counter before GetFrame ensures that a notification
                            // arriving for the new request is already expected.
                            _frameToBeCollected++;
                            
                            GetFrame(_currentFileType, _frameToBeCollected);
                        }
                    }
                }
                else
                {
                    _logger.File("Fb4h : ", "Invalid frame data received");
                }
            }
            catch (Exception e)
            {
                Dispose();
                _taskCompletionSource.TrySetException(new DataFetchingException("Exception occured in Fb4HDataReceived", e));
            }
        }

        /// <summary>
        /// Cancels the current token, which fires the timeout callback on a pending read. It also
        /// stops config file notifications and clears the characteristic. Exceptions here are
        /// reported to the tracker and not rethrown.
        /// </summary>
        private void Dispose()
        {
            try
            {
                if (_cancellationToken != null)
                    _cancellationToken.Cancel();
                if (_configFileChar != null)
                    _bleAdapter.StopNotify(_configFileChar);
                // Cleared so that a later Dispose or final frame does not stop notifications on a
                // characteristic from an earlier read.
                _configFileChar = null;

            }
            catch (Exception exception)
            {
                _appCenterTracker.TrackEvents(exception);
            }
        }

        /// <summary>
        /// Resolves the command processor from a short-lived lifetime scope only while the field is
        /// still null; the resolved instance is kept after the scope is disposed.
        /// </summary>
        private void ResolveContainerObjects()
        {
            using (var scope = AutofacContainer.IoCContainer.BeginLifetimeScope())
            {
                if (_commandProcessor == null)
                    _commandProcessor = scope.Resolve<ICommandProcessor>();
            }
        }

        /// <summary>
        /// Matches the device id string against the configured left and right RF addresses using
        /// ordinal, case-sensitive string equality.
        /// </summary>
        private EnumEarSide GetEarSide(string hiId)
        {
            if (hiId.Equals(_configurationManager.RfAddressLeft))
                return EnumEarSide.Left;
            if (hiId.Equals(_configurationManager.RfAddressRight))
                return EnumEarSide.Right;
            // Returned for a device that matches neither configured address, and then sent with
            // each frame command.
            return EnumEarSide.None;
        }

    }
}
