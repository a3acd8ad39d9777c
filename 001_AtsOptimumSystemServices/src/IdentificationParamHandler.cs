/*
 * Reads identification data from the connected drive, one object per call through the
 * "ReadObjects" communication service, and writes the decoded values into topology parameters
 * under the Drive_Identification paths that the class supplies to its base. Each public Update
 * method follows the same pattern: it sends a one-element request holding a ushort object id,
 * checks the returned array against expectedResultLength, decodes element 0 into strings or a
 * number, and passes each value to UpdateParameter under a fixed parameter name. Every method
 * catches all exceptions and reports only a bool, which becomes true once its parameters have been
 * written. FirmwareVersionDataHandler also uses this class: it calls UpdateParameter for the drive
 * and display firmware keys, and it reads object 130 with the same version formatting that
 * UpdateControlBoardData uses. The only fields are constants, so the Update methods share no state
 * of their own and can be called in any order.
 */
using ArchitectureLayer.Services;
using DriveTransportServices.DriveTransportTypes;
using System;
using System.Text;
using AtsOptimumSystemServices.Properties;
using AtsOptimumSystemServices.ServiceHelper;

namespace AtsOptimumSystemServices
{
    /// <summary>
    /// Class that handles all the identification parameters.
    /// </summary>
    /// <remarks>
    /// Date: 29/09/2021.
    /// </remarks>
    public class IdentificationParamHandler : BaseIdentificationParameterHandler
    {
        /// <summary>
        /// Expected length of the result.
        /// </summary>
        private const int expectedResultLength = 0x01;

        /// <summary>
        /// Temporary identification parameter path.
        /// </summary>
        protected override string TempIdentificationParameterPath => "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification";

        /// <summary>
        /// Current identification parameter path.
        /// </summary>
        protected override string CurrentIdentificationParameterPath => "MDL#Topology|CFG#System_Current|CFG#Drive_Current|PRM#Drive_Identification";

        /// <summary>
        /// Constructor of IdentificationParamHandler class.
        /// </summary>
        /// <param name="deviceBrick">Instance of device brick.</param>
        public IdentificationParamHandler(DD.SysDev.Architecture.IDeviceBrick deviceBrick)
            : base(deviceBrick)
        {
        }

        /// <summary>
        /// Updates the vendor name in the topology.
        /// </summary>
        /// <returns>Success or failure of the operation.</returns>
        public bool UpdateVendorName()
        {
            // operationResult stays false unless every step up to and including UpdateParameter
            // completes; an exception at any point leaves it false.
            bool operationResult = false;
            var vendorName = string.Empty;

            var nomClepVendor = "Drive_VendorName";

            try
            {
                // Object id 0 holds the vendor name as ASCII bytes.
                object[] readingBuffer = new object[] { (ushort)0 };
                var readingResult = ExecuteCommunicationService("ReadObjects", readingBuffer);

                // The >= test accepts a response with extra entries, and only the first entry is
                // decoded. A null or empty response returns false without touching the topology.
                if (readingResult != null && readingResult.Length >= expectedResultLength)
                {
                    var result = readingResult[0];

                    // If result.value is null, Encoding.GetString throws ArgumentNullException,
                    // and the catch turns that into a false return with the parameter unchanged.
                    // An empty byte array yields an empty name, which is still written and
                    // reported as success.
                    vendorName = Encoding.ASCII.GetString(result.value);
                    UpdateParameter(nomClepVendor, vendorName);
                    operationResult = true;
                }
            }
            catch (Exception)
            {
                // Do Nothing
            }

            return operationResult;
        }

        /// <summary>
        /// Updates the product serial number in the topology.
        /// </summary>
        /// <returns>Success or failure of the operation.</returns>
        public bool UpdateProductSerialNumber()
        {
            bool operationResult = false;
            var sn = string.Empty;

            var nomClepSn = "Drive_Product serial number";

            try
            {
                // Object id 128 carries the product serial number.
                object[] paramReadingList = new object[] { (ushort)128 };

                var serviceResult = ExecuteCommunicationService("ReadObjects", paramReadingList);
                // Unlike the vendor, VGP and most board readers, this check needs exactly one
                // entry, so a response with two entries is rejected and the method returns false.
                if (serviceResult != null && serviceResult.Length == expectedResultLength)
                {
                    var readValue = serviceResult[0];
                    // The serial number starts at byte 14 of the object.
                    sn = CommonUtilities.GetSerialNumber(readValue, 14);
                    UpdateParameter(nomClepSn, sn);
                    operationResult = true;
                }
            }
            catch (Exception)
            {
                // Do Nothing
            }

            return operationResult;
        }

