/*
 * Completes a caller's task with true once a bond-state broadcast reports Bonded. Other states,
 * including a failed bond, leave the task pending.
 */
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Content;

namespace BluetoothLE.Droid.ApplicationLayer.PairingManager
{
    public class BluetoothBondBroadcastReceiver : BroadcastReceiver
    {

        private readonly TaskCompletionSource<bool> _taskCompletionSource;


        public BluetoothBondBroadcastReceiver(TaskCompletionSource<bool> taskCompletionSource)
        {
            _taskCompletionSource = taskCompletionSource;
        }

        public override void OnReceive(Context context, Intent intent)
        {
         
          // Falls back to -1 when the extra is missing, which does not match Bonded.
          int result= intent.GetIntExtra(BluetoothDevice.ExtraBondState, -1);
            if ((int)Bond.Bonded==result)
            {
                // TrySetResult ignores further Bonded broadcasts after the task has completed.
                _taskCompletionSource.TrySetResult(true);
            }
            
        }

    }
}
