// Stand-in for Mono.Android's Android.Bluetooth: a device whose bonding the host controls.
using Android.Content;
using Android.Host;

namespace Android.Bluetooth
{
    /// <summary>Bond state of a device.</summary>
    public enum Bond
    {
        None = 10,
        Bonding = 11,
        Bonded = 12
    }

    /// <summary>A remote Bluetooth device.</summary>
    public class BluetoothDevice : Java.Lang.Object
    {
        public const string ActionBondStateChanged = "android.bluetooth.device.action.BOND_STATE_CHANGED";
        public const string ExtraBondState = "android.bluetooth.device.extra.BOND_STATE";
        public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";

        private Bond _bondState = Bond.None;

        public BluetoothDevice(string address, string name)
        {
            Address = address;
            Name = name;
        }

        public string Address { get; }

        public string Name { get; }

        public Bond BondState => _bondState;

        /// <summary>Host control: whether the next bonding ends bonded (true) or not bonded (false).</summary>
        public bool BondingSucceeds { get; set; } = true;

        /// <summary>Starts bonding; the state changes arrive later as ACTION_BOND_STATE_CHANGED broadcasts.</summary>
        public bool CreateBond()
        {
            if (_bondState == Bond.Bonded)
            {
                return false;
            }
            MainThread.Post(() =>
            {
                ChangeBondState(Bond.Bonding);
                ChangeBondState(BondingSucceeds ? Bond.Bonded : Bond.None);
            });
            return true;
        }

        /// <summary>Host control: sets the bond state without a broadcast.</summary>
        public void SetBondState(Bond state)
        {
            _bondState = state;
        }

        private void ChangeBondState(Bond state)
        {
            _bondState = state;
            var intent = new Intent(ActionBondStateChanged);
            intent.PutExtra(ExtraBondState, (int)state);
            AndroidHost.SendBroadcast(intent);
        }
    }
}