        /// <summary>
        /// Reads the VGP supported by the device
        /// </summary>
        /// <param name="downgradedCom">Boolean specifying if down-graded drive firmware exists or not</param>
        /// <returns>Success or Failure</returns>
        public bool UpdateVgpValue(bool downgradedCom)
        {
            bool statusResult = false;
            try
            {
                var nomClepVgp = "Drive_VGP";

                // When downgradedCom is true, the device is not queried and the method returns
                // false, so a caller checking the bool sees the same result as for a failed read.
                if (downgradedCom == false)
                {
                    object[] paramReadingList = new object[] { (ushort)129 };

                    var srResult = ExecuteCommunicationService("ReadObjects", paramReadingList);
                    // Extra entries in the response are ignored; only element 0 is used.
                    if (srResult != null && srResult.Length >= expectedResultLength)
                    {
                        var cfResult = srResult[0];

                        // Only the first two bytes of the object are combined, and the int from
                        // ConvertToInt is cast to short, so in the default unchecked context
                        // anything above 16 bits is dropped and values from 0x8000 to 0xFFFF come
                        // out negative. A value shorter than two bytes throws
                        // IndexOutOfRangeException, and the method returns false.
                        var vgp = (short)CommonUtilities.ConvertToInt(new byte[] { cfResult.value[0], cfResult.value[1] });
                        // "Drive_VGP" is the attribute whose SupportedValues list
                        // FirmwareVersionDataHandler.CheckForwardCompatibility scans under the
                        // temp identification path to find the highest VGP it supports.
                        UpdateParameter(nomClepVgp, vgp);

                        statusResult = true;
                    }
                }
            }
            catch (Exception)
            {
                // Do nothing
            }
            // False covers both the skipped read and any failure, so the caller cannot tell them
            // apart.
            return statusResult;
        }

        /// <summary>
        /// Updates the control board data in the topology.
        /// </summary>
        /// <param name="firmwareVersionHandler">Instance of the FirmwareVersionDataHandler class.</param>
        /// <returns>Success or failure of the operation.</returns>
        public bool UpdateControlBoardData(FirmwareVersionDataHandler firmwareVersionHandler)
        {
            bool operationResult = false;
            try
            {
                var nomClepControlBoardVersion = "Drive_Internal Card 1 Info.Version";
                var nomClepControlBoardSerialNumber = "Drive_Internal Card 1 Info.SerialNumber";
                var nomClepControlBoardChecksum = "Drive_Internal Card 1 Info.Checksum";

                // Object 130 is also what FirmwareVersionDataHandler reads for "Drive_Display
                // Firmware Version". It is formatted with the same FormatVersionToString call and
                // second argument 4, so the card 1 version and the display firmware parameter
                // receive the same text.
                object[] paramReadingList = new object[] { (ushort)130 };

                var serviceResult = ExecuteCommunicationService("ReadObjects", paramReadingList);
                // As with the serial number, exactly one entry is required here.
                if (serviceResult != null && serviceResult.Length == expectedResultLength)
                {
                    var readValue = serviceResult[0];

                    var displayedDeviceFirmware = CommonUtilities.FormatVersionToString(
                        readValue, 4);

                    // A null result is replaced by an empty string, so the version parameter never
                    // receives null. The serial number below gets no such replacement.
                    displayedDeviceFirmware = string.IsNullOrEmpty(displayedDeviceFirmware) ?
                                                   "" : displayedDeviceFirmware;

                    // Control and power boards hold the serial number from byte 10; embedded and
                    // display boards from byte 30.
                    var sn = CommonUtilities.GetSerialNumber(readValue, 10);
                    var chksum = CommonUtilities.FormatGetCheckSumValueToString(readValue, 2);
                    // The three parameters are written in this order. If a later UpdateParameter
                    // call throws, the earlier ones keep their new values while the method still
                    // returns false.
                    UpdateParameter(nomClepControlBoardVersion, displayedDeviceFirmware);
                    UpdateParameter(nomClepControlBoardSerialNumber, sn);
                    UpdateParameter(nomClepControlBoardChecksum, chksum);

                    operationResult = true;
                }
            }
            catch (Exception)
            {
                // Do nothing
            }

            return operationResult;
        }

