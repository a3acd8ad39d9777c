using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using DD.FM;
using DD.SysDev.Architecture;
using ParametersManager.Valorizations.Attributes;
using System;
using System.Collections.Generic;


namespace AtsOptimumSystemServices.Download
{
    /// <summary>
    /// Service to download complete Device or System to SmartCard.
    /// </summary>
    [DefaultService(true)]
    public class AtsOptimumDownloadProduct : AsynchronousService
    {
        #region Fields

        /// <summary>
        /// Flag to know if Download successful or not.
        /// </summary>
        private bool _transferSucceeded;

        /// <summary>
        /// Copy of currently downloading device.
        /// </summary>
        private IDeviceBrick _currentDevice;

        /// <summary>
        /// Copy of the system on which DownloadSystem service is called
        /// </summary>
        private readonly IDeviceBrick _systemDevice;

        /// <summary>
        /// SystemDeviceBrick Brick (System). Initialized in Constructor.
        /// </summary>
        private SystemDeviceBrick _systemDeviceBrick;

        /// <summary>
        /// Name part identifying the Unity FDT tool.
        /// </summary>
        private const string Unity = "Unity";

        /// <summary>
        /// Id for DownloadSystem Service
        /// </summary>
        private const string DownloadSystemServiceId = "DownloadSystem";

        /// <summary>
        /// Id for DownloadDevice Service.
        /// </summary>
        private const string DownloadDeviceServiceId = "DownloadDevice";

        ///<summary>
        ///Attribute path for Fdt Name Information in extra data.
        ///</summary>
        private const string FdtToolIdentificationPath = "MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#FdtToolIdentification|ATB#Name";

        ///<summary>
        ///Attribute path for ProcessParameterModified Information in extra data.
        ///</summary>
        private const string ProcessParameterModifiedAttributePath = "MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#ProcessParameterModified";

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AtsOptimumDownloadProduct" /> class.
        /// </summary>
        /// <param name="serviceOwner">The service owner.</param>
        public AtsOptimumDownloadProduct(IDeviceBrick serviceOwner)
            : base(DownloadSystemServiceId, serviceOwner)
        {
            // The system brick is only stored here; its cast to SystemDeviceBrick happens in
            // BeforeRun.
            this._systemDevice = serviceOwner;
        }

        #endregion

        #region AsynchronousService Overrides

        /// <summary>
        /// Executed before the asynchronous service is actually executed.
        /// </summary>
        /// <param name="arguments">Parameters for service execution.</param>
        /// <returns>
        /// True if service completed successfully. Else False.
        /// </returns>
        public override bool BeforeRun(params object[] arguments)
        {
            bool status = false;

            try
            {
                // The cast is done again on each run; a null result skips the user warning while
                // status is still set to true.
                this._systemDeviceBrick = this._systemDevice as SystemDeviceBrick;

                if (this._systemDeviceBrick != null && !this._systemDeviceBrick.IsPS3FDT())
                {
                    var processParameterModifiedAttribute = this._systemDeviceBrick.ExtraDataParametersManager.GetAttribute(ProcessParameterModifiedAttributePath);
                    // Chooses the offline-build warning when a process parameter has been
                    // modified.
                    string message = (processParameterModifiedAttribute != null && processParameterModifiedAttribute.AsBoolean()) ? Properties.Resources.Message_Download_Warning_Offline_Build : Properties.Resources.Message_Download_Warning;

                    var fdtToolIdentification = this._systemDeviceBrick.ExtraDataParametersManager.GetAttribute(FdtToolIdentificationPath);
                    // A dialog is shown only when the tool name is present and does not contain
                    // "Unity"; otherwise, including when the name is missing, the warning goes
                    // through NotifyError.
                    if (fdtToolIdentification != null && !fdtToolIdentification.AsString().Contains(Unity))
                    {
                        IMessage spyMsg = new MsgConf(MsgIco.msgiWarning, MsgStyle.msgsOk, MsgBt.msgbtOk, AtsOptimumSystemServices.Properties.Resources.Message_Title_Download_Status);
                        List<string> spyArgList = new List<string>() { message };
                        this._systemDeviceBrick.FunctionManager.DisplayMessageDialogBox(spyMsg, spyArgList);
                    }
                    else
                    {
                        this.kernel?.ServicesManager?.NotifyError(ErrorLevel.Warning, message);
                    }
                }
                
                status = true;
            }
            catch (Exception)
            {
                // Unable to handle.
            }

            return status;
        }

