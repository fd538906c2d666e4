/*
 * Exception type with an optional message and no data beyond Exception's own.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using System;

namespace Calnoren.Common.Base
{
    public class PreTreatSkipDetectionException : Exception
    {
        public PreTreatSkipDetectionException()
        {
        }

        public PreTreatSkipDetectionException(string message) : base(message)
        {
        }
    }
}
