using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using ParametersManager.Architecture;

namespace AtsOptimumSystemServices.Connect
{
    /// <summary>
    /// Contains the actions that must be done for the AfterSynchroExecution
    /// </summary>
    /// <remarks>
    /// No specific action
    /// </remarks>
    ///
    internal class AfterSynchro : SynchronousConnectService
    {
        /// <summary>
        /// The same id is passed as both the service name and the third base argument.
        /// </summary>
        private const string AfterConnectedModeServiceId = "AfterConnectedMode";
        private const string MonitoringSessionTimeOutServiceId = "MonitoringSessionTimeOutService";

        private readonly IDeviceBrick _systemDeviceBrick;

        /// <summary>
        /// Constuctor
        /// </summary>
        public AfterSynchro(IServiceOwner serviceOwner) : base(AfterConnectedModeServiceId, serviceOwner, AfterConnectedModeServiceId)
        {
            // This is null when the owner is not a SystemDeviceBrick.
            _systemDeviceBrick = serviceOwner as SystemDeviceBrick;
        }

        /// <summary>
        /// The device result is returned as is. Unlike BeforeSynchro, it is not reduced to a single
        /// bool.
        /// </summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            return DoExecuteOnDevice(arguments);
        }
    }
}
