using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using AtsOptimumSystemServices.Properties;
using DD.SysDev.Architecture;
using ParametersManager.Valorizations.Attributes;
using System;

namespace AtsOptimumSystemServices.Common
{
    /// <summary>
    /// Decides whether Download, Upload or Connect may proceed from the drive's status; any other
    /// operation is allowed.
    /// </summary>
    public class CheckOperationAllowed: SynchronousService
    {
        private readonly SystemDeviceBrick systemDeviceBrick;
        private readonly IDeviceBrick deviceBrickInstance;
        private readonly CommonDtmShared.DeviceStatusHandler deviceStatusHandler;
        private DD.ProtMgr.Architecture.IProtocolsManagerPort protocolsManager;
        public CheckOperationAllowed(IDeviceBrick serviceOwner)
            : base("CheckOperationAllowed", (IServiceOwner)serviceOwner)
        {
            deviceBrickInstance = serviceOwner;
            systemDeviceBrick = serviceOwner as SystemDeviceBrick;
            if(systemDeviceBrick != null)
            {
                protocolsManager = systemDeviceBrick.ProtocolsManager;
                deviceStatusHandler = new CommonDtmShared.DeviceStatusHandler(deviceBrickInstance, systemDeviceBrick);
            }
        }
        protected override object[] DoExecute(params object[] arguments)
        {
            // The result defaults to allowed, so a null or empty operation or an unknown operation
            // returns true; an exception while checking returns false.
            object[] result = new object[] { true };
            string currentOperation = arguments[0] as string;
            bool allowed = true;
            try
            {
                if (!string.IsNullOrEmpty(currentOperation))
                {
                    // The current operation is recorded before checking, even when the operation
                    // is then refused.
                    UpdateCurrentOperationAttribute(currentOperation);
                    switch (currentOperation)
                    {
                        case "Download":
                            allowed = CanDownloadAllowed();
                            break;
                        case "Upload":
                        case "Connect":
                            allowed = CanUploadConnectAllowed(currentOperation);
                            break;
                    }
                }
            }
            catch (Exception)
            {
                // The drive state is unknown, so the operation is refused.
                allowed = false;
            }
            result[0] = allowed;
            return result;
        }
        public override void EndExecute()
        {
            // The drive status handler is released at the end of each execution.
            this.deviceStatusHandler?.ReleaseDriveStatusHandler();
            base.EndExecute();
        }
        private bool CanDownloadAllowed()
        {
            bool result = false;
            if (this.kernel != null)
            {   
                // A second session always blocks download, whatever the drive state is.
                if(this.deviceStatusHandler.IsSecondSession())
                {
                    this.kernel.ServicesManager.NotifyError(ErrorLevel.Critical, Resources.SecondSessionDownloadDeniedMessage);
                    result = false;
                }
                else if (!this.deviceStatusHandler.CanReadDriveStatus())
                {
                    this.kernel.ServicesManager.NotifyError(ErrorLevel.Critical, Resources.ErrorReadingDriveStatus);
                    result = false;
                }
                else
                {
                    // Download needs the drive out of configuration fault (or the user's leave to
                    // go on) and then also a stopped motor with no current injection.
                    result = this.deviceStatusHandler.IsDriveInConfigurationFault("Download");
                    if (result)
                    {
                        if (this.deviceStatusHandler.IsMotorRunning() || this.deviceStatusHandler.IsCurrentInjected())
                        {
                            // When the protocol is in timeout the refusal is silent, with no error
                            // message shown.
                            if (this.protocolsManager != null && !this.protocolsManager.IsInTimeout())
                            {
                                this.kernel.ServicesManager.NotifyError(ErrorLevel.Critical, Resources.ErrorDownLoadAbortedMotorRunning);
                            }
                            result = false;
                        }
                    }
                }
            }
            return result;
        }
        private bool CanUploadConnectAllowed(string currentOperation)
        {
            bool result = false;
            // Throws if the brick was not a SystemDeviceBrick, because the handler is then null;
            // the exception in DoExecute yields false.
            if (!this.deviceStatusHandler.CanReadDriveStatus())
            {
                kernel.ServicesManager.NotifyError(ErrorLevel.Critical, Resources.ErrorReadingDriveStatus);
                result = false;
            }
            else
            {
                // Upload or Connect needs the drive out of both the configuration fault and the CFF2
                // fault, or the user's leave to go on for each.
                result = this.deviceStatusHandler.IsDriveInConfigurationFault(currentOperation) && this.deviceStatusHandler.IsDeviceInCff2Fault();
            }
            return result;
        }
        private bool UpdateCurrentOperationAttribute(string valueString)
        {
            var attributeToChange = this.systemDeviceBrick?.ExtraDataParametersManager?.GetElement("MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#CurrentDtmOperation") as IAttribute;
            return attributeToChange != null && attributeToChange.ChangeFrom(this, valueString, true);
        }
    }
}
