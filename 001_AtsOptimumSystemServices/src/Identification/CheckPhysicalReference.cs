using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using System;

namespace AtsOptimumSystemServices.src.Identification
{
    /// <summary>
    /// Service to find the device or system compatibility.
    /// </summary>
    [DefaultService(true)]
    internal class CheckPhysicalReference : SynchronousService
    {
        /// <summary>
        /// Copy of ServiceId.
        /// </summary>
        private const string ServiceId = "CheckPhysicalReference";

        /// <summary>
        /// Device Brick (MX). Initialized in Constructor.
        /// </summary>
        private readonly IDeviceBrick _deviceBrick;

        /// <summary>
        /// System Device Brick. Initialized in Constructor.
        /// </summary>
        private readonly SystemDeviceBrick _systemDeviceBrick;

        /// <summary>
        /// Initializes a new instance of the <see cref="CheckPhysicalReference" /> class.
        /// </summary>
        /// <param name="serviceOwner">The service owner.</param>
        public CheckPhysicalReference(IDeviceBrick serviceOwner)
            : base(ServiceId, serviceOwner)
        {
            // The cast yields null when the owner is not a SystemDeviceBrick, and that null is
            // passed on to the compatibility handler.
            this._deviceBrick = serviceOwner;
            this._systemDeviceBrick = this._deviceBrick as SystemDeviceBrick;
        }

        #region SynchronousService Overrides

        /// <summary>
        /// Executes the Service synchronously.
        /// </summary>
        /// <param name="arguments">List of parameters for service execution.</param>
        /// <returns>
        /// Result of Service Execution.
        /// </returns>
        protected override object[] DoExecute(params object[] arguments)
        {
            // Starts as true; an exception in any validation returns false.
            var isCompatible = true;
            try
            {
                // Type, reference and firmware are checked in order, and each later check runs
                // only if the earlier ones passed.
                var compatibilityDataHandler = new CompatibilityDataHandler(this._deviceBrick, this._systemDeviceBrick);

                // Validates the device type.
                isCompatible = compatibilityDataHandler.ValidateDeviceType();

                // Validates the device reference.
                isCompatible = isCompatible && compatibilityDataHandler.ValidateDeviceReference();

                // Validates the device firmware.
                isCompatible = isCompatible && compatibilityDataHandler.ValidateDeviceFirmware();
            }
            catch (Exception)
            {
                // The device was not checked, so it is not reported compatible.
                isCompatible = false;
            }

            return new object[] { isCompatible };
        }
        #endregion
    }
}
