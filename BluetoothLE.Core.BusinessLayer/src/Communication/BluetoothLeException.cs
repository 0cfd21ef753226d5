using System;

namespace BluetoothLE.Core.BusinessLayer.Communication
{
    /// <summary>
    /// This class is used for the BluetoothLE exception handling
    /// </summary>
    public class BluetoothLeException : Exception
    {
        /// <summary>
        /// Instantiates a blank object of  <see cref="BluetoothLeException"/> class.
        /// </summary>
        public BluetoothLeException()
        {
        }

        /// <summary>
        /// Instantiates a object of  <see cref="BluetoothLeException"/> class.
        /// </summary>
        /// <param name="message">The exception message</param>
        public BluetoothLeException(string message) : base(message)
        {
        }

        /// <summary>
        /// Instantiates a object of  <see cref="BluetoothLeException"/> class.
        /// </summary>
        /// <param name="messge">Exception message</param>
        /// <param name="exception">Exception object</param>
        public BluetoothLeException(string messge, Exception exception) : base(messge, exception)
        {
        }
    }
}
