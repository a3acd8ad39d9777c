/*
 * Runs the DeviceVisualLocalization communication service through the system device brick and
 * reports its boolean outcome as a one-element result array.
 */
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using System;

namespace AtsOptimumSystemServices.Topology
{
    public class DataVisualizationService : SynchronousService
    {       
        #region private fields
        private SystemDeviceBrick _systemDevice;
        #endregion

        #region Constructors
        public DataVisualizationService(IServiceOwner serviceOwner) : base("DataVisualizationService", serviceOwner)
        {
            _systemDevice = serviceOwner as SystemDeviceBrick;
        }
        #endregion

        #region Protected methods
        protected override object[] DoExecute(params object[] arguments)
        {
            bool success;
            // Defaults to false; it becomes true only when the service returns a non-empty array
            // whose first element is the boolean true, and any exception keeps false.
            object[] result = new object[1];
            result[0] = false;
            try
            {
                if (_systemDevice?.ProtocolManager != null)
                {
                    var results = _systemDevice.ProtocolsManager.ExecuteCommunicationService("DeviceVisualLocalization");
                    if (results != null && results.Length > 0 && results[0] is bool)
                    {
                        success = (bool)results[0];
                        if (success)
                        {
                            result[0] = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return result;
        }
        #endregion
    }
}