        /// <summary>
        /// Updates the power board firmware version, serial number and checksum.
        /// </summary>
        /// <returns>Success or failure of the operation.</returns>
        public bool UpdatePowerBoardInformation()
        {
            bool operationResult = false;
            try
            {
                var nomClepPowerBoardVersion = "Drive_Internal Card 2 Info.Version";
                var nomClepPowerBoardSerialNumber = "Drive_Internal Card 2 Info.SerialNumber";
                var nomClepPowerBoardChecksum = "Drive_Internal Card 2 Info.Checksum";
                var pbSwVer = string.Empty;
                var powerBoardSerialNumber = string.Empty;
                var powerBoardChecksumValue = string.Empty;

                // Object 131 is the power board, card 2 in the parameter names. It is decoded like
                // the control board: version formatted with argument 4, serial number from byte
                // 10, checksum with argument 2.
                object[] paramReadingList = new object[] { (ushort)131 };

                var serviceResult = ExecuteCommunicationService("ReadObjects", paramReadingList);
                if (serviceResult != null && serviceResult.Length >= expectedResultLength)
                {
                    var readValue = serviceResult[0];

                    pbSwVer = CommonUtilities.FormatVersionToString(readValue, 4);
                    pbSwVer = string.IsNullOrEmpty(pbSwVer) ? "" : pbSwVer;

                    powerBoardSerialNumber = CommonUtilities.GetSerialNumber(readValue, 10);
                    // The serial number gets the same null-to-empty replacement as the version;
                    // the checksum string is passed on exactly as returned.
                    powerBoardSerialNumber = string.IsNullOrEmpty(powerBoardSerialNumber) ? "" : powerBoardSerialNumber;

                    powerBoardChecksumValue = CommonUtilities.FormatGetCheckSumValueToString(
                        readValue, 2);

                    // Version, serial number and checksum are written in that order, so a failure
                    // partway leaves the first values updated and the method returns false.
                    UpdateParameter(nomClepPowerBoardVersion, pbSwVer);
                    UpdateParameter(nomClepPowerBoardSerialNumber, powerBoardSerialNumber);
                    UpdateParameter(nomClepPowerBoardChecksum, powerBoardChecksumValue);

                    operationResult = true;
                }
            }
            catch (Exception)
            {
                // Do nothing
            }

            return operationResult;
        }

        /// <summary>
        /// Updates the firmware version of embedded option card.
        /// </summary>
        /// <returns>Success or failure of the operation.</returns>
        public bool UpdateEmbeddedBoardInformation()
        {
            bool operationResult = false;
            try
            {
                var nomClepEmbeddedBoardVersion = "Drive_Internal Card 6 Info.Version";
                var nomClepEmbeddedBoardSerialNumber = "Drive_Internal Card 6 Info.SerialNumber";
                var nomClepEmbeddedBoardChecksum = "Drive_Internal Card 6 Info.Checksum";
                var embeddedBoardSwVer = string.Empty;
                var embeddedBoardSerialNumber = string.Empty;

                // Object 135 maps to Internal Card 6. Apart from the id, the parameter names and
                // the serial offset of 30, the decoding matches the power board.
                object[] paramReadingList = new object[] { (ushort)135 };

                var serviceResult = ExecuteCommunicationService("ReadObjects", paramReadingList);

                // A null response or one with no entries returns false and changes none of the
                // three card 6 parameters.
                if (serviceResult != null && serviceResult.Length >= expectedResultLength)
                {
                    var readValue = serviceResult[0];

                    embeddedBoardSwVer = CommonUtilities.FormatVersionToString(readValue, 4);
                    embeddedBoardSwVer = string.IsNullOrEmpty(embeddedBoardSwVer) ? "" : embeddedBoardSwVer;

                    // Embedded and display boards hold the serial number further on, from byte
                    // 30.
                    embeddedBoardSerialNumber = CommonUtilities.GetSerialNumber(readValue, 30);
                    embeddedBoardSerialNumber = string.IsNullOrEmpty(embeddedBoardSerialNumber) ? "" : embeddedBoardSerialNumber;

                    var embeddedBoardChecksumValue = CommonUtilities
                        .FormatGetCheckSumValueToString(readValue, 2);

                    UpdateParameter(nomClepEmbeddedBoardVersion, embeddedBoardSwVer);
                    UpdateParameter(nomClepEmbeddedBoardSerialNumber, embeddedBoardSerialNumber);
                    UpdateParameter(nomClepEmbeddedBoardChecksum, embeddedBoardChecksumValue);

                    operationResult = true;
                }
            }
            catch (Exception)
            {
                // Do nothing
            }

            return operationResult;
        }

