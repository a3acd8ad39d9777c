// Stand-in for the host framework's common DTM services: command authorisation, run authorisation,
// backup image validation, profile password keys, topology export, help file checks, project data
// export and the checksum of bin files. Each Execute does the host's part and calls the plug-in's hooks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using DD.FM;
using DD.SysDev.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Parameters;

namespace DllCheckSumManager
{
    public class ValidateDllCheckSum
    {
        public static byte[] ComputeHash(string filePath)
        {
            using (var sha = SHA256.Create())
            using (var stream = File.OpenRead(filePath))
            {
                return sha.ComputeHash(stream);
            }
        }

        /// <summary>True when the file exists and its SHA-256 hash is one of the given ones.</summary>
        public bool ValidateChecksum(string filePath, List<byte[]> possibleHashKeys)
        {
            if (!File.Exists(filePath) || possibleHashKeys == null)
            {
                return false;
            }
            var hash = ComputeHash(filePath);
            return possibleHashKeys.Any(key => key.SequenceEqual(hash));
        }
    }
}

namespace CommonDtmServices
{
    public enum ServiceResult
    {
        Authorized,
        NotAuthorized
    }

    /// <summary>
    /// Execute(serviceId, arguments...): BeforeExecute, then the check registered for that service id
    /// or else CommandActiveStateAuthorization. The host authorises commands only while connected.
    /// </summary>
    public abstract class BaseServiceAuthorization : Service
    {
        private const string StatusLabelPath = "MDL#Environment|CFG#ATVCommandState|PRM#State_CurrentStatusLabel|ATB#command.label";
        private readonly Dictionary<string, Func<string, object[], ServiceResult>> _customizedChecks = new Dictionary<string, Func<string, object[], ServiceResult>>();

        protected SystemDeviceBrick systemDevice;

        protected BaseServiceAuthorization(IArchitectureElement serviceOwner) : base("ServiceAuthorization", serviceOwner)
        {
            systemDevice = serviceOwner as SystemDeviceBrick;
        }

        public virtual bool BeforeExecute() => true;

        protected void AddCustomizedServiceAutorization(string serviceId, Func<string, object[], ServiceResult> check) => _customizedChecks[serviceId] = check;

        protected virtual ServiceResult CommandActiveStateAuthorization(string serviceId, object[] serviceArgs) =>
            systemDevice?.IsInSynchroMode == true ? ServiceResult.Authorized : ServiceResult.NotAuthorized;

        /// <summary>Settings that change the drive's functions are refused while the motor runs.</summary>
        protected ServiceResult ChecksGatingOnStates(string serviceId, object[] serviceArgs) =>
            systemDevice?.IsInSynchroMode == true && systemDevice.ExtraDataParametersManager?.GetAttribute(StatusLabelPath)?.AsString() == "RUN"
                ? ServiceResult.NotAuthorized
                : ServiceResult.Authorized;

        protected void ShowCommandUnauthorizedMessageBox(ServiceResult result) =>
            systemDevice?.FunctionManager?.DisplayMessageDialogBox(new MsgConf(MsgIco.Warning, MsgStyle.OK, MsgBt.OK, "Command"),
                new List<string> { "The command is " + result + " in the drive's current state." });

        public override object[] Execute(params object[] arguments)
        {
            var serviceId = arguments.Length > 0 ? arguments[0] as string : null;
            var serviceArgs = arguments.Skip(1).ToArray();
            BeforeExecute();
            var result = serviceId != null && _customizedChecks.TryGetValue(serviceId, out var check)
                ? check(serviceId, serviceArgs)
                : CommandActiveStateAuthorization(serviceId, serviceArgs);
            return new object[] { result };
        }
    }

    /// <summary>Texts of the plug-in's own resources, read the way the host reads a plug-in's resources.</summary>
    public static class PlugInResources
    {
        public static string GetString(object plugInService, string name)
        {
            var assembly = plugInService.GetType().Assembly;
            return new ResourceManager(assembly.GetName().Name + ".Properties.Resources", assembly).GetString(name);
        }
    }
}

namespace CommonDtmServices.ControlPanel
{
    public abstract class RunAuthorizationService : Service
    {
        protected SystemDeviceBrick _deviceBrick;

        protected RunAuthorizationService(IServiceOwner serviceOwner) : base("RunAuthorizationService", serviceOwner)
        {
            _deviceBrick = serviceOwner as SystemDeviceBrick;
        }

        protected abstract bool CheckIfRunAuthorized();

        public override object[] Execute(params object[] arguments) => new object[] { CheckIfRunAuthorized() };
    }
}

namespace CommonDtmServices.BackupImageFileValidator
{
    /// <summary>
    /// Execute(backup image file, compare with the drive): reads the image's compatibility words and
    /// lets the plug-in compare them. The stand-in image is a text file of comma-separated words.
    /// </summary>
    public abstract class BackupImageFileValidator : Service
    {
        protected BackupImageFileValidator(IArchitectureElement serviceOwner) : base("BackupImageFileValidator", serviceOwner)
        {
            DeviceBrickObject = serviceOwner as DeviceBrick;
        }

