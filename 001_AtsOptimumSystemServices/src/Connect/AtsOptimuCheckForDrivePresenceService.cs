/*
 * Supplies the drive-presence check with a fixed 2000 check interval and a drive identifier taken
 * from the kernel's domain id, or "AtsOptimum" when no kernel is attached. Each check step calls
 * Stop as soon as the protocol manager reports a timeout. Any exception raised in that step is
 * swallowed, so it never propagates out of DoOneStep.
 */
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using DD.SysDev.System;
using System;
using ArchitectureLayer.Architecture;

namespace AtsOptimumSystemServices.Connect
{
    /// <summary>
    /// Check the presence of the Drive : the communication fault is forced when the result is not ok.
    /// </summary>
    [DefaultService(false)]
    internal class AtsOptimuCheckForDrivePresenceService : CheckForDrivePresenceService
    {
        private const int CheckInterval = 2000;
        private const string DomainID = "AtsOptimum";

        /// <summary>
        /// Constructor
        /// </summary>
        public AtsOptimuCheckForDrivePresenceService(IServiceOwner serviceOwner) : base(serviceOwner)
        {
        }

        public override int GetCheckInterval()
        {
            return CheckInterval;
        }

        public override string GetDriveIdentifier()
        {
            // Falls back to the constant so an identifier is returned even while the system device
            // has no kernel.
            if (m_systemDevice.Kernel == null) return DomainID;
            return m_systemDevice.Kernel.DomainId;
        }

        protected override void DoOneStep()
        {
            try
            {
                // A null protocol manager is treated as no timeout, so Stop is not called.
                if (m_systemDevice.ProtocolManager != null &&
                    m_systemDevice.ProtocolManager.IsInTimeout())
                {
                    Stop();
                }
            }
            catch (Exception)
            {
                // Do nothing.
            }
        }
    }
}
