/*
 * Holds the error codes and coded exception the drivers raise, and the angle normalizer they
 * share.
 */
using System;

namespace TALTALOR.Common.Base
{
    public enum ErrorCode
    {
        PARAMETER_INVALID = 16008,
        WAFER_STAGE_POSITION_OUT_OF_RANGE = 16033,
    }

    public class DeviceException : Exception
    {
        public DeviceException(string message) : base(message)
        {
        }

        public DeviceException(string message, int code) : base(message)
        {
            Code = code;
        }

        /// <summary>
        /// Stays 0 when the message-only constructor is used.
        /// </summary>
        public int Code { get; }
    }

    public static class MathLib
    {
        /// <summary>
        /// Brings an angle in degrees into (-360, 0], e.g. 30 gives -330 and -370 gives -10.
        /// </summary>
        public static void StdRz0ToN360(ref double angle)
        {
            // % keeps the dividend's sign, so -370 gives -10 and stays; 360 gives 0.
            angle %= 360;
            if (angle > 0)
                angle -= 360;
        }
    }
}