        protected DeviceBrick DeviceBrickObject { get; }

        protected bool CompareWithDeviceData { get; private set; }

        protected abstract bool CompareTheCompatibilityData(ushort[] parsedData);

        protected MsgBt SetMessage(string message, string title, MsgStyle style, MsgIco icon) =>
            DeviceBrickObject?.FunctionManager?.DisplayMessageDialogBox(new MsgConf(icon, style, MsgBt.OK, title), new List<string> { message }) ?? MsgBt.None;

        public override object[] Execute(params object[] arguments)
        {
            CompareWithDeviceData = arguments.Length > 1 && true.Equals(arguments[1]);
            var words = File.ReadAllText((string)arguments[0]).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(word => ushort.Parse(word.Trim())).ToArray();
            return new object[] { CompareTheCompatibilityData(words) };
        }
    }
}

namespace CommonDtmServices.CyberSecurity
{
    /// <summary>
    /// Execute(key): decrypts a profile password key (base64 of a 16-byte IV and AES-CBC data) with
    /// the SHA-256 of DtmIdentifier as the AES key; { null } when the key was made for another one.
    /// </summary>
    public abstract class ProfilePasswordKeyDecryptionService : Service
    {
        protected ProfilePasswordKeyDecryptionService(IDeviceBrick serviceOwner) : base("ProfilePasswordKeyDecryptionService", serviceOwner)
        {
        }

        protected string DtmIdentifier { get; set; }

        public override object[] Execute(params object[] arguments)
        {
            var data = Convert.FromBase64String((string)arguments[0]);
            using (var sha = SHA256.Create())
            using (var aes = Aes.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(DtmIdentifier ?? string.Empty));
                aes.IV = data.Take(16).ToArray();
                try
                {
                    var plain = aes.CreateDecryptor().TransformFinalBlock(data, 16, data.Length - 16);
                    return new object[] { Encoding.UTF8.GetString(plain) };
                }
                catch (CryptographicException)
                {
                    return new object[] { null };
                }
            }
        }
    }
}

namespace CommonDtmServices.ExportTopology
{
    public class StructureTableDataModel
    {
        public string Material { get; set; }
        public string Reference { get; set; }
        public string Version { get; set; }
        public string SerialNumber { get; set; }
        public string CheckSum { get; set; }

        public override string ToString() => string.Join(" | ", Material, Reference, Version, SerialNumber, CheckSum);
    }

    public class CommunicationTableDataModel
    {
        public string Fieldbus { get; set; }
        public string Material { get; set; }
        public string Address { get; set; }

        public override string ToString() => string.Join(" | ", Fieldbus, Material, Address);
    }

    public class StructureTable
    {
        public List<StructureTableDataModel> StructureData { get; } = new List<StructureTableDataModel>();

        public override string ToString() => "Structure:\n    " + string.Join("\n    ", StructureData);
    }

    public class CommunicationTable
    {
        public List<CommunicationTableDataModel> CommunicationData { get; } = new List<CommunicationTableDataModel>();

        public override string ToString() => "Communication:\n    " + string.Join("\n    ", CommunicationData);
    }

    /// <summary>
    /// Execute(): SetIdentificationParameter, PopulateTopologyData, PopulateTopologyCommunicationData;
    /// returns { structure table, communication table }. The host's rows are the drive and its
    /// internal cards, then the embedded communications, from the Current topology.
    /// </summary>
    public abstract class ExportTopologyEmbeddedBoard : Service
    {
        private const string DriveIdentificationPath = "MDL#Topology|CFG#System_Current|CFG#Drive_Current|PRM#Drive_Identification";
        private static readonly string[,] Cards =
        {
            { "Control Board", "1" }, { "Power Board", "2" }, { "Safety Board", "8" }, { "Embedded Comm Board", "6" }, { "Display Terminal", "7" }
        };

        private IParameter _driveIdentification;

        protected ExportTopologyEmbeddedBoard(IServiceOwner serviceOwner) : base("ExportTopologyData", serviceOwner)
        {
        }

        protected StructureTable StructureTableData { get; private set; }
        protected CommunicationTable CommunicationTableData { get; private set; }

        protected virtual void SetIdentificationParameter() =>
            _driveIdentification = (owner as IDeviceBrick)?.ParametersManager?.GetElement(DriveIdentificationPath) as IParameter;

        protected virtual void PopulateTopologyData()
        {
            StructureTableData.StructureData.Add(new StructureTableDataModel
            {
                Material = "Soft Starter",
                Reference = Value("Drive_Reference"),
                Version = GetFirmwareVersionToDisplay(Value("Drive_Firmware Version"), false),
                SerialNumber = Value("Drive_Product serial number")
            });
            for (var card = 0; card < Cards.GetLength(0); card++)
            {
                var prefix = "Drive_Internal Card " + Cards[card, 1] + " Info.";
                StructureTableData.StructureData.Add(new StructureTableDataModel
                {
                    Material = Cards[card, 0],
                    Reference = Value(prefix + "Reference"),
                    Version = GetFirmwareVersionToDisplay(Value(prefix + "Version"), true),
                    SerialNumber = Value(prefix + "SerialNumber"),
                    CheckSum = GetChecksumValueToDisplay(Value(prefix + "Checksum"))
                });
            }
        }

