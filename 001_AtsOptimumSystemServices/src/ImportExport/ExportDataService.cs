/*
 * Exports device data only after checking that minizip.exe in the kernel's bin folder matches one
 * of the accepted checksum hashes. When it does, each sub-device of the owning system device that
 * offers a synchronous "ExportDtmDataService" is called in turn, and a byte array in the first
 * slot of its response becomes the payload. The result is always a one-element array holding
 * either those bytes or null.
 */
using ArchitectureLayer.Architecture;
using DD.SysDev.Architecture;
using System.IO;
using CommonDtmServices.ImportExport;
using DllCheckSumManager;

namespace AtsOptimumSystemServices.ImportExport
{
    public class ExportDataService : ExportDtmDataService
    {
        private readonly SystemDeviceBrick _systemDeviceBrick;
        public ExportDataService(IArchitectureElement serviceOwner) : base(serviceOwner)
        {
            // The cast gives null when the owner is not a SystemDeviceBrick; the null-conditional
            // check in DoExecute then skips every sub-device and the payload stays null.
            _systemDeviceBrick = serviceOwner as SystemDeviceBrick;
        }

        protected override object[] DoExecute(params object[] arguments)
        {
            byte[] bytes = null;
            //Check the validity of the minizip.exe found in _BIN folder.
            var execFilePath = kernel == null ? null : Path.Combine(kernel.GetFullAbsoluteBinPath(string.Empty), "minizip.exe");
            // A missing kernel or a failed checksum skips the export entirely, so callers receive
            // an array whose only element is null.
            if (!string.IsNullOrEmpty(execFilePath) && new ValidateDllCheckSum().ValidateChecksum(execFilePath, AtsOptimumDtmChecksumManager.AtsOptimumDtmChecksumManager.PossibleExeHashKeys))
            {
                if (_systemDeviceBrick?.SubDevices != null && _systemDeviceBrick.SubDevices.Count > 0)
                {
                    foreach (var zoneDevice in _systemDeviceBrick.SubDevices.Values)
                    {
                        if (zoneDevice.SynchronousServiceExists("ExportDtmDataService"))
                        {
                            var response = zoneDevice.ExecuteSynchronousDeviceService("ExportDtmDataService", null);
                            if (response != null && response != null && response.Length != 0)
                            {
                                if (response[0] is byte[] objToWrite)
                                {
                                    // A later sub-device that answers with bytes overwrites this,
                                    // so the payload comes from the last such device in
                                    // SubDevices.Values order.
                                    bytes = objToWrite;
                                }
                            }
                        }
                    }
                }
            }

            return new object[] { bytes };
        }
    }
}
