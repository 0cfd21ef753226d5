/*
 * Processes one batch of per-minute hearing-instrument log packages from the master instrument and
 * folds it into the stored daily records for the current date. StartFb4HOperations reads the
 * batch, hands the raw packages to an optional UI callback, and then calls
 * UpdateFb4HDetailsForTheDay. That method splits usage time across midnight, runs the Fill* steps
 * that update the summary and calculation records, and saves both. Values that must survive
 * between batches of the same day (per-slice levels, whole-day levels, per-batch medians,
 * own-voice values and running maxima) are kept as string lists in shared preferences. All of
 * those keys are cleared when the first batch of a new day arrives. The Fill* steps depend on
 * their call order, because later steps read minute counters and preference lists that earlier
 * steps update.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using BluetoothLE.Core.BusinessLayer.Communication;
using BluetoothLE.Core.BusinessLayer.DataFetchingService;
using BluetoothLE.Core.BusinessLayer.DataStructures;
using BluetoothLE.Core.BusinessLayer.DBManager;
using Foundation.Core.BusinessLayer.Configuration;
using Foundation.Core.BusinessLayer.DBManager;
using Foundation.Core.BusinessLayer.Logger;
using Foundation.Core.BusinessLayer.Utilities;

namespace BluetoothLE.Core.BusinessLayer.Fb4H
{
    public class Fb4HManager : IFb4HManager
    {
        #region private variables

        private const string LogTag = "Fb4HManager";
        /// <summary>
        /// Daily records are stored and looked up by the date formatted with this pattern, so the
        /// current-day and previous-day lookups must use the same format.
        /// </summary>
        public const string DateFormat = "MMddyyyy";
        /// <summary>
        /// Upper bound for one day's usage time in minutes, used to cap the gap added to the
        /// previous day.
        /// </summary>
        private const int TotalMinsInADay = 1440;

        /// <summary>
        /// Shared-preference keys for per-day running state; every key below is wiped by
        /// ClearSharedPreferencesValues when a new day's first batch is processed.
        /// </summary>
        private const string MeanIndexKey = "MeanIndex";
        private const string WindlessMeanValuesKey = "WindlessMeanValues";
        private const string WindnoiseMeanValuesKey = "WindnoiseMeanValues";
        private const string WindlessOvdValuesKey = "WindlessOvdValues";
        private const string WindnoiseOvdValuesKey = "WindnoiseOvdValues";
        private const string AllPackageWindlessMeanValuesKey = "AllPackageWindlessMeanValues";
        private const string AllPackageWindnoiseMeanValuesKey = "AllPackageWindnoiseMeanValues";
        private const string AllWindlessNoiseLevelsKey = "AllWindlessNoiseLevels";
        private const string AllWindnoiseNoiseLevelsKey = "AllWindnoiseNoiseLevels";
        private const string WindlessMax = "WindlessMax";
        private const string WindnoiseMax = "WindnoiseMax";

        private readonly IDataFetchingService _dataFetchingService;
        private readonly Fb4HCalculator _fb4HCalculator;
        private readonly IFb4HDataManager _fb4HDataManager;
        /// <summary>
        /// Stays null when no callback is registered in the container; every use checks for null
        /// and logs instead of notifying.
        /// </summary>
        private IFb4HNewDataCallback _fb4HNewDataCallback;
        /// <summary>
        /// Re-resolved from the container on every GetEarSide call rather than injected.
        /// </summary>
        private IFoundationConfigurationManager _configurationManager;
        private readonly ILogger _logger;
        private readonly PairedHis _pairedHis;
        private readonly ISharedPreference _sharedPreference;
        private readonly IConfigFileManager _configFileManager;

        /// <summary>
        /// Reset to false before each batch's calculation; set to true only by
        /// FillListeningEffortCalculationData on the batch where listening effort first becomes
        /// available for the day. It is then passed to the UI callback.
        /// </summary>
        private bool _notifyUiAboutListeningEffort;

        #endregion

        public Fb4HManager(IDataFetchingService dataFetchingService, 
            PairedHis pairedHis, 
            Fb4HCalculator fb4HCalculator,
            ILogger logger,
            IFb4HDataManager fb4HDataManager,
            ISharedPreference sharedPreference,
            IConfigFileManager configFileManager)
        {
            _dataFetchingService = dataFetchingService;
            _pairedHis = pairedHis;                        
            _fb4HCalculator = fb4HCalculator;
            _logger = logger;
            _fb4HDataManager = fb4HDataManager;
            _sharedPreference = sharedPreference;
            _configFileManager = configFileManager;

            // The callback is resolved once here, so registering it after construction has no
            // effect on this instance.
            ResolveContainerObjects();
        }

        /// <summary>
        /// Resolves the optional UI callback only if it is registered, avoiding a resolution
        /// exception when the UI layer has not registered one.
        /// </summary>
        private void ResolveContainerObjects()
        {
            using (var scope = AutofacContainer.IoCContainer.BeginLifetimeScope())
            {
                if (scope.IsRegistered<IFb4HNewDataCallback>())
                {
                    _fb4HNewDataCallback = scope.Resolve<IFb4HNewDataCallback>();
                }
            }
        }

        /// <summary>
        /// Entry point for one read-and-process cycle; it catches and logs every exception, so
        /// callers never see a failure.
        /// </summary>
        public async Task StartFb4HOperations()
        {
            try
            {
                // The date is taken before the asynchronous read, so a batch whose read crosses
                // midnight is still filed under the day on which the cycle started.
                var currentDate = DateTime.Now.ToString(DateFormat);
                _logger.Log(LogTag, "StartFb4hOperations");
                _logger.File(LogTag, "StartFb4hOperations");

                var masterHi = _pairedHis.GetMasterHi();

                var fb4HPackages = await _dataFetchingService.ReadFb4HData(masterHi);

                // Only a batch of exactly 15 packages is processed; a null or differently sized
                // batch is logged and dropped without touching stored records.
                if (fb4HPackages != null && 15 == fb4HPackages.Count)
                {
                    // The operation time counter of the newest package in the batch becomes this
                    // day's last known timer, and also its first known timer on a new day.
                    var operationTimer = fb4HPackages.Last().OperationTimeCounter;
                    _logger.Log(LogTag, "operationTimer : " + operationTimer);
                    _logger.File(LogTag, "operationTimer : " + operationTimer);
                    var earSide = GetEarSide(masterHi.Id.ToString());

                    if (_fb4HNewDataCallback != null)
                    {
                        // Raw packages are pushed to the UI before any calculation, so the UI
                        // receives them even if the later calculation fails.
                        _fb4HNewDataCallback.Fb4HDataUpdated(fb4HPackages, earSide);
                    }
                    else
                    {
                        _logger.Log(LogTag, "Fitbitcallback is null . So F4HData is not updated to UI Layer");
                    }

                    // Must be reset here, before the calculation, so that the flag only reports a
                    // listening-effort transition that happened in this batch.
                    _notifyUiAboutListeningEffort = false;

                    // Any exception inside the calculation is turned into Failure there, in which
                    // case no completion notification is sent.
                    var calculationStatus = UpdateFb4HDetailsForTheDay(currentDate, fb4HPackages, operationTimer);

                    if (calculationStatus == EnumFb4HCalculationStatus.Success)
                    {
                        if (_fb4HNewDataCallback != null)
                        {
                            // The flag tells the UI whether listening effort became available in
                            // this batch.
                            _fb4HNewDataCallback.Fb4HDataUpdated(_notifyUiAboutListeningEffort);
                        }
                        else
                        {
                            _logger.Log(LogTag, "Fitbitcallback is null . So F4HData is not updated to UI Layer");
                        }
                    }
                    else
                    {
                        _logger.Log(LogTag, "Fb4H calculation failed");
                    }
                }
                else
                {
                    _logger.Log(LogTag, "Invalid fitbit data");
                }
            }
            catch (Exception e)
            {
                // Only the message is logged; the exception is not rethrown.
                _logger.Log(LogTag, e.Message);
            }
        }

        /// <summary>
        /// Loads or creates today's calculation and summary records, updates timer-based usage,
        /// runs the Fill* steps in a fixed order and saves both records. Any exception returns
        /// Failure, and records saved before the exception (such as the previous day's) stay saved.
        /// </summary>
        private EnumFb4HCalculationStatus UpdateFb4HDetailsForTheDay(string currentDate,
            List<Fb4HPackage> fb4HPackages,
            int operationTimer)
        {
            try
            {
                var currentDayFb4HCalcRecord = _fb4HDataManager.GetFb4HCalculationDetails(currentDate);
                var currentDayFb4HSummaryRecord = _fb4HDataManager.GetFb4HSummary(currentDate);
                // Minutes elapsed since midnight (0 to 1439). It caps today's usage, because usage
                // cannot exceed the time that has passed today.
                var totalMinsOver = TotalMinsOver();

                // A missing calculation record for today means this is the first batch of a new
                // day.
                if (null == currentDayFb4HCalcRecord)
                {
                    // Per-day running state from the previous day must be dropped before any Fill*
                    // step appends to it.
                    ClearSharedPreferencesValues();

                    currentDayFb4HCalcRecord = new Fb4HCalculationDetails
                    {
                        Date = currentDate,
                        FirstKnownOpTimer = operationTimer,
                        LastKnownOpTimer = operationTimer
                    };

                    currentDayFb4HSummaryRecord = new Fb4HSummary
                    {
                        Date = currentDate,
                        IsListeningEffortAvailable = false
                    };

                    // Both previous-day records are needed to split the timer gap across midnight;
                    // if either is missing, no split is done.
                    var previousDayFb4HCalcRecord = GetPreviousDayFb4HCalculationDetails(currentDate);
                    var previousDayFb4HSummary = GetPreviousDayFb4HSummary(currentDate);

                    if (null != previousDayFb4HCalcRecord && null != previousDayFb4HSummary)
                    {
                        // Device operating minutes that passed between the previous day's last
                        // batch and today's first batch.
                        var diffInUsageTime = currentDayFb4HCalcRecord.FirstKnownOpTimer - previousDayFb4HCalcRecord.LastKnownOpTimer;

                        // Gaps of 15 or less are not split; today's usage is then computed from
                        // today's timers alone.
                        if (diffInUsageTime > 15)
                        {
                            _logger.File(LogTag, "diffInUsageTime : " + diffInUsageTime);

                            // The gap is split in half between the two days, with today's half
                            // capped at the minutes elapsed since midnight. For example, a diff of
                            // 100 at 00:30 gives diff/2 = 50, and 30 < 50, so today gets 30.
                            // Integer division drops odd remainders: a diff of 31 gives 15.
                            if (totalMinsOver < diffInUsageTime/2)
                            {
                                currentDayFb4HCalcRecord.PreviousDayOpTimerGap = totalMinsOver;
                            }
                            else
                            {
                                currentDayFb4HCalcRecord.PreviousDayOpTimerGap = diffInUsageTime/2;
                            }

                            _logger.File(LogTag, "Updated current day fb4h calc record with PreviousDayOpTimerGap : " +
                                                  currentDayFb4HCalcRecord.PreviousDayOpTimerGap);

                            var previousDayUsageTimeCounter = previousDayFb4HSummary.UsageTimeCounter;

                            // The previous day's half is capped so its usage cannot exceed 1440
                            // minutes. For example, with a previous usage of 1400 and a half of
                            // 50, 1450 > 1440, so NextDayOpTimerGap becomes 40.
                            if (previousDayUsageTimeCounter + diffInUsageTime/2 <= TotalMinsInADay)
                            {
                                previousDayFb4HCalcRecord.NextDayOpTimerGap = diffInUsageTime/2;
                            }
                            else
                            {
                                previousDayFb4HCalcRecord.NextDayOpTimerGap = TotalMinsInADay - previousDayUsageTimeCounter;
                            }

                            _logger.File(LogTag, "Updated previous day fb4h record with NextDayOpTimerGap : " +
                                                  previousDayFb4HCalcRecord.NextDayOpTimerGap);

                            // The previous day's usage is recomputed so that it includes the new
                            // NextDayOpTimerGap, then both previous-day records are saved
                            // immediately.
                            previousDayFb4HSummary.UsageTimeCounter =
                                _fb4HCalculator.CalculateUsageTime(previousDayFb4HCalcRecord);
                            _logger.File(LogTag, "Updated previous day fb4h record with usagetimecounter : " + previousDayFb4HSummary.UsageTimeCounter);

                            _fb4HDataManager.SaveFb4HCalculationDetails(previousDayFb4HCalcRecord);
                            _fb4HDataManager.SaveFb4HSummary(previousDayFb4HSummary);
                        }
                        else
                        {
                            _logger.File(LogTag, "Calculate current day fb4h record usagetimecounter ");
                        }
                    }
                    else
                    {
                        // No previous-day data is available, so today's record keeps only the
                        // timer from this batch.
                        currentDayFb4HCalcRecord.LastKnownOpTimer = operationTimer;
                        _logger.File(LogTag, "Updated current day fb4h record with LastKnownOpTimer : " +
                                              currentDayFb4HCalcRecord.LastKnownOpTimer);
                    }
                }
                else
                {
                    // On later batches of the same day, only the last known timer advances;
                    // FirstKnownOpTimer keeps the value from the first batch.
                    currentDayFb4HCalcRecord.LastKnownOpTimer = operationTimer;
                    _logger.File(LogTag, "Updated current day fb4h record with LastKnownOpTimer : " +
                                          currentDayFb4HCalcRecord.LastKnownOpTimer);
                }

                // Today's usage comes from the calculator working on the updated timer fields,
                // including any PreviousDayOpTimerGap.
                var usageTime = _fb4HCalculator.CalculateUsageTime(currentDayFb4HCalcRecord);

                // Caps usage at the minutes elapsed today; for example, a computed 700 at 10:00
                // (600 minutes) is stored as 600.
                if (usageTime <= totalMinsOver)
                {
                    currentDayFb4HSummaryRecord.UsageTimeCounter = usageTime;
                }
                else
                {
                    currentDayFb4HSummaryRecord.UsageTimeCounter = totalMinsOver;
                }

                _logger.File(LogTag, "Updated current day fb4h record with usagetimecounter : " + currentDayFb4HSummaryRecord.UsageTimeCounter);

                
                // Order matters. This step fills the per-package median lists read by
                // FillSoundDistributionLevels. FillListeningEffortCalculationData adds this batch
                // to the minute counters, and the next two steps use those counters to choose
                // between windless and windnoise data.
                FillMedianAndAverageDbData(fb4HPackages, ref currentDayFb4HSummaryRecord);
                FillListeningEffortCalculationData(fb4HPackages, ref currentDayFb4HCalcRecord, ref currentDayFb4HSummaryRecord);
                FillMaximumDbForTheDay(fb4HPackages, ref currentDayFb4HSummaryRecord, ref currentDayFb4HCalcRecord);
                FillSoundDistributionLevels(ref currentDayFb4HSummaryRecord, ref currentDayFb4HCalcRecord);

                var configFile = _configFileManager.GetConfigFile();

                // Own-voice communication data is gathered only when the config file exists and
                // enables own voice detection training; otherwise the OVD lists and
                // CommunicationBar are left untouched.
                if (null != configFile && configFile.OwnVoiceDetectionTraining)
                {
                    FillCommunicationBarValue(fb4HPackages, ref currentDayFb4HSummaryRecord, ref currentDayFb4HCalcRecord);

                }

                // Both current-day records are saved only after every step has succeeded.
                _fb4HDataManager.SaveFb4HCalculationDetails(currentDayFb4HCalcRecord);
                _fb4HDataManager.SaveFb4HSummary(currentDayFb4HSummaryRecord);

                return EnumFb4HCalculationStatus.Success;
            }
            catch (Exception e)
            {
                // Failure makes StartFb4HOperations skip the completion callback; today's records
                // are not saved in this case.
                _logger.File(LogTag, "Exception while calculating fitbit data" + e.Message);
                return EnumFb4HCalculationStatus.Failure;
                
            }
        }

        /// <summary>
        /// Removes all eleven per-day keys so that accumulation restarts for the new day.
        /// </summary>
        private void ClearSharedPreferencesValues()
        {
            _sharedPreference.ClearValue(MeanIndexKey);
            _sharedPreference.ClearValue(WindlessMeanValuesKey);
            _sharedPreference.ClearValue(AllWindlessNoiseLevelsKey);
            _sharedPreference.ClearValue(AllPackageWindlessMeanValuesKey);
            _sharedPreference.ClearValue(WindlessOvdValuesKey);
            _sharedPreference.ClearValue(WindlessMax);
            _sharedPreference.ClearValue(WindnoiseMeanValuesKey);
            _sharedPreference.ClearValue(AllWindnoiseNoiseLevelsKey);
            _sharedPreference.ClearValue(AllPackageWindnoiseMeanValuesKey);
            _sharedPreference.ClearValue(WindnoiseOvdValuesKey);
            _sharedPreference.ClearValue(WindnoiseMax);
        }

        /// <summary>
        /// Uses the per-batch medians collected today, choosing windless data when the day has any
        /// windless minutes and windnoise data otherwise. FillMedianAndAverageDbData must already
        /// have appended this batch's median to that list.
        /// </summary>
        private void FillSoundDistributionLevels(ref Fb4HSummary currentDayFb4HSummaryRecord, ref Fb4HCalculationDetails currentDayFb4HCalcRecord)
        {

            var allNoiseLevels = currentDayFb4HCalcRecord.WindlessMinutes > 0 ? _sharedPreference
                .GetValueAsList(AllPackageWindlessMeanValuesKey)
                .Select(int.Parse).ToList() : _sharedPreference
                .GetValueAsList(AllPackageWindnoiseMeanValuesKey)
                .Select(int.Parse).ToList();

            int quiet, moderate, noisy;

            // The calculator splits the median list into quiet, moderate and noisy counts, which
            // become the summary's Low, Moderate and High.
            _fb4HCalculator.CalculateSoundLevelDistribution(allNoiseLevels,
                out quiet,
                out moderate,
                out noisy);

            currentDayFb4HSummaryRecord.Low = quiet;
            currentDayFb4HSummaryRecord.Moderate = moderate;
            currentDayFb4HSummaryRecord.High = noisy;
        }

        /// <summary>
        /// Keeps a running daily maximum level in shared preferences and writes it to MaximumdB.
        /// The windless or windnoise track is chosen by the day's cumulative windless minutes, not
        /// by this batch alone.
        /// </summary>
        private void FillMaximumDbForTheDay(List<Fb4HPackage> fb4HPackages,
            ref Fb4HSummary currentDayFb4HSummaryRecord,
            ref Fb4HCalculationDetails currentDayFb4HCalcRecord)
        {
            var windlessMaxLevels = new List<int>();
            var windnoiseMaxLevels = new List<int>();

            foreach (var fb4HPackage in fb4HPackages)
            {
                // Packages with Wind at or below 0.1 go to the windless list and all others to the
                // windnoise list; the same split is used in every Fill* step.
                if (fb4HPackage.Wind <= 0.1)
                {
                    windlessMaxLevels.Add(fb4HPackage.LevelMax);
                }
                else
                {
                    windnoiseMaxLevels.Add(fb4HPackage.LevelMax);
                }
            }

            var maxDb = 0;

            // WindlessMinutes already includes this batch, because
            // FillListeningEffortCalculationData runs first.
            if (currentDayFb4HCalcRecord.WindlessMinutes > 0)
            {
                var currentMax = _fb4HCalculator.CalculateMaximumDb(windlessMaxLevels);
                var maxDbString = _sharedPreference.GetValue(WindlessMax);

                if (string.IsNullOrEmpty(maxDbString))
                {
                    _sharedPreference.SetValue(WindlessMax, currentMax.ToString());
                    maxDb = currentMax;
                }
                else
                {
                    int maxDbNumber;
                    // An unparsable stored value leaves maxDbNumber at 0, so any positive batch
                    // maximum replaces it.
                    int.TryParse(maxDbString, out maxDbNumber);

                    if (currentMax > maxDbNumber)
                    {
                        _sharedPreference.SetValue(WindlessMax, currentMax.ToString());
                        maxDb = currentMax;
                    }
                    else
                    {
                        maxDb = maxDbNumber;
                    }
                }
            }
            else
            {
                var currentMax = _fb4HCalculator.CalculateMaximumDb(windnoiseMaxLevels);
                var maxDbString = _sharedPreference.GetValue(WindnoiseMax);

                if (string.IsNullOrEmpty(maxDbString))
                {
                    _sharedPreference.SetValue(WindnoiseMax, currentMax.ToString());
                    maxDb = currentMax;
                }
                else
                {
                    int maxDbNumber;
                    int.TryParse(maxDbString, out maxDbNumber);

                    if (currentMax > maxDbNumber)
                    {
                        _sharedPreference.SetValue(WindnoiseMax, currentMax.ToString());
                        maxDb = currentMax;
                    }
                    else
                    {
                        maxDb = maxDbNumber;
                    }
                }
            }

            // For example, a stored 92 and a batch maximum of 88 give MaximumdB 92 with the stored
            // value unchanged; a batch maximum of 95 stores and reports 95.
            currentDayFb4HSummaryRecord.MaximumdB = maxDb;
        }

        /// <summary>
        /// Updates four kinds of shared-preference state from the batch's mean levels: the current
        /// half-hour slice lists, the whole-day lists, and one per-batch median for the sound
        /// distribution. From these it sets the slice's Mean field and the day's AveragedB.
        /// </summary>
        private void FillMedianAndAverageDbData(List<Fb4HPackage> fb4HPackages, ref Fb4HSummary currentDayFb4HSummaryRecord)
        {
            var windlessNoiseLevels = new List<string>();
            var windnoiseNoiseLevels = new List<string>();

            foreach (var fb4HPackage in fb4HPackages)
            {
                var levelMean = fb4HPackage.LevelMean;

                if (fb4HPackage.Wind <= 0.1)
                {
                    windlessNoiseLevels.Add(levelMean.ToString());
                }
                else
                {
                    windnoiseNoiseLevels.Add(levelMean.ToString());
                }
            }

            // The day is divided into 48 half-hour slices; the slice lists hold only values
            // gathered within the current slice.
            var currentMeanIndex = GetMeanIndex();
            var savedMeanIndex = _sharedPreference.GetValue(MeanIndexKey);

            // No slice has been recorded yet today, so the slice lists start with this batch's
            // values.
            if (string.IsNullOrEmpty(savedMeanIndex))
            {
                _sharedPreference.SetValue(MeanIndexKey, currentMeanIndex);
                _sharedPreference.SetValueAsList(WindlessMeanValuesKey, windlessNoiseLevels);
                _sharedPreference.SetValueAsList(WindnoiseMeanValuesKey, windnoiseNoiseLevels);
            }
            else if (savedMeanIndex == currentMeanIndex)
            {
                // An empty saved list reads as null, so a slice that started with no values for one
                // wind type starts that list with this batch's values.
                var savedWindlessNoiseLevels = _sharedPreference.GetValueAsList(WindlessMeanValuesKey) ?? new List<string>();
                if (windlessNoiseLevels.Count > 0)
                {
                    savedWindlessNoiseLevels.AddRange(windlessNoiseLevels);
                    _sharedPreference.SetValueAsList(WindlessMeanValuesKey, savedWindlessNoiseLevels);
                }

                var savedWindnoiseNoiseLevels = _sharedPreference.GetValueAsList(WindnoiseMeanValuesKey) ?? new List<string>();
                if (windnoiseNoiseLevels.Count > 0)
                {
                    savedWindnoiseNoiseLevels.AddRange(windnoiseNoiseLevels);
                    _sharedPreference.SetValueAsList(WindnoiseMeanValuesKey, savedWindnoiseNoiseLevels);
                }
            }
            else if (savedMeanIndex != currentMeanIndex)
            {
                _sharedPreference.SetValue(MeanIndexKey, currentMeanIndex);
                _sharedPreference.SetValueAsList(WindlessMeanValuesKey, windlessNoiseLevels);
                _sharedPreference.SetValueAsList(WindnoiseMeanValuesKey, windnoiseNoiseLevels);
            }

            // Whole-day level lists are never reset within the day and grow with every batch;
            // AveragedB and listening effort are computed from them.
            var allWindlessNoiseLevels = _sharedPreference.GetValueAsList(AllWindlessNoiseLevelsKey);
            var allWindnoiseNoiseLevels = _sharedPreference.GetValueAsList(AllWindnoiseNoiseLevelsKey);

            if (null == allWindlessNoiseLevels)
            {
                _sharedPreference.SetValueAsList(AllWindlessNoiseLevelsKey, windlessNoiseLevels);
            }
            else
            {
                allWindlessNoiseLevels.AddRange(windlessNoiseLevels);
                _sharedPreference.SetValueAsList(AllWindlessNoiseLevelsKey, allWindlessNoiseLevels);
            }

            if (null == allWindnoiseNoiseLevels)
            {
                _sharedPreference.SetValueAsList(AllWindnoiseNoiseLevelsKey, windnoiseNoiseLevels);
            }
            else
            {
                allWindnoiseNoiseLevels.AddRange(windnoiseNoiseLevels);
                _sharedPreference.SetValueAsList(AllWindnoiseNoiseLevelsKey, allWindnoiseNoiseLevels);
            }

            // One median per batch is added to the per-package list. Windless values are
            // preferred; the windnoise median is used only when the batch has no windless package.
            if (windlessNoiseLevels.Count > 0)
            {
                var windlessNoiseLevelsToInt = windlessNoiseLevels.Select(int.Parse).ToList();
                var windlessMedian = _fb4HCalculator.CalculateMedian(windlessNoiseLevelsToInt);

                var allPackageWindlessMeanValues =_sharedPreference
                    .GetValueAsList(AllPackageWindlessMeanValuesKey);

                if (null == allPackageWindlessMeanValues)
                {
                    _sharedPreference.SetValueAsList(AllPackageWindlessMeanValuesKey,
                        new List<string>{windlessMedian.ToString()});
                }
                else
                {
                    allPackageWindlessMeanValues.AddRange(new List<string> { windlessMedian.ToString() });
                    _sharedPreference.SetValueAsList(AllPackageWindlessMeanValuesKey,
                        allPackageWindlessMeanValues);
                }
            } 
            else
            {
                // Reached only when every package in this batch is windnoise.
                var windnoiseNoiseLevelsToInt = windnoiseNoiseLevels.Select(int.Parse).ToList();
                var windnoiseMedian = _fb4HCalculator.CalculateMedian(windnoiseNoiseLevelsToInt);

                var allPackageWindnoiseMeanValues = _sharedPreference
                    .GetValueAsList(AllPackageWindnoiseMeanValuesKey);

                if (null == allPackageWindnoiseMeanValues)
                {
                    _sharedPreference.SetValueAsList(AllPackageWindnoiseMeanValuesKey,
                        new List<string> {windnoiseMedian.ToString()});
                }
                else
                {
                    allPackageWindnoiseMeanValues.AddRange(new List<string> { windnoiseMedian.ToString() });
                    _sharedPreference.SetValueAsList(AllPackageWindnoiseMeanValuesKey,
                        allPackageWindnoiseMeanValues);
                }
            }

            List<int> noiseLevels;

            // The slice median uses windless values when the current slice has any, and windnoise
            // values otherwise.
            var windlessMeanValues = _sharedPreference.GetValueAsList(WindlessMeanValuesKey);

            if (windlessMeanValues?.Count > 0)
            {
                noiseLevels = windlessMeanValues.Select(int.Parse).ToList();
            }
            else
            {
                noiseLevels = _sharedPreference.GetValueAsList(WindnoiseMeanValuesKey)
                    .Select(int.Parse).ToList();
            }

            // The median is written into the MeanN field of the current slice; repeated batches in
            // the same slice overwrite it with a median over all of that slice's values so far.
            if (null != noiseLevels && noiseLevels.Count > 0)
            {
                var median = _fb4HCalculator.CalculateMedian(noiseLevels);
                UpdateMean(median, currentMeanIndex, ref currentDayFb4HSummaryRecord);
            }

            // AveragedB is averaged over all of today's windless levels when there are any,
            // otherwise over all windnoise levels.
            var windlessNoise = _sharedPreference.GetValueAsList(AllWindlessNoiseLevelsKey);

            if (windlessNoise?.Count > 0)
            {
                if (null != windlessNoise && windlessNoise.Count > 0)
                {
                    var windlessNoiseLevelsToInt = windlessNoise.Select(int.Parse).ToList();
                    currentDayFb4HSummaryRecord.AveragedB =
                        _fb4HCalculator.CalculateAverageDb(windlessNoiseLevelsToInt);
                }
            }
            else
            {
                var windnoise = _sharedPreference.GetValueAsList(AllWindnoiseNoiseLevelsKey);

                if (null != windnoise && windnoise.Count > 0)
                {
                    var windnoiseLevels = windnoise.Select(int.Parse).ToList();
                    currentDayFb4HSummaryRecord.AveragedB = _fb4HCalculator.CalculateAverageDb(windnoiseLevels);
                }
            }
        }

        /// <summary>
        /// Each package counts as one minute. Per-class raw counts are added to the day's
        /// cumulative windless or windnoise counters in the calculation record, and listening
        /// effort is computed from the record and the day's noise levels once enough minutes exist.
        /// </summary>
        private void FillListeningEffortCalculationData(List<Fb4HPackage> fb4HPackages,
            ref Fb4HCalculationDetails fbCalcRecord,
            ref Fb4HSummary fbSummaryRecord)
        {
            var tempWindless1 = 0;
            var tempWindless2 = 0;
            var tempWindless3 = 0;
            var tempWindless4 = 0;
            var tempWindless5 = 0;
            var tempWindless6 = 0;
            var tempWindnoise1 = 0;
            var tempWindnoise2 = 0;
            var tempWindnoise3 = 0;
            var tempWindnoise4 = 0;
            var tempWindnoise5 = 0;
            var tempWindnoise6 = 0;
            var tempWindlessMinuteCounter = 0;
            var tempWindnoiseMinuteCounter = 0;

            foreach (var fb4HPackage in fb4HPackages)
            {
                // Class1Raw to Class6Raw map to speech in quiet, speech in noise, noise, music,
                // car and quiet, matching the order used in GetDominantListeningSituations.
                if (fb4HPackage.Wind <= 0.1)
                {
                    tempWindlessMinuteCounter++;
                    tempWindless1 += fb4HPackage.Class1Raw;
                    tempWindless2 += fb4HPackage.Class2Raw;
                    tempWindless3 += fb4HPackage.Class3Raw;
                    tempWindless4 += fb4HPackage.Class4Raw;
                    tempWindless5 += fb4HPackage.Class5Raw;
                    tempWindless6 += fb4HPackage.Class6Raw;
                }
                else
                {
                    tempWindnoiseMinuteCounter++;
                    tempWindnoise1 += fb4HPackage.Class1Raw;
                    tempWindnoise2 += fb4HPackage.Class2Raw;
                    tempWindnoise3 += fb4HPackage.Class3Raw;
                    tempWindnoise4 += fb4HPackage.Class4Raw;
                    tempWindnoise5 += fb4HPackage.Class5Raw;
                    tempWindnoise6 += fb4HPackage.Class6Raw;
                }
            }

            // These are cumulative daily totals; the calculation record is new on the first batch
            // of a day, so the counters restart at that point.
            fbCalcRecord.WindlessMinutes += tempWindlessMinuteCounter;
            fbCalcRecord.WindnoiseMinutes += tempWindnoiseMinuteCounter;

            fbCalcRecord.WindlessSpeechInQuietMinutes += tempWindless1;
            fbCalcRecord.WindlessSpeechInNoiseMinutes += tempWindless2;
            fbCalcRecord.WindlessNoiseMinutes += tempWindless3;
            fbCalcRecord.WindlessMusicMinutes += tempWindless4;
            fbCalcRecord.WindlessCarMinutes += tempWindless5;
            fbCalcRecord.WindlessQuietMinutes += tempWindless6;
            fbCalcRecord.WindnoiseSpeechInQuietMinutes += tempWindnoise1;
            fbCalcRecord.WindnoiseSpeechInNoiseMinutes += tempWindnoise2;
            fbCalcRecord.WindnoiseNoiseMinutes += tempWindnoise3;
            fbCalcRecord.WindnoiseMusicMinutes += tempWindnoise4;
            fbCalcRecord.WindnoiseCarMinutes += tempWindnoise5;
            fbCalcRecord.WindnoiseQuietMinutes += tempWindnoise6;

            // Listening effort is calculated only after at least 240 packaged minutes exist for
            // the day, for example on the 16th batch of 15 packages.
            if (fbCalcRecord.WindlessMinutes + fbCalcRecord.WindnoiseMinutes >= 240)
            {
                var noiseLevels = new List<float>();

                // The noise track is chosen in the same way as in the other Fill* steps; if the
                // chosen list is missing or empty, an empty list goes to the calculator.
                if (fbCalcRecord.WindlessMinutes > 0)
                {
                    var windlessNoiseLevels = _sharedPreference.GetValueAsList(AllWindlessNoiseLevelsKey);

                    if (null != windlessNoiseLevels && windlessNoiseLevels.Count > 0)
                    {
                        noiseLevels = windlessNoiseLevels.Select(float.Parse).ToList();
                    }
                }
                else
                {
                    var windnoiseNoiseLevels = _sharedPreference.GetValueAsList(AllWindnoiseNoiseLevelsKey);

                    if (null != windnoiseNoiseLevels && windnoiseNoiseLevels.Count > 0)
                    {
                        noiseLevels = windnoiseNoiseLevels.Select(float.Parse).ToList();
                    }
                }

                // Recalculated on every batch once the threshold is reached, so the value follows
                // the growing whole-day lists.
                fbSummaryRecord.ListeningEffort =
                    _fb4HCalculator.CalculateListeningEffort(noiseLevels, fbCalcRecord);

                // Only the first transition to available sets the UI flag; later batches keep
                // updating the value without flagging.
                if (!fbSummaryRecord.IsListeningEffortAvailable)
                {
                    fbSummaryRecord.IsListeningEffortAvailable = true;
                    _notifyUiAboutListeningEffort = true;
                }
            }
        }

        /// <summary>
        /// Returns every listening situation whose raw count equals the highest count in the
        /// package. For example, counts 3,5,5,0,0,1 return SpeechInNoise and Noise, and a package
        /// with all counts 0 returns all six.
        /// </summary>
        private List<EnumListeningSituation> GetDominantListeningSituations(Fb4HPackage fb4HPackage)
        {
            var listeningSituationCountDictionary = new Dictionary<EnumListeningSituation, int>
            {
                {EnumListeningSituation.SpeechInQuiet, fb4HPackage.Class1Raw},
                {EnumListeningSituation.SpeechInNoise, fb4HPackage.Class2Raw},
                {EnumListeningSituation.Noise, fb4HPackage.Class3Raw},
                {EnumListeningSituation.Music, fb4HPackage.Class4Raw},
                {EnumListeningSituation.Car, fb4HPackage.Class5Raw},
                {EnumListeningSituation.Quiet, fb4HPackage.Class6Raw}
            };

            var maxCount = 0;
            var minuteListeningSituations = new List<EnumListeningSituation>();
            
            // The >= comparison against a start of 0 means maxCount ends as the highest count even
            // when that count is 0.
            foreach (var listeningSituationCount in listeningSituationCountDictionary)
            {
                if (listeningSituationCount.Value >= maxCount)
                {
                    maxCount = listeningSituationCount.Value;
                }
            }

            foreach (var listeningSituationCount in listeningSituationCountDictionary)
            {
                if (listeningSituationCount.Value == maxCount)
                {
                    minuteListeningSituations.Add(listeningSituationCount.Key);
                }
            }

            return minuteListeningSituations;
        }

        /// <summary>
        /// Collects own-voice values from packages with one clear dominant situation other than car
        /// or music, adds them to the day's stored lists, and, once 240 minutes exist, derives the
        /// communication bar percentage.
        /// </summary>
        private void FillCommunicationBarValue(List<Fb4HPackage> fb4HPackages,
            ref Fb4HSummary currentDayFb4HSummaryRecord,
            ref Fb4HCalculationDetails currentDayFb4HCalcRecord)
        {
            var tempWindlessOvdLevels = new List<string>();
            var tempWindnoiseOvdLevels = new List<string>();

            foreach (var fb4HPackage in fb4HPackages)
            {
                var listeningSituations = GetDominantListeningSituations(fb4HPackage);

                // Packages with tied dominant situations are skipped entirely, as are those
                // dominated by car or music.
                if (listeningSituations.Count == 1)
                {
                    if (listeningSituations[0] != EnumListeningSituation.Car &&
                        listeningSituations[0] != EnumListeningSituation.Music)
                    {
                        if (fb4HPackage.Wind <= 0.1)
                        {
                            tempWindlessOvdLevels.Add(fb4HPackage.OwnVoiceRaw.ToString());
                        }
                        else
                        {
                            tempWindnoiseOvdLevels.Add(fb4HPackage.OwnVoiceRaw.ToString());
                        }
                    }
                }
            }

            // A missing list is created from this batch's values; an existing one is extended, so
            // the lists cover the whole day.
            var windlessOvdValues = _sharedPreference.GetValueAsList(WindlessOvdValuesKey);
            var windnoiseOvdValues = _sharedPreference.GetValueAsList(WindnoiseOvdValuesKey);

            if (null == windlessOvdValues)
            {
                _sharedPreference.SetValueAsList(WindlessOvdValuesKey, tempWindlessOvdLevels);
            }
            else
            {
                windlessOvdValues.AddRange(tempWindlessOvdLevels);
                _sharedPreference.SetValueAsList(WindlessOvdValuesKey, windlessOvdValues);
            }

            if (null == windnoiseOvdValues)
            {
                _sharedPreference.SetValueAsList(WindnoiseOvdValuesKey, tempWindnoiseOvdLevels);
            }
            else
            {
                windnoiseOvdValues.AddRange(tempWindnoiseOvdLevels);
                _sharedPreference.SetValueAsList(WindnoiseOvdValuesKey, windnoiseOvdValues);
            }

            // Uses the minute counters already updated for this batch by
            // FillListeningEffortCalculationData.
            var totalMinutes = currentDayFb4HCalcRecord.WindlessMinutes + currentDayFb4HCalcRecord.WindnoiseMinutes;

            if (totalMinutes >= 240)
            {
                _logger.File(LogTag, "total mins : " + totalMinutes + " Calculate communication bar value ");

                //Calculate and update
                var ovdList = new List<int>();

                // Prefers windless own-voice values when the day has any windless minutes; if the
                // chosen list is empty, an empty list goes to the calculator.
                if (currentDayFb4HCalcRecord.WindlessMinutes > 0)
                {
                    var windlessOvd = _sharedPreference.GetValueAsList(WindlessOvdValuesKey);

                    if (null != windlessOvd && windlessOvd.Count > 0)
                    {
                        ovdList = windlessOvd.Select(int.Parse).ToList();
                    }
                }
                else
                {
                    var windnoiseOvd = _sharedPreference.GetValueAsList(WindnoiseOvdValuesKey);

                    if (null != windnoiseOvd && windnoiseOvd.Count > 0)
                    {
                        ovdList = windnoiseOvd.Select(int.Parse).ToList();
                    }
                }

                var activityPattern = _fb4HCalculator.CalculateActivityPattern(ovdList);

                // The activity pattern is scaled to a percentage and truncated; for example, 0.456
                // becomes 45.
                currentDayFb4HSummaryRecord.CommunicationBar = (int)(activityPattern * 100);
                //Update of communication bar is enough when it is calculated for the first time 
                if (!currentDayFb4HSummaryRecord.IsCommunicationBarAvailable)
                {
                    currentDayFb4HSummaryRecord.IsCommunicationBarAvailable = true;
                }
            }
        }

        /// <summary>
        /// Finds yesterday's calculation record by formatting the day before as a key with the same
        /// pattern used when records are saved.
        /// </summary>
        private Fb4HCalculationDetails GetPreviousDayFb4HCalculationDetails(string currentDate)
        {
            var currentCulture = CultureInfo.CurrentCulture.Name;

            // For cultures starting with "ar-" or "th-", the current time is used instead of
            // parsing currentDate. The date string was formatted in the current culture, whose
            // calendar can differ from the Gregorian one that the invariant parse expects.
            var currentDateTime = currentCulture != null &&
                (currentCulture.StartsWith("ar-", StringComparison.Ordinal) ||
                 currentCulture.StartsWith("th-", StringComparison.Ordinal))
                ? DateTime.Now
                : DateTime.ParseExact(currentDate, DateFormat, CultureInfo.InvariantCulture);

            // The previous date is formatted in the current culture, just as currentDate was, so
            // the key matches how that day's record was stored.
            var previousDateString = currentDateTime.AddDays(-1).ToString(DateFormat);

            return _fb4HDataManager.GetFb4HCalculationDetails(previousDateString);
        }

        /// <summary>
        /// Same date handling as GetPreviousDayFb4HCalculationDetails, but looks up yesterday's
        /// summary record.
        /// </summary>
        private Fb4HSummary GetPreviousDayFb4HSummary(string currentDate)
        {
            var currentCulture = CultureInfo.CurrentCulture.Name;

            var currentDateTime = currentCulture != null &&
                (currentCulture.StartsWith("ar-", StringComparison.Ordinal) ||
                 currentCulture.StartsWith("th-", StringComparison.Ordinal))
                ? DateTime.Now
                : DateTime.ParseExact(currentDate, DateFormat, CultureInfo.InvariantCulture);

            var previousDateString = currentDateTime.AddDays(-1).ToString(DateFormat);

            return _fb4HDataManager.GetFb4HSummary(previousDateString);
        }

        /// <summary>
        /// Maps the current time to a half-hour slice key from Mean1 to Mean48. For example, 00:00
        /// to 00:29 gives Mean1, 13:45 (825 minutes) gives 825/30 + 1 = Mean28, and 23:59 (1439)
        /// gives Mean48.
        /// </summary>
        private string GetMeanIndex()
        {
            var totalDayInMins = TotalMinsOver();
            var timeSliceIndex = (totalDayInMins/30) + 1;

            return "Mean" + timeSliceIndex;
        }
        private int TotalMinsOver()
        {
             // Formatting and re-parsing with a minutes-only pattern drops the seconds, so the
             // result is whole minutes.
             const string dateFormat = "MMddyyyy H:mm";
             var currentDateTime = DateTime.ParseExact(DateTime.Now.ToString(dateFormat), dateFormat, CultureInfo.InvariantCulture);
            
            var hourComponent = currentDateTime.Hour;
            var minuteComponent = currentDateTime.Minute;

            // Minutes since midnight, from 0 to 1439; for example, 13:45 gives 825.
            return (hourComponent * 60) + minuteComponent;
        }

        /// <summary>
        /// Writes the median into the slice field named by the index; every index that GetMeanIndex
        /// can produce (Mean1 to Mean48) has a case, and any other string leaves the record
        /// unchanged.
        /// </summary>
        private void UpdateMean(int currentMean, string currentMeanIndex, ref Fb4HSummary fb4HSummary)
        {
            switch (currentMeanIndex)
            {
                case "Mean1":
                    fb4HSummary.Mean1 = currentMean;
                    break;
                case "Mean2":
                    fb4HSummary.Mean2 = currentMean;
                    break;
                case "Mean3":
                    fb4HSummary.Mean3 = currentMean;
                    break;
                case "Mean4":
                    fb4HSummary.Mean4 = currentMean;
                    break;
                case "Mean5":
                    fb4HSummary.Mean5 = currentMean;
                    break;
                case "Mean6":
                    fb4HSummary.Mean6 = currentMean;
                    break;
                case "Mean7":
                    fb4HSummary.Mean7 = currentMean;
                    break;
                case "Mean8":
                    fb4HSummary.Mean8 = currentMean;
                    break;
                case "Mean9":
                    fb4HSummary.Mean9 = currentMean;
                    break;
                case "Mean10":
                    fb4HSummary.Mean10 = currentMean;
                    break;
                case "Mean11":
                    fb4HSummary.Mean11 = currentMean;
                    break;
                case "Mean12":
                    fb4HSummary.Mean12 = currentMean;
                    break;
                case "Mean13":
                    fb4HSummary.Mean13 = currentMean;
                    break;
                case "Mean14":
                    fb4HSummary.Mean14 = currentMean;
                    break;
                case "Mean15":
                    fb4HSummary.Mean15 = currentMean;
                    break;
                case "Mean16":
                    fb4HSummary.Mean16 = currentMean;
                    break;
                case "Mean17":
                    fb4HSummary.Mean17 = currentMean;
                    break;
                case "Mean18":
                    fb4HSummary.Mean18 = currentMean;
                    break;
                case "Mean19":
                    fb4HSummary.Mean19 = currentMean;
                    break;
                case "Mean20":
                    fb4HSummary.Mean20 = currentMean;
                    break;
                case "Mean21":
                    fb4HSummary.Mean21 = currentMean;
                    break;
                case "Mean22":
                    fb4HSummary.Mean22 = currentMean;
                    break;
                case "Mean23":
                    fb4HSummary.Mean23 = currentMean;
                    break;
                case "Mean24":
                    fb4HSummary.Mean24 = currentMean;
                    break;
                case "Mean25":
                    fb4HSummary.Mean25 = currentMean;
                    break;
                case "Mean26":
                    fb4HSummary.Mean26 = currentMean;
                    break;
                case "Mean27":
                    fb4HSummary.Mean27 = currentMean;
                    break;
                case "Mean28":
                    fb4HSummary.Mean28 = currentMean;
                    break;
                case "Mean29":
                    fb4HSummary.Mean29 = currentMean;
                    break;
                case "Mean30":
                    fb4HSummary.Mean30 = currentMean;
                    break;
                case "Mean31":
                    fb4HSummary.Mean31 = currentMean;
                    break;
                case "Mean32":
                    fb4HSummary.Mean32 = currentMean;
                    break;
                case "Mean33":
                    fb4HSummary.Mean33 = currentMean;
                    break;
                case "Mean34":
                    fb4HSummary.Mean34 = currentMean;
                    break;
                case "Mean35":
                    fb4HSummary.Mean35 = currentMean;
                    break;
                case "Mean36":
                    fb4HSummary.Mean36 = currentMean;
                    break;
                case "Mean37":
                    fb4HSummary.Mean37 = currentMean;
                    break;
                case "Mean38":
                    fb4HSummary.Mean38 = currentMean;
                    break;
                case "Mean39":
                    fb4HSummary.Mean39 = currentMean;
                    break;
                case "Mean40":
                    fb4HSummary.Mean40 = currentMean;
                    break;
                case "Mean41":
                    fb4HSummary.Mean41 = currentMean;
                    break;
                case "Mean42":
                    fb4HSummary.Mean42 = currentMean;
                    break;
                case "Mean43":
                    fb4HSummary.Mean43 = currentMean;
                    break;
                case "Mean44":
                    fb4HSummary.Mean44 = currentMean;
                    break;
                case "Mean45":
                    fb4HSummary.Mean45 = currentMean;
                    break;
                case "Mean46":
                    fb4HSummary.Mean46 = currentMean;
                    break;
                case "Mean47":
                    fb4HSummary.Mean47 = currentMean;
                    break;
                case "Mean48":
                    fb4HSummary.Mean48 = currentMean;
                    break;
            }
        }

        /// <summary>
        /// Decides which ear the master instrument is on by comparing its id string with the
        /// configured left and right RF addresses.
        /// </summary>
        private EnumEarSide GetEarSide(string hiId)
        {
            // The configuration manager is resolved in a short-lived scope and kept in a field; it
            // is used only after the scope is disposed.
            using (var scope = AutofacContainer.IoCContainer.BeginLifetimeScope())
            {
                _configurationManager = scope.Resolve<IFoundationConfigurationManager>();
            }

            // The left address is checked first, so an id equal to both addresses is reported as
            // LeftEar.
            if (hiId.Equals(_configurationManager.RfAddressLeft))
            {
                return EnumEarSide.LeftEar;
            }

            if (hiId.Equals(_configurationManager.RfAddressRight))
            {
                return EnumEarSide.RightEar;
            }

            // An id that matches neither configured address is reported as BothEars.
            return EnumEarSide.BothEars;
        }
    }
}