        /// <summary>
        /// Updates the display terminal board informations.
        /// </summary>
        /// <returns>Success or failure of the operation.</returns>
        public bool UpdateDisplayTerminalBoardInformation()
        {
            bool operationResult = false;
            try
            {
                var nomClepDispalyTerminalBoardVersion = "Drive_Internal Card 7 Info.Version";
                var nomClepDispalyTerminalBoardSerialNumber = "Drive_Internal Card 7 Info.SerialNumber";
                var nomClepDispalyTerminalBoardChecksum = "Drive_Internal Card 7 Info.Checksum";
                var displayBoardSwVersion = string.Empty;
                var displayBoardSerialNumber = string.Empty;

                // Object 136 maps to Internal Card 7 and is decoded like the embedded board, with
                // the serial number read from byte 30.
                object[] paramReadingList = new object[] { (ushort)136 };

                var serviceResult = ExecuteCommunicationService("ReadObjects", paramReadingList);

                if (serviceResult != null && serviceResult.Length >= expectedResultLength)
                {
                    var readValue = serviceResult[0];

                    displayBoardSwVersion = CommonUtilities.FormatVersionToString(readValue, 4);
                    displayBoardSwVersion = string.IsNullOrEmpty(displayBoardSwVersion) ? "" : displayBoardSwVersion;

                    // Byte 30 here differs from the offset of 10 used for cards 1, 2 and 8, so
                    // copying a card block means changing this offset to match the object.
                    displayBoardSerialNumber = CommonUtilities.GetSerialNumber(readValue, 30);
                    displayBoardSerialNumber = string.IsNullOrEmpty(displayBoardSerialNumber) ? "" : displayBoardSerialNumber;

                    var displayBoardChecksumValue = CommonUtilities.FormatGetCheckSumValueToString(
                                                                            readValue, 2);

                    UpdateParameter(nomClepDispalyTerminalBoardVersion, displayBoardSwVersion);
                    UpdateParameter(nomClepDispalyTerminalBoardSerialNumber, displayBoardSerialNumber);
                    UpdateParameter(nomClepDispalyTerminalBoardChecksum, displayBoardChecksumValue);

                    operationResult = true;
                }
            }
            catch (Exception)
            {
                // Do nothing
            }

            return operationResult;
        }

        /// <summary>
        /// Updates the MCU safety board informations.
        /// </summary>
        /// <returns>Success or failure of the operation.</returns>
        public bool UpdateMCUSafetyBoardData()
        {
            bool operationResult = false;
            try
            {
                var nomClepMcuSafetyBoardVersion = "Drive_Internal Card 8 Info.Version";
                var nomClepMcuSafetyBoardSerialNumber = "Drive_Internal Card 8 Info.SerialNumber";
                var nomClepMcuSafetyBoardChecksum = "Drive_Internal Card 8 Info.Checksum";
                var mcuSwVer = string.Empty;
                var safetyBoardSerialNumber = string.Empty;

                // Object 137 maps to Internal Card 8, and its serial number starts at byte 10 like
                // the control and power boards.
                object[] paramReadingList = new object[] { (ushort)137 };

                var serviceResult = ExecuteCommunicationService("ReadObjects", paramReadingList);


                // A null or empty response returns false with none of the three card 8 parameters
                // changed.
                if (serviceResult != null && serviceResult.Length >= expectedResultLength)
                {
                    var readValue = serviceResult[0];

                    mcuSwVer = CommonUtilities.FormatVersionToString(readValue, 4);
                    // Null is normalized to an empty string before writing, the same rule as for
                    // the other board versions.
                    mcuSwVer = string.IsNullOrEmpty(mcuSwVer) ? "" : mcuSwVer;

                    safetyBoardSerialNumber = CommonUtilities.GetSerialNumber(readValue, 10);
                    safetyBoardSerialNumber = string.IsNullOrEmpty(safetyBoardSerialNumber) ? "" : safetyBoardSerialNumber;

                    var mcuSBoardChecksumValue = CommonUtilities.FormatGetCheckSumValueToString(readValue,
                                                                                           2);

                    UpdateParameter(nomClepMcuSafetyBoardVersion, mcuSwVer);
                    UpdateParameter(nomClepMcuSafetyBoardSerialNumber, safetyBoardSerialNumber);
                    UpdateParameter(nomClepMcuSafetyBoardChecksum, mcuSBoardChecksumValue);

                    operationResult = true;
                }
            }
            catch (Exception)
            {
                // Do nothing
            }

            return operationResult;
        }
    }
}
