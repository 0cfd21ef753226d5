/*
 * Polls the active program characteristic of each paired side on a System.Threading.Timer. The
 * parsed results go into a per-side dictionary guarded by _lock, and each result is forwarded to
 * an AAD manager taken from the container. StartActiveProgramInfoTimer creates or re-arms the
 * timer, and the callback disarms it once PairedHis is empty. The dictionary is loaded from the
 * ActiveProgramInfo table on first access. SaveActiveProgramInfo writes only that table and leaves
 * the in-memory dictionary as it is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Autofac;
using BluetoothLE.Core.BusinessLayer.AnswerParser;
using BluetoothLE.Core.BusinessLayer.Configuration;
using BluetoothLE.Core.BusinessLayer.DataStructures.ActiveProgramInfo;
using BluetoothLE.Core.BusinessLayer.Manager;
using Foundation.Core.BusinessLayer.Configuration;
using Foundation.Core.BusinessLayer.Logger;
using SQLite;

namespace BluetoothLE.Core.BusinessLayer.Communication
{
    /// <summary>
    /// Reads the active program info (layout in BleAnswerParser) of each paired side one second
    /// after the last control write, then every 30 seconds (the AAD period) until no side is
    /// paired. Each read is kept as the side's latest info and, while AAD is allowed, handed to
    /// IAadManager.SendAadCommandPeriodically. SaveActiveProgramInfo persists the info in the
    /// SQLite database at AppData.DbPath; the saved info is the latest until the first read after
    /// a restart.
    /// </summary>
    public class ActiveProgramInfoManager : IActiveProgramInfoManager
    {
        private const string LogTag = "ActiveProgramInfoManager";
        /// <summary>
        /// Due time and period are in milliseconds, as System.Threading.Timer takes them.
        /// </summary>
        private const int FirstReadDelay = 1000;
        private const int ReadPeriod = 30000;

        /// <summary>
        /// The readable active program info characteristic, in service ServiceUuid.
        /// </summary>
        public const string CharacteristicUuid = "8B82A7B1-0F0C-40BB-B422-3770FA72A864";

        public static string ServiceUuid => Services.TaltalinHi;

        private readonly IBleAdapter _bleAdapter;
        private readonly PairedHis _pairedHis;
        private readonly IBleAnswerParser _bleAnswerParser;
        private readonly ILogger _logger;
        private readonly object _lock = new object();

        private Dictionary<EnumEarSide, ActiveProgramInfo> _latest;
        private System.Threading.Timer _timer;
        private IAadManager _aadManager;
        /// <summary>
        /// 0 while idle and 1 while a read pass runs; it is only changed through
        /// Interlocked.Exchange.
        /// </summary>
        private int _isReading;

        public ActiveProgramInfoManager(IBleAdapter bleAdapter, PairedHis pairedHis, IBleAnswerParser bleAnswerParser, ILogger logger)
        {
            _bleAdapter = bleAdapter;
            _pairedHis = pairedHis;
            _bleAnswerParser = bleAnswerParser;
            _logger = logger;
        }

        public void StartActiveProgramInfoTimer()
        {
            lock (_lock)
            {
                // Change restarts the countdown, so each call pushes the next read back. Calls at
                // 0 s and 0.5 s give a first read at 1.5 s, then one every 30 s.
                if (_timer == null)
                    _timer = new System.Threading.Timer(ReadActiveProgramInfo, null, FirstReadDelay, ReadPeriod);
                else
                    _timer.Change(FirstReadDelay, ReadPeriod);
            }
        }

        public Dictionary<EnumEarSide, ActiveProgramInfo> GetLatestActiveProgramInfo()
        {
            lock (_lock)
            {
                // Returns a copy, so callers can enumerate it while the timer callback writes
                // entries. The ActiveProgramInfo objects inside are the same references.
                return new Dictionary<EnumEarSide, ActiveProgramInfo>(Latest);
            }
        }

        public void SaveActiveProgramInfo(Dictionary<EnumEarSide, ActiveProgramInfo> info)
        {
            using (var db = Open())
            {
                db.RunInTransaction(() =>
                {
                    foreach (var entry in info)
                    {
                        // EarSide is the primary key, so each side has at most one row and that
                        // row is overwritten. A side absent from info keeps its stored row.
                        db.InsertOrReplace(new ActiveProgramInfoRecord
                        {
                            EarSide = (int)entry.Key,
                            CurrentProgram = entry.Value.UserControl.CurrentProgram
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Loaded from the database on first use; callers hold _lock.
        /// </summary>
        private Dictionary<EnumEarSide, ActiveProgramInfo> Latest
        {
            get
            {
                if (_latest == null)
                {
                    using (var db = Open())
                    {
                        // An empty table gives an empty dictionary, which is non-null, so the
                        // table is read at most once per instance.
                        _latest = db.Table<ActiveProgramInfoRecord>().ToList().ToDictionary(
                            r => (EnumEarSide)r.EarSide,
                            r => new ActiveProgramInfo { UserControl = new UserControl { CurrentProgram = r.CurrentProgram } });
                    }
                }
                return _latest;
            }
        }

        /// <summary>
        /// Timer callback; a read still running when the timer fires again is not overlapped.
        /// </summary>
        private async void ReadActiveProgramInfo(object state)
        {
            // Exchange returns the old value, and 1 means a pass is still running. Because the
            // method is async void, it hands back to the timer at its first await. The flag, not
            // the timer, prevents overlap until the finally below resets it.
            if (Interlocked.Exchange(ref _isReading, 1) == 1)
                return;
            try
            {
                if (_pairedHis.GetList().Count == 0)
                {
                    lock (_lock)
                    {
                        // Disarms the timer without disposing it, so the next
                        // StartActiveProgramInfoTimer call can re-arm it with Change.
                        _timer.Change(Timeout.Infinite, Timeout.Infinite);
                    }
                    return;
                }

                // Sides are read one after another. The try inside the loop means a failure on the
                // left side is logged and the right side is still read.
                foreach (var side in new[] { EnumEarSide.Left, EnumEarSide.Right })
                {
                    var hi = _pairedHis.GetHi(side);
                    if (hi == null)
                        continue;
                    try
                    {
                        var service = await _bleAdapter.GetService(hi, ServiceUuid);
                        var characteristic = await _bleAdapter.GetCharacteristic(service, CharacteristicUuid);
                        // A missing characteristic skips the side without a log entry.
                        if (characteristic == null)
                            continue;
                        // For this UUID, Parse builds an ActiveProgramInfo from byte 0. An empty
                        // value throws AnswerParserException, which lands in the catch below.
                        ActiveProgramInfo info = _bleAnswerParser.Parse(CharacteristicUuid, await _bleAdapter.Read(characteristic));
                        lock (_lock)
                        {
                            Latest[side] = info;
                        }
                        // Called outside _lock, so the AAD manager's work does not block
                        // GetLatestActiveProgramInfo.
                        var aadManager = GetAadManager();
                        if (aadManager != null && aadManager.IsAadAllowed())
                            aadManager.SendAadCommandPeriodically(side, info);
                    }
                    catch (Exception e)
                    {
                        _logger.File(LogTag, "Reading the active program info of side " + side + " failed: " + e.Message);
                    }
                }
            }
            finally
            {
                Interlocked.Exchange(ref _isReading, 0);
            }
        }

        /// <summary>
        /// Resolved lazily: AadManager depends on this manager.
        /// </summary>
        private IAadManager GetAadManager()
        {
            if (_aadManager == null)
            {
                using (var scope = AutofacContainer.IoCContainer.BeginLifetimeScope())
                {
                    // When IAadManager is not registered, the field stays null and the container
                    // is asked again on every read.
                    if (scope.IsRegistered<IAadManager>())
                        _aadManager = scope.Resolve<IAadManager>();
                }
            }
            return _aadManager;
        }

        private static SQLiteConnection Open()
        {
            var db = new SQLiteConnection(AppData.DbPath);
            // Run on every open, so the table exists before the first query or write.
            db.CreateTable<ActiveProgramInfoRecord>();
            return db;
        }

        [Table("ActiveProgramInfo")]
        private class ActiveProgramInfoRecord
        {
            [PrimaryKey]
            public int EarSide { get; set; }

            public int CurrentProgram { get; set; }
        }
    }
}
