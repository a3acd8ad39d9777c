using DD.SysDev.Architecture;
using GUILibraryInterfaces.DialogBox;
using ParametersManager.Architecture;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DriveTransportServices.DriveTransportTypes;
using AtsOptimumDtmModel.TopologyDataModel;
using CommonDtmShared;
using ArchitectureLayer.Services;
using AtsOptimumSystemServices.Properties;

namespace AtsOptimumSystemServices
{
    /// <summary>
    /// Class in charge of handling the firmware version data with the device and the topology.
    /// </summary>
    /// <remarks>
    /// Date: 05/10/2021.
    /// </remarks>
    public class FirmwareVersionDataHandler
    {
        /// <summary>
        /// Instance of the device brick.
        /// </summary>
        private readonly IDeviceBrick _deviceBrickInstance;

        /// <summary>
        /// Instance of the system device brick.
        /// </summary>
        private readonly SystemDeviceBrick _systemDeviceInstance;

        /// <summary>
        /// Instance of the read firmware reference collection info.
        /// </summary>
        private readonly ReadFirmwareReferenceConfiguration _readFirmwareReferenceCollectionInfo;

        /// <summary>
        /// Instance of the upward compatibility panel identifier.
        /// </summary>
        private const string upwardCompatibilityPanelID = "UpwardCompatibility";

        /// <summary>
        /// Instance of the upward compatibility error identifier.
        /// </summary>
        private const string upwardCompErrorPanelID = "UpwardCompError";

        /// <summary>
        /// Instance of Attribute of Drive firmware.
        /// </summary>
        private readonly string attributeDriveFirmware = "Drive_Firmware Version";

        /// <summary>
        /// Instance of Attribute of Drive Display firmware.
        /// </summary>
        private readonly string attributeDisplayFirmware = "Drive_Display Firmware Version";

        /// <summary>
        /// Index of the status in the read response for firmware reference identification.
        /// </summary>
        private const ushort statusIndex = 0;

        /// <summary>
        /// Index of the result in the read response for firmware reference identification.
        /// </summary>
        private const ushort resultIndex = 1;

        /// <summary>
        /// Identification of the firmware of the drive.
        /// </summary>
        private const ushort productFirmwareId = 0x02;

        /// <summary>
        /// Expected length of the result.
        /// </summary>
        private const int expectedResultLength = 1;

        /// <summary>
        /// Constructor of FirmwareVersionDataHandler class.
        /// </summary>
        /// <param name="deviceBrick">Instance of device brick.</param>
        /// <param name="systemDeviceBrick">Instance of SystemDeviceBrick class.</param>
        public FirmwareVersionDataHandler(IDeviceBrick deviceBrick, SystemDeviceBrick systemDeviceBrick)
        {
            // Both bricks are stored as given; the constructor dereferences deviceBrick at once to
            // reach its Kernel, so a null device brick throws here rather than later.
            _deviceBrickInstance = deviceBrick;
            _systemDeviceInstance = systemDeviceBrick;
            _readFirmwareReferenceCollectionInfo = new ReadFirmwareReferenceConfiguration(
                                                     _deviceBrickInstance.Kernel);
        }

