/*
 * Runs the system-level upload by finding a subdevice that offers the synchronous UploadDevice
 * service and executing it. BeforeRun warns the user, OnRun performs the transfer and records the
 * outcome in TranferSuceeded and currentDevice, and AfterRun ends the subdevice service and
 * reports success from those fields. Messages go to a dialog box, or to the services manager as a
 * notification when the tool identification attribute is missing or contains "Unity". Nothing is
 * shown when IsPS3FDT is true.
 */
using System;
using System.Collections.Generic;
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using AtsOptimumSystemServices.Properties;
using DD.FM;
using ParametersManager.Valorizations.Attributes;

namespace AtsOptimumSystemServices.Upload
{
    public class AtsOptimumUploadProduct : AsynchronousService
    {
        #region fields

        protected IDeviceBrick DeviceBrickInstance;
        private SystemDeviceBrick systemDeviceBrickInstance;

        /// <summary>
        /// Last subdevice visited by LaunchTransfer, not necessarily one that ran the upload;
        /// AfterRun ends the UploadDevice service on it.
        /// </summary>
        private IDeviceBrick currentDevice;
        /// <summary>
        /// Reset to false at the start of each transfer and set only from a boolean upload result;
        /// AfterRun returns it.
        /// </summary>
        protected bool TranferSuceeded;
        private const string UploadDriveServiceId = "UploadDevice";
        private const string UploadSystemServiceId = "UploadSystem";
        private const string FdtToolIdentificationPath = "MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#FdtToolIdentification|ATB#Name";

        #endregion

        #region constructor

        public AtsOptimumUploadProduct(IDeviceBrick serviceOwner) :
            base(UploadSystemServiceId, serviceOwner)
        {
            DeviceBrickInstance = serviceOwner;
            systemDeviceBrickInstance = DeviceBrickInstance as SystemDeviceBrick;
        }

        #endregion


        #region public methods

        /// <summary>
        /// The success message is shown only when the transfer succeeded; the returned array always
        /// carries TranferSuceeded, even when the end step throws.
        /// </summary>
        public override object[] AfterRun(bool interupted, params object[] arguments)
        {
            try
            {
                if (currentDevice != null)
                {
                    currentDevice.EndSynchronousDeviceService(UploadDriveServiceId);
                }

                if (TranferSuceeded && systemDeviceBrickInstance != null && !systemDeviceBrickInstance.IsPS3FDT())
                {
                    var fdtToolIdentification = systemDeviceBrickInstance.ExtraDataParametersManager?.GetAttribute(FdtToolIdentificationPath);
                    if (fdtToolIdentification != null && !fdtToolIdentification.AsString().Contains("Unity"))
                    {
                        ShowDialogMessage(MsgIco.Information, Resources.Message_Upload_Successful);
                    }                       
                    else
                    {
                        kernel.ServicesManager?.NotifyError(ErrorLevel.Information, Resources.Message_Upload_Successful);
                    }
                }
            }
            catch (Exception)
            {
            }

            return new object[] { TranferSuceeded };
        }

        /// <summary>
        /// Only warns; it always returns true, so the run is never blocked here.
        /// </summary>
        public override bool BeforeRun(params object[] arguments)
        {
            try
            {
                if (systemDeviceBrickInstance != null && !systemDeviceBrickInstance.IsPS3FDT())
                {
                    var fdtToolIdentification = systemDeviceBrickInstance.ExtraDataParametersManager?.GetAttribute(FdtToolIdentificationPath);
                    if (fdtToolIdentification != null && !fdtToolIdentification.AsString().Contains("Unity"))
                    {
                        ShowDialogMessage(MsgIco.Exclamation, Resources.Message_Upload_Warning);
                    }
                    else
                    {
                        kernel.ServicesManager.NotifyError(ErrorLevel.Warning, Resources.Message_Upload_Warning);
                    }
                }
            }
            catch (Exception)
            {
            }

            return true;
        }

        protected override void OnRun(params object[] arguments)
        {
            LaunchTransfer();
        }

        #endregion


        #region private methods

        private void ShowDialogMessage(MsgIco icon, string message)
        {
            MsgConf msgConf = new MsgConf(icon, MsgStyle.UseIcon, MsgBt.Ok, Resources.Message_Title_Upload_Status);
            var messages = new List<string> { message };
            systemDeviceBrickInstance.FunctionManager.DisplayMessageDialogBox(msgConf, messages);
        }


        /// <summary>
        /// Stops at the first subdevice that has the service and whose initialization succeeds,
        /// whatever its result; subdevices without the service or with a failed initialization are
        /// skipped.
        /// </summary>
        private void LaunchTransfer()
        {
            TranferSuceeded = false;
            if (DeviceBrickInstance != null && DeviceBrickInstance.SubDevices != null && DeviceBrickInstance.SubDevices.Count > 0)
            {
                foreach (IDeviceBrick subDevice in DeviceBrickInstance.SubDevices.Values)
                {
                    currentDevice = subDevice;
                    if (subDevice.SynchronousServiceExists(UploadDriveServiceId))
                    {
                        if (subDevice.InitSynchronousDeviceService(UploadDriveServiceId, null))
                        {
                            var uploadResults = subDevice.ExecuteSynchronousDeviceService(UploadDriveServiceId, null);
                            // A null or empty result, or a non-boolean first element, ends the
                            // loop with TranferSuceeded still false.
                            if (uploadResults == null || uploadResults.Length == 0)
                            {
                                break;
                            }
                            object result = uploadResults[0];
                            if (!(result is bool))
                            {
                                break;
                            }
                            bool transfer = (bool)result;
                            TranferSuceeded = transfer;
                            break;
                        }
                    }
                }
            }
        }

        #endregion

    }
}
