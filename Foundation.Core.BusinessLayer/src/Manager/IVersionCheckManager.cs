using System.Threading.Tasks;
using Foundation.Core.BusinessLayer.Configuration;

namespace Foundation.Core.BusinessLayer.Manager
{
    /// <summary>
    /// Checks the installed app version against the published one.
    /// </summary>
    public interface IVersionCheckManager
    {
        /// <summary>
        /// Fetches the published version and compares it with the installed one.
        /// </summary>
        /// <param name="isUserTriggered">true when the user asked for the check (logged only)</param>
        Task<EnumAppVersionStatus> GetAppVersionStatus(bool isUserTriggered);
    }
}