        /// <summary>
        /// Executed after the asynchronous service has actually been executed or interrupted.
        /// </summary>
        /// <param name="interupted">Indicates whether the run has been interrupted.</param>
        /// <param name="arguments">The output.</param>
        /// <returns>
        /// Contains the output value of the service.
        /// </returns>
        public override object[] AfterRun(bool interupted, params object[] arguments)
        {
            object[] output = null;

            try
            {
                // Closes the download service on the last device that was started, even when the
                // run was interrupted; the earlier devices' services were closed in the loop.
                this._currentDevice?.EndSynchronousDeviceService(DownloadDeviceServiceId, null);

                // The success message appears only when every transfer succeeded; failures give no
                // notice here.
                if (this._transferSucceeded && this._systemDeviceBrick != null && !this._systemDeviceBrick.IsPS3FDT())
                {
                    var fdtToolIdentification = this._systemDeviceBrick.ExtraDataParametersManager.GetAttribute(FdtToolIdentificationPath);
                    if (fdtToolIdentification != null && !fdtToolIdentification.AsString().Contains(Unity))
                    {
                        IMessage spyMsg = new MsgConf(MsgIco.msgiInformation, MsgStyle.msgsOk, MsgBt.msgbtOk, AtsOptimumSystemServices.Properties.Resources.Message_Title_Download_Status);
                        List<string> spyArgList = new List<string>() { AtsOptimumSystemServices.Properties.Resources.Message_Download_Successful };
                        this._systemDeviceBrick.FunctionManager.DisplayMessageDialogBox(spyMsg, spyArgList); 
                    }
                    else
                    {
                        this.kernel?.ServicesManager?.NotifyError(ErrorLevel.Info, AtsOptimumSystemServices.Properties.Resources.Message_Download_Successful);
                    }
                }

                // When an exception occurs, output stays null instead of a result array.
                output = new object[] { this._transferSucceeded };
            }
            catch (Exception)
            {
                // Unable to handle.
            }

            return output;
        }

        /// <summary>
        /// Runs this instance.
        /// </summary>
        /// <param name="arguments">The arguments.</param>
        protected override void OnRun(params object[] arguments)
        {
            try
            {
                this.LaunchTransfer();
            }
            catch (Exception)
            {
                // A device that throws has not been written, so the run does not succeed.
                this._transferSucceeded = false;
            }
        }

        /// <summary>
        /// Launches Download operation.
        /// </summary>
        private void LaunchTransfer()
        {
            // Reset so that a failed or empty run reports false, and so that no device of an
            // earlier run is ended again.
            this._transferSucceeded = false;
            this._currentDevice = null;
            bool anyTransferFailed = false;

            if (this._systemDevice?.SubDevices != null &&
                    this._systemDevice.SubDevices.Count > 0)
            {
                // Every sub-device is tried in turn; the run succeeds only when a device returned
                // true and none returned false.
                foreach (var brick in this._systemDevice.SubDevices.Values)
                {
                    // The previous device's service is ended before the next one starts. Stored
                    // before the init call, so AfterRun ends the service on the last device even
                    // if the init failed.
                    this._currentDevice?.EndSynchronousDeviceService(DownloadDeviceServiceId, null);
                    this._currentDevice = brick;

                    if (brick.SynchronousServiceExists(DownloadDeviceServiceId) &&
                        brick.InitSynchronousDeviceService(DownloadDeviceServiceId, null))
                    {
                        var inPutArgs = brick.ExecuteSynchronousDeviceService(DownloadDeviceServiceId, null) as object[];
                        // A missing or non-bool result leaves the flag as the previous devices set it.
                        if (inPutArgs != null && inPutArgs.Length != 0)
                        {
                            var parameterValue = inPutArgs[0];
                            if (parameterValue is bool)
                            {
                                anyTransferFailed = anyTransferFailed || !(bool)parameterValue;
                                this._transferSucceeded = !anyTransferFailed;
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