        protected virtual void PopulateTopologyCommunicationData()
        {
            CommunicationTableData.CommunicationData.Add(new CommunicationTableDataModel
            {
                Fieldbus = Value("Drive_Embedded Card Fieldbus"), Material = "Soft Starter", Address = Value("Drive_Embedded Card Fieldbus Address")
            });
            CommunicationTableData.CommunicationData.Add(new CommunicationTableDataModel
            {
                Fieldbus = Value("Drive_Fieldbus"), Material = "Soft Starter", Address = Value("Drive_FieldbusAddress")
            });
        }

        /// <summary>"V1.2IE05" as it is, or "V1.2" without the build when withBuild is false.</summary>
        protected string GetFirmwareVersionToDisplay(string version, bool withBuild)
        {
            if (string.IsNullOrEmpty(version) || withBuild)
            {
                return version ?? string.Empty;
            }
            var build = version.IndexOf("IE", StringComparison.Ordinal);
            return build > 0 ? version.Substring(0, build) : version;
        }

        protected string GetChecksumValueToDisplay(string checksum) => string.IsNullOrEmpty(checksum) ? string.Empty : "0x" + checksum;

        public override object[] Execute(params object[] arguments)
        {
            StructureTableData = new StructureTable();
            CommunicationTableData = new CommunicationTable();
            SetIdentificationParameter();
            PopulateTopologyData();
            PopulateTopologyCommunicationData();
            return new object[] { StructureTableData, CommunicationTableData };
        }

        private string Value(string attribute) => _driveIdentification?.GetAttribute(attribute)?.AsString() ?? string.Empty;
    }
}

namespace CommonDtmServices.HelpValidation
{
    using DllCheckSumManager;

    /// <summary>
    /// Execute(help file, language id): the file's SHA-256, written "{b0,b1,...}", must be the one the
    /// plug-in lists for that language, as programming manual or as online help.
    /// </summary>
    public abstract class SetHelpFileFootPrintDataService : Service
    {
        protected SetHelpFileFootPrintDataService(IArchitectureElement serviceOwner) : base("SetHelpFileFootPrintData", serviceOwner)
        {
        }

        protected abstract Dictionary<string, string> ProgrammingManualHashKeyList { get; }

        protected abstract Dictionary<string, string> OnlineHelpHashKeyList { get; }

        public override object[] Execute(params object[] arguments)
        {
            var file = (string)arguments[0];
            var language = (string)arguments[1];
            if (!File.Exists(file))
            {
                kernel?.ServicesManager.NotifyError(ErrorLevel.Warning, PlugInResources.GetString(this, "HELP_FILE_NOT_EXIST"));
                return new object[] { false };
            }
            var footprint = "{" + string.Join(",", ValidateDllCheckSum.ComputeHash(file)) + "}";
            var valid = new[] { ProgrammingManualHashKeyList, OnlineHelpHashKeyList }
                .Any(list => list != null && list.TryGetValue(language, out var expected) && expected == footprint);
            if (!valid)
            {
                kernel?.ServicesManager.NotifyError(ErrorLevel.Warning, string.Format(PlugInResources.GetString(this, "HELP_FILE_NOT_VALID"), Path.GetFileNameWithoutExtension(file)));
            }
            return new object[] { valid };
        }
    }

    /// <summary>Execute(help folder): ProgrammingManualFileName.chm there must have one of the listed hashes.</summary>
    public abstract class ValidateHelpFileService : Service
    {
        protected ValidateHelpFileService(IServiceOwner serviceOwner) : base("ValidateHelpFile", serviceOwner)
        {
        }

        protected abstract string ProgrammingManualFileName { get; }

        protected abstract List<byte[]> PossibleChmHashKeysList { get; }

        public override object[] Execute(params object[] arguments)
        {
            var file = Path.Combine((string)arguments[0], ProgrammingManualFileName + ".chm");
            if (!File.Exists(file))
            {
                kernel?.ServicesManager.NotifyError(ErrorLevel.Warning, PlugInResources.GetString(this, "HELP_FILE_NOT_EXIST"));
                return new object[] { false };
            }
            var valid = new ValidateDllCheckSum().ValidateChecksum(file, PossibleChmHashKeysList);
            if (!valid)
            {
                kernel?.ServicesManager.NotifyError(ErrorLevel.Warning, string.Format(PlugInResources.GetString(this, "HELP_FILE_NOT_VALID"), ProgrammingManualFileName));
            }
            return new object[] { valid };
        }
    }
}

namespace CommonDtmServices.ImportExport
{
    public abstract class ExportDtmDataService : SynchronousService
    {
        protected ExportDtmDataService(IArchitectureElement serviceOwner) : base("ExportDataService", serviceOwner as IServiceOwner)
        {
        }
    }
}
