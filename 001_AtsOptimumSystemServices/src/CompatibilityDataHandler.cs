using System;
using System.Linq;
using ArchitectureLayer.Services;
using AtsOptimumSystemServices.Properties;
using AtsOptimumSystemServices.ServiceHelper;
using DD.SysDev.Architecture;
using DriveTransportServices.DriveTransportTypes;

namespace AtsOptimumSystemServices
{
    /// <summary>
    /// Checks that the connected drive fits the plug-in (family, reference, firmware) and reads the
    /// drive's compatibility words, from the drive or from the project's topology.
    /// </summary>
    public class CompatibilityDataHandler
    {
        /// <summary>
        /// Object holding the compatibility block: 8 header bytes, the words of CompatibilityEnum
        /// and 4 trailing bytes.
        /// </summary>
        private const ushort CompatibilityObjectId = 3;

        /// <summary>
        /// Object holding the drive reference; every drive of this family has one starting so.
        /// </summary>
        private const ushort ReferenceObjectId = 1;
        private const string FamilyReferencePrefix = "ATS490";

        private const string Ob1NamePath = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|CFG#OB1_Temp|PRM#OB1_Identification|ATB#OB1_Name";

        private readonly IDeviceBrick _deviceBrick;
        private readonly SystemDeviceBrick _systemDeviceBrick;
        private readonly ImportDataHandler _importDataHandler;

        public CompatibilityDataHandler(IDeviceBrick deviceBrick, SystemDeviceBrick systemDeviceBrick)
        {
            _deviceBrick = deviceBrick;
            _systemDeviceBrick = systemDeviceBrick;
            _importDataHandler = new ImportDataHandler(systemDeviceBrick);
        }

        /// <summary>
        /// The drive must be of this family; otherwise DriveTypeIsUnknown is reported.
        /// </summary>
        public bool ValidateDeviceType()
        {
            var reference = new ReferenceDataHandler(_deviceBrick).ReadDeviceReference();
            var isKnownType = reference.StartsWith(FamilyReferencePrefix, StringComparison.Ordinal);
            if (!isKnownType)
            {
                _deviceBrick?.Kernel?.ServicesManager?.NotifyError(ErrorLevel.Critical, Resources.DriveTypeIsUnknown);
            }
            return isKnownType;
        }

        public bool ValidateDeviceReference()
        {
            return new ReferenceDataHandler(_deviceBrick).ValidateDeviceReference();
        }

        /// <summary>
        /// The firmware must be supported, or accepted by the user, and the drive's compatibility
        /// words must be readable by this plug-in.
        /// </summary>
        public bool ValidateDeviceFirmware()
        {
            var firmwareVersionDataHandler = new FirmwareVersionDataHandler(_deviceBrick, _systemDeviceBrick);
            var isValid = firmwareVersionDataHandler.ValidateDeviceFirmware();
            var compatibilityData = isValid ? ReadCompatibilityDataFromDrive() : null;
            if (compatibilityData != null)
            {
                isValid = firmwareVersionDataHandler.CheckForwardCompatibility(compatibilityData);
            }
            return isValid;
        }

        /// <summary>
        /// The compatibility words in CompatibilityEnum order, or null with ErrorReadingDeviceCompData
        /// when the drive does not give them.
        /// </summary>
        public ushort[] ReadCompatibilityDataFromDrive()
        {
            var response = _deviceBrick?.ProtocolsManager?.ExecuteCommunicationService("ReadObjects", CompatibilityObjectId);
            var block = response != null && response.Length >= 2 && true.Equals(response[0])
                ? (response[1] as ReadObjectResult[])?.FirstOrDefault()?.value
                : null;
            if (block == null || block.Length == 0)
            {
                _deviceBrick?.Kernel?.ServicesManager?.NotifyError(ErrorLevel.Warning, Resources.ErrorReadingDeviceCompData);
                return null;
            }
            return _importDataHandler.ParseCompatData(block);
        }

        /// <summary>
        /// The same words from the project's Drive_PN0 to Drive_O1CG identification attributes; null
        /// when one of them is missing.
        /// </summary>
        public ushort[] ReadCompatibilityDataFromModel()
        {
            var names = Enum.GetNames(typeof(CommonUtilities.CompatibilityEnum));
            var values = names.Select(name => _importDataHandler.GetAttributeValue(name)).ToList();
            if (values.Any(value => value == null))
            {
                return null;
            }
            return values.Select(value => ushort.TryParse(value, out var word) ? word : (ushort)0).ToArray();
        }

        public ushort ReadVfdcParameterValueFromDevice()
        {
            var compatibilityData = ReadCompatibilityDataFromDrive();
            return compatibilityData?[(int)CommonUtilities.CompatibilityEnum.VFDC] ?? 0;
        }

        /// <summary>
        /// The project's topology; empty values where the project has none, never null.
        /// </summary>
        public TopologyInformation GetDtmTopology()
        {
            var standardMode = _importDataHandler.GetAttributeValue("IsStandardMode");
            return new TopologyInformation
            {
                Reference = _importDataHandler.GetAttributeValue("Reference") ?? string.Empty,
                FirmwareVersion = _importDataHandler.GetAttributeValue("Firmware Version") ?? string.Empty,
                SlotA = _importDataHandler.GetAttributeValue("O1CT") ?? string.Empty,
                SlotAName = _systemDeviceBrick?.ParametersManager?.GetAttribute(Ob1NamePath)?.AsString() ?? string.Empty,
                IsStandardMode = standardMode == "YES" ? true : standardMode == "NO" ? (bool?)false : null
            };
        }
    }
}
