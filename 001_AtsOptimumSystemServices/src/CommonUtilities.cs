using System;
using System.Globalization;
using System.Text;
using DriveTransportServices.DriveTransportTypes;

namespace AtsOptimumSystemServices
{
    /// <summary>
    /// Decodes the identification objects read from the drive.
    /// </summary>
    public static class CommonUtilities
    {
        /// <summary>
        /// Which topology model the identification parameters are written to.
        /// </summary>
        public enum TopologyModelEnum
        {
            TEMP,
            CURRENT
        }

        /// <summary>
        /// Positions of the words of the drive's compatibility block.
        /// </summary>
        public enum CompatibilityEnum
        {
            PN0,
            PN1,
            SPN,
            SFE1,
            SFE2,
            SFE3,
            SFE4,
            VGP,
            VFDC,
            C1CT,
            CTVU,
            NCD,
            SCAL,
            PWVU,
            PWT,
            O1CT,
            O1CG
        }

        /// <summary>
        /// The version held in the three bytes from startIndex (major, minor, build) in the form of
        /// the drive firmware versions, for example 1, 2, 5 gives "V1.2IE05".
        /// </summary>
        public static string FormatVersionToString(ReadObjectResult readObjectResult, int startIndex)
        {
            var value = readObjectResult?.value;
            if (value == null || value.Length < startIndex + 3)
            {
                return string.Empty;
            }
            return string.Format(CultureInfo.InvariantCulture, "V{0}.{1}IE{2:D2}", value[startIndex], value[startIndex + 1], value[startIndex + 2]);
        }

        /// <summary>
        /// The ASCII serial number from startIndex to the end of the object, without its NUL and
        /// space padding.
        /// </summary>
        public static string GetSerialNumber(ReadObjectResult readObjectResult, int startIndex)
        {
            var value = readObjectResult?.value;
            if (value == null || value.Length <= startIndex)
            {
                return string.Empty;
            }
            return Encoding.ASCII.GetString(value, startIndex, value.Length - startIndex).Trim('\0', ' ');
        }

        /// <summary>
        /// The two checksum bytes from startIndex as four hex digits, high byte first.
        /// </summary>
        public static string FormatGetCheckSumValueToString(ReadObjectResult readObjectResult, int startIndex)
        {
            var value = readObjectResult?.value;
            if (value == null || value.Length < startIndex + 2)
            {
                return string.Empty;
            }
            return value[startIndex].ToString("X2", CultureInfo.InvariantCulture) + value[startIndex + 1].ToString("X2", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads the bytes as one big-endian number: { 0x01, 0x02 } gives 258.
        /// </summary>
        public static int ConvertToInt(byte[] bytes)
        {
            var result = 0;
            foreach (var b in bytes ?? Array.Empty<byte>())
            {
                result = (result << 8) | b;
            }
            return result;
        }
    }
}
