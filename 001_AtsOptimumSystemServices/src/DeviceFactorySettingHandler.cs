using DD.SysDev.Architecture;

namespace AtsOptimumSystemServices
{
    /// <summary>
    /// Resets the drive to its factory settings.
    /// </summary>
    public class DeviceFactorySettingHandler
    {
        private readonly IDeviceBrick _deviceBrick;

        public DeviceFactorySettingHandler(IDeviceBrick deviceBrick)
        {
            _deviceBrick = deviceBrick;
        }

        /// <summary>
        /// True only when the drive reports that it performed the reset.
        /// </summary>
        public bool ExecuteFactorySettingsInDevice()
        {
            var response = _deviceBrick?.ProtocolsManager?.ExecuteCommunicationService("ResetToFactorySettings");
            return response != null && response.Length > 0 && true.Equals(response[0]);
        }
    }
}
