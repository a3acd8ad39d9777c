/*
 * Answers a request for control parameters with an XML string. A default Ethernet parameter
 * template gets the device tag as its DeviceName. The template is then replaced either by the
 * result of an internal GetCurrentControlParameters service, when one is registered, or by the
 * stored ControlParameters attribute, when that is non-empty. A string result is finally passed to
 * the topology handler, which edits it in place using the DTM topology, while DecodeParameters and
 * EncodeResult pass arrays through unchanged.
 */
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using AtsOptimumSystemServices.ServiceHelper;
using DD.SysDev.Architecture;
using ParametersManager.Valorizations.Attributes;
using System;
using System.Collections.Generic;

namespace AtsOptimumSystemServices.Common
{
    [DefaultService(true)]
    class GetControlParameters : DD.SysDev.System.InputService
    {
        private readonly SystemDeviceBrick systemDevice;
        readonly CompatibilityDataHandler compatibilityDataHandler;
        private readonly AtsOptimumSystemServices.ServiceHelper.TopologyDataHandler topologyDataHandler;
        public GetControlParameters(DeviceBrick serviceOwner)
            : base("GetControlParameters", serviceOwner)
        {

            // Any exception while creating the helpers is swallowed, leaving them null;
            // ExecuteService reaches the topology handler only through null-conditional calls,
            // which also skip evaluating the topology argument.
            try
            {
                systemDevice = serviceOwner as SystemDeviceBrick;
                compatibilityDataHandler = new CompatibilityDataHandler(serviceOwner, systemDevice);
                topologyDataHandler = new AtsOptimumSystemServices.ServiceHelper.TopologyDataHandler(serviceOwner, systemDevice);
            }
            catch (Exception)
            {

            }
        }
        protected override object[] DecodeParameters(object[] parameters)
        {
            return parameters;
        }
        protected override object[] ExecuteService(object[] parameters)
        {
            object[] result = null;
            if (kernel != null)
            {
                var sManager = kernel.ServicesManager;
                // The only placeholder is {0} in the DeviceName value, filled by string.Format
                // below.
                string controlParameterData = "<?xml version='1.0' encoding='UTF-8'?><CetControlParameters xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'  xsi:noNamespaceSchemaLocation='CetControlParameters.xsd'><ParameterGroup  id='EthernetParameters' lockedForChanges='true'> <Parameter id='IPAddress' lockedForChanges='true' value=''/><Parameter id='GatewayAddress' lockedForChanges='true' value=''/><Parameter id='Subnet' lockedForChanges='true' value=''/><Parameter id='DHCPEnabled' lockedForChanges='true' value='true'/><Parameter id='DeviceName' lockedForChanges='true' value='{0}'/></ParameterGroup></CetControlParameters>";

                try
                {
                    IAttribute deviceNameAttribute = systemDevice?.extraDataParametersManager.GetAttribute("MDL#Environment|CFG#ProjectInformation|ATB#DtmTag");
                    if (deviceNameAttribute != null)
                    {
                        // Tags over 16 characters are cut to their first 16, so a 20-character tag
                        // loses its last 4; a null tag formats as an empty value.
                        const int maxLength = 16;
                        string deviceName = deviceNameAttribute.AsString();
                        if (!string.IsNullOrEmpty(deviceName) && deviceName.Length > maxLength)
                        {
                            deviceName = deviceName.Remove(maxLength);
                        }
                        controlParameterData = string.Format(controlParameterData, deviceName);
                    }
                    else
                    {
                        controlParameterData = string.Format(controlParameterData, string.Empty);
                    }
                    // A registered internal service takes precedence, and its result replaces the
                    // formatted template entirely.
                    if (sManager.SynchronousServiceRegistered("GetCurrentControlParameters"))
                    {
                        result = sManager.ExecuteInternalService("GetCurrentControlParameters", parameters);
                    }
                    else
                    {
                        
                        IAttribute controlParameterAttribute = topologyDataHandler?.ExtraDataParametersManagerBrick?.GetElement("MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#ControlParameters") as IAttribute;
                        if (controlParameterAttribute != null && !string.IsNullOrEmpty(controlParameterAttribute.AsString()))
                        {
                            controlParameterData = controlParameterAttribute.AsString();
                        }
                        // The data is non-empty in this branch, since both the template and an
                        // accepted stored value are non-empty, so the kernel is marked as
                        // control-interface-plus here.
                        if (!kernel.IsControlInterfacePlus && !string.IsNullOrEmpty(controlParameterData))
                        {
                            kernel.IsControlInterfacePlus = true;
                        }
                        result = new object[] { controlParameterData };
                    }
                    if (result != null && result.Length > 0)
                    {
                        string controlParameterString = result[0] as string;
                        // Only a string first element is topology-processed; the result is rebuilt
                        // as a one-element array holding the edited string.
                        if (controlParameterString != null)
                        {
                            topologyDataHandler?.UpdateTopologyInformation(ref controlParameterString, compatibilityDataHandler.GetDtmTopology());
                            result = new object[1] { controlParameterString };
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures are reported as critical with the exception message and answered
                    // with an empty string.
                    kernel?.ServicesManager?.NotifyError(ErrorLevel.Critical, "Error occurred while getting control parameters data.\r\n Message:" + ex.Message);
                    result = new object[] { string.Empty };
                }

            }
            // Null when the kernel is not available.
            return result;
        }

        protected override object[] EncodeResult(object[] parameters)
        {
            return parameters;
        }
    }
}
