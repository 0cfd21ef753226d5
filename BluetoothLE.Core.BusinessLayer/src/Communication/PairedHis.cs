/*
 * Holds the currently paired left and right hearing devices, plus a cache of their Bluetooth
 * characteristics for each side, keyed by UUID string. Other managers ask it for the devices of a
 * side and look up cached characteristics before subscribing to notifications. The caches belong
 * to a side, not to a device. A lookup matches the given device's Id against LeftHi, then RightHi,
 * and uses that side's cache.
 */
using BluetoothLE.Core.BusinessLayer.Configuration;
using Foundation.Core.BusinessLayer.Configuration;
using Plugin.BLE.Abstractions.Contracts;
using System.Collections.Generic;

namespace BluetoothLE.Core.BusinessLayer.Communication
{
    public class PairedHis
    {
        private readonly IDictionary<string, ICharacteristic> _leftCharacteristics = new Dictionary<string, ICharacteristic>();
        private readonly IDictionary<string, ICharacteristic> _rightCharacteristics = new Dictionary<string, ICharacteristic>();

        public IDevice LeftHi { get; set; }
        public IDevice RightHi { get; set; }

        /// <summary>
        /// Any side other than Left or Right, such as Both or None, is ignored.
        /// </summary>
        public void SetHi(EnumEarSide earSide, IDevice hiDevice)
        {
            if (earSide == EnumEarSide.Left)
            {
                LeftHi = hiDevice;
            }
            else if (EnumEarSide.Right == earSide)
            {
                RightHi = hiDevice;
            }
        }

        public IDevice GetHi(EnumEarSide earSide)
        {
            if (earSide == EnumEarSide.Left)
            {
                return LeftHi;
            }
            if (EnumEarSide.Right == earSide)
            {
                return RightHi;
            }
            return null;
        }

        /// <summary>
        /// Both yields left before right. Null devices are left out, so the list may be empty, and
        /// None or any other value gives an empty list.
        /// </summary>
        public IList<IDevice> GetList(EnumEarSide earSide)
        {
            var pairedHis = new List<IDevice>();
            if (EnumEarSide.Both == earSide)
            {
                if (LeftHi != null)
                {
                    pairedHis.Add(LeftHi);
                }
                if (RightHi != null)
                {
                    pairedHis.Add(RightHi);
                }
            }
            else if (earSide == EnumEarSide.Left)
            {
                if (LeftHi != null)
                {
                    pairedHis.Add(LeftHi);
                }
            }
            else if (EnumEarSide.Right == earSide)
            {
                if (RightHi != null)
                {
                    pairedHis.Add(RightHi);
                }
            }

            return pairedHis;
        }

        /// <summary>
        /// Gives the same result as GetList(EnumEarSide.Both).
        /// </summary>
        public IList<IDevice> GetList()
        {
            var pairedHis = new List<IDevice>();
            if (LeftHi != null)
            {
                pairedHis.Add(LeftHi);
            }
            if (RightHi != null)
            {
                pairedHis.Add(RightHi);
            }
            return pairedHis;
        }

        /// <summary>
        /// Clears only the device references. The characteristic caches stay until
        /// ClearCharacteristics is called, so a new device on the same side would get the previous
        /// device's entries.
        /// </summary>
        public void ResetHis()
        {
            LeftHi = null;
            RightHi = null;
        }

        /// <summary>
        /// Prefers the right device and falls back to the left one; it is null when neither is set.
        /// </summary>
        public IDevice GetMasterHi()
        {
            return RightHi ?? LeftHi;
        }

        /// <summary>
        /// hiDevice must not be null. Returns null when the device matches neither side or the UUID
        /// was never cached. If both sides held the same Id, the left cache is used.
        /// </summary>
        public ICharacteristic GetCharacteristic(IDevice hiDevice, string characteristicsId)
        {
            ICharacteristic characteristic = null;
            if (LeftHi!= null && LeftHi.Id == hiDevice.Id)
            {
                _leftCharacteristics.TryGetValue(characteristicsId, out characteristic);
            }
            else if (RightHi != null && RightHi.Id == hiDevice.Id)
            {
                _rightCharacteristics.TryGetValue(characteristicsId, out characteristic);
            }
            return characteristic;
        }

        /// <summary>
        /// The first characteristic stored for a UUID wins, and later calls with the same key are
        /// ignored until the caches are cleared. A device matching neither side stores nothing.
        /// </summary>
        public void SetCharacteristic(IDevice hiDevice, string characteristicsId, ICharacteristic characteristic)
        {
            if (LeftHi != null && LeftHi.Id == hiDevice.Id)
            {
                if (!_leftCharacteristics.ContainsKey(characteristicsId))
                {
                    _leftCharacteristics.Add(characteristicsId, characteristic);
                }
            }
            else if (RightHi != null && RightHi.Id == hiDevice.Id)
            {
                if (!_rightCharacteristics.ContainsKey(characteristicsId))
                {
                    _rightCharacteristics.Add(characteristicsId, characteristic);
                }
            }
        }

        public void ClearCharacteristics()
        {
            _leftCharacteristics.Clear();
            _rightCharacteristics.Clear();
        }
    }
}
