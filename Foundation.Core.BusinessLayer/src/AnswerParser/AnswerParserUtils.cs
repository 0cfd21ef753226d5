namespace Foundation.Core.BusinessLayer.AnswerParser
{
    /// <summary>
    /// Helpers for decoding device answers.
    /// </summary>
    public class AnswerParserUtils
    {
        /// <summary>
        /// Reads the bytes big-endian: 0x00 0x27 0x10 gives 10000.
        /// </summary>
        public int ByteArrayToInt(byte[] bytes)
        {
            int result = 0;
            foreach (var b in bytes)
            {
                result = (result << 8) | b;
            }

            return result;
        }
    }
}