        /// <summary>
        /// Checks whether the device firmware is supported by DTM or not.
        /// </summary>
        /// <returns>true of false to indicate success of failure.</returns>
        internal bool ValidateDeviceFirmware()
        {
            bool statusResult = false;
            try
            {
                // The version is read before the supported list so both come from the same
                // connection state; an unreadable device yields an empty string, which never
                // matches a supported entry.
                var fwVersion = ReadDeviceFirmware();
                var supportedVersions = GetSupportedFirmwareVersions();

                // Exact string comparison: the device value must be built in the same "V..IEXX"
                // form as the supported list entries or it is treated as unsupported.
                if (supportedVersions != null && supportedVersions.Contains(fwVersion))
                {
                    statusResult = true;
                }
                else
                {
                    if (_deviceBrickInstance != null)
                    {
                        // The attribute path is looked up fresh each call; any missing element
                        // along the chain yields null and the method returns false without asking
                        // the user.
                        var forwardCompModel = _deviceBrickInstance.Kernel.ElementsProvider?
                            .GetElement<ParametersManagerBrick>(_deviceBrickInstance.Kernel.DomainId +
                            "#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel")?
                            .GetElement("MDL#Environment|CFG#DeviceStates|PRM#ForwardCompatibility|ATB#value");

                        // The ForwardCompatibility attribute records whether the user already
                        // accepted an unsupported firmware; once true the check is skipped on
                        // later connections.
                        if (forwardCompModel is IAttribute skipFwCompCheckValue)
                        {
                            if (_systemDeviceInstance?.functionManager != null &&
                                _deviceBrickInstance.Kernel != null && !skipFwCompCheckValue.AsBoolean())
                            {
                                // Takes the last list entry as the newest version, so this relies
                                // on the list being ordered; a null or empty list throws here and
                                // the catch turns it into false.
                                var latestSupportedDeviceFirmwareVersion = supportedVersions[supportedVersions.Count - 1];

                                var result = _systemDeviceInstance.functionManager
                                    .DisplayComplexDialogBoxNoBorder(upwardCompatibilityPanelID,
                                    Resources.MessageDriveFirmware, fwVersion, latestSupportedDeviceFirmwareVersion);

                                // The dialog returns an array whose first element is the button
                                // pressed; anything other than OK, or a result with fewer than two
                                // elements, keeps the device rejected.
                                if (result != null && result.Length > 1
                                    && (DialogBoxResult)result[0] == DialogBoxResult.OK)
                                {
                                    // Persisting true stores the user's acceptance so the prompt
                                    // is not shown again for this device.
                                    skipFwCompCheckValue.ChangeFrom(this, true, true);
                                    statusResult = true;
                                }
                            }
                            else
                            {
                                // Reached when the prompt cannot be shown or the user already
                                // accepted; the stored flag alone decides the outcome.
                                statusResult = skipFwCompCheckValue.AsBoolean();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Do nothing.
            }

            // Any exception during reading or prompting is swallowed, so callers see only false
            // and cannot tell a failure from a rejection.
            return statusResult;
        }

        /// <summary>
        /// Update Firmware version in topology.
        /// </summary>
        /// <returns>true or false.</returns>
        internal bool UpdateFirmwareToTopology(IdentificationParamHandler identificationParamHandler)
        {
            bool statusResult = false;
            try
            {
                var fwVersion = ReadDeviceFirmware();
                // Uses the reference configuration directly instead of the wrapper below; the
                // result is the same list.
                var supportedVersions = _readFirmwareReferenceCollectionInfo?.GetSupportedFirmwareVersions();

                // An unsupported device version is replaced by the highest supported one, so the
                // topology always holds a version the tool knows; a null list leaves the device
                // value, possibly empty, unchanged.
                if (supportedVersions != null && !supportedVersions.Contains(fwVersion))
                {
                    // "Highest" compares the numbers of "V<major>.<minor>IEXX", so "V10.2IEXX" is
                    // above "V9.1IEXX"; the returned list keeps its order.
                    fwVersion = supportedVersions.OrderBy(version => new Version(version.Substring(1, version.IndexOf("IE", StringComparison.Ordinal) - 1))).Last();
                }

                // Drive firmware is written before the display firmware; if the display read
                // throws, the drive value is already stored but the method reports false.
                identificationParamHandler.UpdateParameter(attributeDriveFirmware, fwVersion);
                identificationParamHandler.UpdateParameter(attributeDisplayFirmware,
                                                           ReadDisplayedDeviceFirmwareVersion());
                statusResult = true;
            }
            catch (Exception)
            {
                // Do nothing.
            }

            return statusResult;
        }

        /// <summary>
        /// Gets the list of supported firmware versions.
        /// </summary>
        /// <returns>List of supported firmware.</returns>
        internal List<string> GetSupportedFirmwareVersions()
        {
            return _readFirmwareReferenceCollectionInfo?.GetSupportedFirmwareVersions();
        }

        /// <summary>
        /// When the firmware version of the DTM is lower than the one of the product,
        /// this method is used to check forward compatibility.
        /// </summary>
        /// <param name="driveCompatibilityData">Byte array containing the drive compatibility data</param>
        /// <returns>Return value specifying if the drive supports the DTM or not</returns>
        internal bool CheckForwardCompatibility(ushort[] driveCompatibilityData)
        {
            // Starts as consistent: only the case where both the drive's VGP and its VFDC exceed
            // what the tool supports can make it false.
            var dtmAndDriveAreConsistent = true;
            try
            {
                var tempListOfValuesInPPT =
                    _deviceBrickInstance?.ParametersManager?.GetAttribute("MDL#Topology|CFG#System_Temp|CFG#Drive_Temp" +
                        "|PRM#Drive_Identification|ATB#Drive_VGP|PPT#SupportedValues");

                int maxValueVgpSupported = 0;

                if (tempListOfValuesInPPT != null)
                {
                    // Non-numeric entries parse as 0 and are ignored by the maximum; an empty or
                    // missing list leaves the maximum at 0, so any positive drive value counts as
                    // newer.
                    foreach (string val in (List<string>)tempListOfValuesInPPT.AsObject())
                    {
                        var value = 0;
                        int.TryParse(val, out value);

                        if (value > maxValueVgpSupported)
                        {
                            maxValueVgpSupported = value;
                        }
                    }
                }

                // Index 7 holds the drive VGP and index 8 the VFDC value; an array shorter than
                // nine elements throws and the catch leaves the result true.
                if (maxValueVgpSupported < driveCompatibilityData[7])
                {
                    ushort vfdcParamValue = driveCompatibilityData[8];

                    // A newer VGP alone is tolerated; only a VFDC above the supported maximum
                    // means the configuration cannot be read and needs a factory reset.
                    if (maxValueVgpSupported < vfdcParamValue)
                    {
                        // In current serie mode, the DTM cannot recognise downgraded drive, just pop a warning message.
                        var result = _systemDeviceInstance?.functionManager
                            .DisplayComplexDialogBoxNoBorder(upwardCompErrorPanelID, Resources.MessageDriveFirmware,
                                                            Resources.CompatibilityErrorMessage,
                                                            Resources.ForwardCompatibility_Warning);

                        // After displaying the message, DTM has to perform actions for downgrade support.
                        dtmAndDriveAreConsistent = DisplayDialogboxResult(result, dtmAndDriveAreConsistent,
                                                                          vfdcParamValue, maxValueVgpSupported);
                    }
                }
            }
            catch (Exception)
            {
                // Do nothing.
            }

            // Exceptions keep the initial true, so a failed check never blocks the connection on
            // its own.
            return dtmAndDriveAreConsistent;
        }

        /// <summary>
        /// Reads the firmware version of the device.
        /// </summary>
        /// <returns>Firmware version of the device.</returns>
        internal string ReadDeviceFirmware()
        {
            var fwVersion = string.Empty;
            try
            {
                // Object 0x02 identifies the product firmware reference in the ReadObjects
                // service.
                object[] paramReadingList = new object[] { productFirmwareId };
                var serviceResult = _deviceBrickInstance?.ProtocolsManager?.ExecuteCommunicationService(
                                                                                "ReadObjects", paramReadingList);

                // Expects a two-element result: a bool status first, then the array of read
                // objects; any other shape leaves the version empty.
                if (serviceResult != null && serviceResult.Length >= 2
                    && serviceResult[0] is bool)
                {
                    var readValue = serviceResult[1] as ReadObjectResult[];

                    if (readValue != null)
                    {
                        var firmwareVersionResult = readValue;

                        // Exactly one object must come back with a non-empty payload; otherwise
                        // the empty string is returned so the version is unsupported.
                        if (firmwareVersionResult.Length == 1 &&
                            firmwareVersionResult[0].value != null
                            && firmwareVersionResult[0].value.Length != 0)
                        {
                            // The payload is taken as ASCII digits, for example "0312".
                            string receivedFragment = Encoding.ASCII.GetString(firmwareVersionResult[0].value);
                            fwVersion = BuildFirmwareVersion(receivedFragment);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Do nothing.
            }

            return fwVersion;
        }

        /// <summary>
        /// Process the result that come from dialogBox webApi. Result is combination of result from interacting
        /// with the user and result from performing Reset to factory setting action.
        /// </summary>
        /// <param name="result">Result from interacting with the user in the warning message.</param>
        /// <param name="dtmAndDriveAreConsistent"> status of the upward compatibility.</param>
        /// <param name="vfdcParamValue"> Drive compatibility VFDC parameter value.</param>
        /// <param name="maxValueVgpSupported">value of maximum VGP supported.</param>
        /// <returns>true if user accept to perform Reset to factory setting followed by downgrade else false.</returns>
        private bool DisplayDialogboxResult(object[] result, bool dtmAndDriveAreConsistent,
                                            ushort vfdcParamValue, int maxValueVgpSupported)
        {
            // If OK is pressed process to perform Reset to factory settings else return as is.
            if (result != null && (DialogBoxResult)result[0] == DialogBoxResult.OK)
            {
                // With a null device brick the reset is skipped and the incoming status is
                // returned unchanged even though the user pressed OK.
                if (_deviceBrickInstance != null)
                {
                    // Prepare ITF operations for RTFS.
                    var factorySettingHandler = new DeviceFactorySettingHandler(_deviceBrickInstance);

                    // Perform Reset to factory settings in Drive
                    if (!factorySettingHandler.ExecuteFactorySettingsInDevice())
                    {
                        // A failed reset leaves the drive in its incompatible state, so the
                        // connection is marked inconsistent and the error is reported to the user.
                        dtmAndDriveAreConsistent = false;
                        _deviceBrickInstance?.Kernel.ServicesManager
                        .NotifyError(ErrorLevel.RUNTIME, Resources.ErrorResetToFactorySettings);
                    }
                    else
                    {
                        // After performing RTFS Verify that drive is inter-compatible.
                        var compatibilityHadler = new CompatibilityDataHandler(_deviceBrickInstance, _systemDeviceInstance);

                        // Read vfdc(Drive_Config_Compatibility).
                        vfdcParamValue = compatibilityHadler.ReadVfdcParameterValueFromDevice();

                        // Check whether vfdc is smaller than supported version or not.
                        if (maxValueVgpSupported < vfdcParamValue)
                        {
                            // VFDC is read again after the reset; the drive is consistent only if
                            // the reset brought it within the supported maximum, e.g. VFDC 3 with
                            // a maximum of 3 passes, 4 fails.
                            dtmAndDriveAreConsistent = false;
                        }
                    }
                }
            }
            else
            {
                // Cancel or a missing dialog result means the user refused the reset, so the drive
                // stays inconsistent.
                dtmAndDriveAreConsistent = false;
            }

            return dtmAndDriveAreConsistent;
        }

        /// <summary>
        /// Reads the displayed firmware version of the device.
        /// </summary>
        /// <returns>Displayed firmware version of the device.</returns>
        private string ReadDisplayedDeviceFirmwareVersion()
        {
            // Unlike the other readers this has no try block; exceptions reach the caller, whose
            // catch makes the topology update report false.
            var displayedDeviceFirmware = String.Empty;

            // Which version of the display software that is in the drive
            object[] paramReadingList = new object[] { (ushort)130 };
            var srResult = _deviceBrickInstance?.ProtocolsManager?.ExecuteCommunicationService
                                                                       ("ReadObjects", paramReadingList);
            // A result without a bool status or object array leaves the display version empty.
            if (srResult != null && srResult.Length >= 2)
            {
                if (srResult[0] is bool)
                {
                    var cfResult = srResult[1] as ReadObjectResult[];

                    if (cfResult != null)
                    {
                        // Only the first returned object is formatted; an empty array throws here.
                        displayedDeviceFirmware = CommonUtilities.FormatVersionToString
                                                                       (cfResult[0], 4);
                    }
                }
            }

            return displayedDeviceFirmware;
        }

        /// <summary>
        /// This functions builds the firmware version.
        /// </summary>
        /// <param name="deviceFwVersion">Device firmware version.</param>
        /// <returns>Device firmware version.</returns>
        private string BuildFirmwareVersion(string deviceFwVersion)
        {
            // Produces "V" plus major, ".", minor, plus the "IEXX" suffix, dropping a leading zero
            // in each two-digit part: "0312" gives "V3.12IEXX" is wrong, it gives "V3.12" only
            // when the minor starts non-zero; e.g. "0302" gives "V3.2IEXX" and "1205" gives
            // "V12.5IEXX".
            var numVer = new StringBuilder("V");

            // Inputs of three characters or fewer return just "V", which never matches a supported
            // version.
            if (deviceFwVersion != null && deviceFwVersion.Length > 3)
            {
                if ('0' != deviceFwVersion[0])
                {
                    numVer.Append(deviceFwVersion[0]);
                }

                numVer.Append(deviceFwVersion[1])
                      .Append(".");

                if ('0' != deviceFwVersion[2])
                {
                    numVer.Append(deviceFwVersion[2]);
                }

                numVer.Append(deviceFwVersion[3])
                      .Append("IEXX");
            }

            return numVer.ToString();
        }
    }
}
