/*
 * Declares automatic activity detection, which turns a detected activity into an EnumActivityType
 * and sends it as the AAD command, either once or periodically for one ear side with that side's
 * ActiveProgramInfo. Location and motion authorization flags sit beside it.
 */
using BluetoothLE.Core.BusinessLayer.DataStructures.ActiveProgramInfo;
using Foundation.Core.BusinessLayer.Commands;
using Foundation.Core.BusinessLayer.Configuration;

namespace BluetoothLE.Core.BusinessLayer.Manager
{
    /// <summary>
    /// Automatic activity detection: maps detected activities to the AAD command.
    /// </summary>
    public interface IAadManager
    {
        bool IsLocationAuthorized { get; set; }

        bool IsMotionActivityAuthorized { get; set; }

        EnumActivityType CurrentActivity { get; set; }

        bool IsAadAvailable();

        bool IsAadAllowed();

        void Initialize();

        void StartAad();

        void StopAad();

        /// <summary>
        /// isProgramChanged defaults to false, so a plain call does not flag a program change.
        /// </summary>
        void RunAad(bool isProgramChanged = false);

        EnumActivityType GetActivity(object activityType);

        string GetActivityName(EnumActivityType activityType);

        void SendAadCommand(EnumActivityType activityType);

        void SendAadCommandPeriodically(EnumEarSide earSide, ActiveProgramInfo activeProgramInfo);
    }
}
