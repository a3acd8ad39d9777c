using System.Linq;
using System.Text;
using DD.SysDev.Architecture;
using DriveTransportServices.DriveTransportTypes;

namespace AtsOptimumSystemServices
{
    /// <summary>
    /// Keeps the project's device name, MDL#Environment|CFG#ProjectInformation|ATB#DeviceName, equal
    /// to the name held in the drive's registers PAN0 to PAN7.
    /// </summary>
    public class DeviceNameDataHandler
    {
        private const string DeviceNamePath = "MDL#Environment|CFG#ProjectInformation|ATB#DeviceName";

        /// <summary>
        /// Address of PAN0; PAN1 to PAN7 follow it. Each register holds two ASCII characters, the
        /// first in the high byte.
        /// </summary>
        private const ushort FirstNameRegister = 12000;
        private const int NameRegisterCount = 8;

        private readonly SystemDeviceBrick _systemDeviceBrick;

        public DeviceNameDataHandler(SystemDeviceBrick systemDeviceBrick)
        {
            _systemDeviceBrick = systemDeviceBrick;
        }

        /// <summary>
        /// Reads the name from the drive into the model; false when the drive or the model does not
        /// give it.
        /// </summary>
        public bool UpdateDeviceNameToModel()
        {
            var registers = Enumerable.Range(FirstNameRegister, NameRegisterCount).Select(address => (object)(ushort)address).ToArray();
            var response = _systemDeviceBrick?.ProtocolsManager?.ExecuteCommunicationService("ReadParamsNonCons", registers);
            if (response == null || response.Length < 2 || !true.Equals(response[0]) || !(response[1] is ReadParamResult[] values))
            {
                return false;
            }
            // NUL bytes pad the name and are dropped.
            var characters = values.SelectMany(register => new[] { (byte)(register.value >> 8), (byte)register.value }).Where(b => b != 0).ToArray();
            return UpdateDeviceNameToEnvModel(Encoding.ASCII.GetString(characters));
        }

        public bool UpdateDeviceNameToEnvModel(string deviceName)
        {
            var deviceNameAttribute = _systemDeviceBrick?.ExtraDataParametersManager?.GetAttribute(DeviceNamePath);
            if (deviceNameAttribute == null)
            {
                return false;
            }
            deviceNameAttribute.ChangeFrom(this, deviceName, true);
            return true;
        }
    }
}
