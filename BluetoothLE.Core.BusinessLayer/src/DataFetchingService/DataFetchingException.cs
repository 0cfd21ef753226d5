using System;

namespace BluetoothLE.Core.BusinessLayer.DataFetchingService
{
    /// <summary>
    /// Exception thrown when fetching data fails.
    /// </summary>
    public class DataFetchingException : Exception
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public DataFetchingException() { }

        /// <summary>
        /// Message Contructor
        /// </summary>
        /// <param name="message">Exception message</param>
        public DataFetchingException(string message) : base(message) { }

        /// <summary>
        /// Message and inner exception constructor
        /// </summary>
        /// <param name="messge">message</param>
        /// <param name="exception">exception instance</param>
        public DataFetchingException(string messge,Exception exception):base(messge,exception){}
    }
}
