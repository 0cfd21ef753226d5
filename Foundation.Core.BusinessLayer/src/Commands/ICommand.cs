using Foundation.Core.BusinessLayer.Configuration;

namespace Foundation.Core.BusinessLayer.Commands
{
    /// <summary>
    /// A command aimed at an ear side (a generic Command or a BLE frame).
    /// </summary>
    public interface ICommand
    {
        EnumEarSide HiSide { get; }
    }
}
