using System;

namespace Foundation.Core.BusinessLayer.AnswerParser
{
    /// <summary>
    /// Thrown when a device answer cannot be parsed.
    /// </summary>
    public class AnswerParserException : Exception
    {
        public AnswerParserException()
        {
        }

        public AnswerParserException(string message) : base(message)
        {
        }

        public AnswerParserException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
