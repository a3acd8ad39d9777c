/*
 * Gives subclasses a shared way to reach the parameter holding device identification data and to
 * send commands to the drive. A subclass supplies the temporary and current topology paths, and
 * InitializeIdentificationParameters picks one by topology and caches that parameter. It must run
 * before GetAttribute or UpdateParameter, which return null or do nothing while the cache is null.
 * GetAttribute falls back to the RAM Value attribute of the device parameter model when the cached
 * parameter lacks the name. ExecuteCommunicationService forwards commands to the protocols manager
 * captured at construction and unpacks the read results.
 */
using System;
using ParametersManager.Valorizations.Parameters;
using DriveTransportServices.DriveTransportTypes;
using DD.ProtMgr.Architecture;
using DD.SysDev.Architecture;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;

namespace AtsOptimumSystemServices.ServiceHelper
{
    /// <summary>
    /// Base class to handle Parameter Idenification
    /// </summary>
    public abstract class BaseIdentificationParameterHandler
    {
        #region Constants

        //Status index when identification is started and its result is probable not Ready.
        //Check DeviceIdentificationParameter.mar modification.
        public const ushort StatusIndex = 0;

        //Result index when identification is started and its result is probable not Ready.
        //Check DeviceIdentificationParameter.mar modification
        public const ushort ResultIndex = 1;

        #endregion Constants

        #region Private Fields

        /// <summary>
        /// Captured once in the constructor, so a later change of the brick's protocols manager is
        /// not picked up.
        /// </summary>
        private readonly IProtocolsManagerPort protocolsManager;
        private readonly IDeviceBrick deviceBrickInstance;

        /// <summary>
        /// Null until InitializeIdentificationParameters finds the element, and reset to null if
        /// that lookup throws.
        /// </summary>
        protected IParameter identificationParamter;

        protected abstract string TempIdentificationParameterPath { get; }

        protected abstract string CurrentIdentificationParameterPath { get; }

        #endregion Private Fields

        #region Constructors

        /// <summary>
        /// Default Constructor.
        /// </summary>
        /// <param name="deviceBrick"></param>
        public BaseIdentificationParameterHandler(IDeviceBrick deviceBrick)
        {
            this.deviceBrickInstance = deviceBrick;
            protocolsManager = deviceBrickInstance?.ProtocolsManager;
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Initializes the Identification Parameters.
        /// </summary>
        /// <param name="parameterManager"></param>
        /// <param name="topologyEnum"></param>
        public void InitializeIdentificationParameters(IParametersManagerPort parameterManager,
            CommonUtilities.TopologyModelEnum topologyEnum)
        {
            try
            {
                // Only TEMP and CURRENT select a path; any other topology leaves the previously
                // cached parameter unchanged.
                if (topologyEnum == CommonUtilities.TopologyModelEnum.TEMP)
                {
                    identificationParamter =
                        parameterManager?.GetElement(TempIdentificationParameterPath) as IParameter;
                }
                else if (topologyEnum == CommonUtilities.TopologyModelEnum.CURRENT)
                {
                    identificationParamter =
                        parameterManager?.GetElement(CurrentIdentificationParameterPath) as
                            IParameter;
                }
            }
            catch (Exception)
            {
                identificationParamter = null;
            }
        }

        /// <summary>
        /// Get the Attribute which you passed to this method as string
        /// </summary>
        /// <param name="attributeName">Name of the attribute to which you  to retrieve</param>
        /// <returns></returns>
        public IAttribute GetAttribute(string attributeName)
        {
            IAttribute returnAttribute = null;
            try
            {
                // Returns null at once when no identification parameter is cached, even if the
                // device model would hold the name.
                if (identificationParamter != null)
                {
                    var attribute = identificationParamter.GetAttribute(attributeName);
                    if (attribute == null)
                    {
                        // The attribute name is reused as a parameter name in the device model's
                        // RAM configuration, and that parameter's Value attribute is returned
                        // instead.
                        attribute = GetValueAttributeFromParameterModel(attributeName);
                    }

                    if (attribute != null)
                    {
                        returnAttribute = attribute;
                    }
                }
            }
            catch (Exception)
            {
            }

            return returnAttribute;
        }

        public IAttribute GetValueAttributeFromParameterModel(string parameterName)
        {
            IAttribute returnAttribute = null;
            try
            {
                if (deviceBrickInstance?.Kernel?.ElementsProvider != null)
                {
                    // The path is the kernel domain id plus a fixed suffix; a missing element, or
                    // a null anywhere in the model, configuration and parameter chain, yields
                    // null.
                    var deviceModelPath = deviceBrickInstance.Kernel.DomainId + "#DEV#Drive#DeviceModule.CD.ParameterModel";
                    if (deviceBrickInstance.Kernel.ElementsProvider.ContainsElement(deviceModelPath))
                    {
                        returnAttribute =
                            deviceBrickInstance.Kernel.ElementsProvider.GetElement<ParametersManager.Architecture.ParametersManagerBrick>(deviceModelPath)
                                ?.GetModel(ParameterModels.DeviceParameters)?.GetConfiguration(ConfigurationNames.RAM)
                                ?.GetParameter(parameterName)?.GetAttribute(ParameterAttributes.Value);
                    }
                }
            }
            catch (Exception)
            {
            }

            return returnAttribute;
        }

        /// <summary>
        /// Update the attriubjet for the specified Attribute name.
        /// </summary>
        /// <param name="attributeName"></param>
        /// <param name="value"></param>
        public void UpdateParameter(string attributeName, Object value)
        {
            // Only attributes directly on the cached parameter are written, with no fallback to
            // the device model; exceptions from ChangeFrom reach the caller.
            if (identificationParamter != null)
            {
                var attribute = identificationParamter.GetAttribute(attributeName);
                if (attribute != null)
                {
                    attribute.ChangeFrom(this, value, true);
                }
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Execute Communication Function to send command along with the custom/overloaded methods
        /// </summary>
        /// <param name="serviceId"></param>
        /// <param name="objectIds"></param>
        /// <returns></returns>
        protected ReadObjectResult[] ExecuteCommunicationService(string serviceId, object[] objectIds)
        {
            ReadObjectResult[] results = null;
            var response = protocolsManager?.ExecuteCommunicationService(serviceId, objectIds);
            // The response must have at least two elements with a bool first. The second element
            // is returned when it is a ReadObjectResult array, whatever that bool holds, and null
            // is returned otherwise.
            if (response != null && response.Length >= 2 && response[0] is bool)
            {
                var readObjectResults = response[1] as ReadObjectResult[];
                if (readObjectResults != null)
                {
                    results = readObjectResults;
                }
            }

            return results;
        }

        #endregion Private Methods
    }
}
