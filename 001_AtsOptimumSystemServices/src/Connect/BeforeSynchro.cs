/*
 * Runs the before-connected-mode synchronous service on the device and reduces its reply to a
 * single boolean success flag. The caller receives { true } only when the device's first result is
 * the boolean true, and any other reply yields { false }. If the device call throws, the caller
 * gets an empty array instead.
 */
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using ParametersManager.Architecture;
using System;

namespace AtsOptimumSystemServices.Connect
{
    /// <summary>
    /// Contains the actions that must be done for the Before Synchro Execution
    /// </summary>
    /// <remarks>
    /// No specific action
    /// </remarks>
    ///
    internal class BeforeSynchro : SynchronousConnectService
    {
        private const string BeforeConnectedModeService = "BeforeConnectedMode";
        private const string MonitoringSessionTimeOutServiceId = "MonitoringSessionTimeOutService";

        private readonly IDeviceBrick _systemDeviceBrick;

        /// <summary>
        /// Constuctor
        /// </summary>
        public BeforeSynchro(IServiceOwner serviceOwner) : base(BeforeConnectedModeService, serviceOwner, BeforeConnectedModeService)
        {
            _systemDeviceBrick = serviceOwner as SystemDeviceBrick;
        }

        protected override object[] DoExecute(params object[] arguments)
        {
            // Stays empty if DoExecuteOnDevice throws, so an exception gives an empty array rather
            // than { false }.
            var result = new object[] { };
            try
            {
                var success = false;
                var synchroExecutionResult = DoExecuteOnDevice(arguments);
                // Null, empty or non-boolean replies leave success false. For example, a reply of
                // { "OK" } becomes { false }, while { true, 5 } becomes { true }.
                if (synchroExecutionResult != null && synchroExecutionResult.Length > 0)
                {
                    var first = synchroExecutionResult[0];
                    if (first is bool)
                        success = (bool)first;
                }
                result = new object[] {success};
            }
            catch (Exception)
            {
                // Do nothing.
            }

            return result;
        }
    }
}
