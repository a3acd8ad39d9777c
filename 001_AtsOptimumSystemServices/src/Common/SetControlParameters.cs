/*
 * Accepts control parameter XML from the caller and applies it to the device model. The XML is
 * split into parameter groups by the topology handler and is also forwarded to an internal
 * SetCurrentControlParameters service when one is registered. A TopologyParameters group updates
 * the topology as a preselection. When the ControlParameters attribute exists, an
 * EthernetParameters group may switch the current communication protocol, flags a change against
 * the stored XML, stores the new XML and copies its DeviceName. Every path, including errors,
 * returns a single empty string.
 */
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using AtsOptimumSystemServices.Properties;
using AtsOptimumSystemServices.ServiceHelper;
using DD.SysDev.Architecture;
using ParametersManager.Valorizations.Attributes;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace AtsOptimumSystemServices.Common
{
    [DefaultService(true)]
    class SetControlParameters : DD.SysDev.System.InputService
    {
        /// <summary>
        /// Paths into the extra-data parameter model for the attributes this service reads and
        /// writes.
        /// </summary>
        private const string FdtToolIdentificationPath = "MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#FdtToolIdentification|ATB#Name";
        private const string CurrentCommProtocolPath = "MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#CurrentCommProtocol";
        private const string ControlParametersPath =  "MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#ControlParameters";
        private const string ProcessParamModifiedAttrPath =  "MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#ProcessParameterModified";
        private const string DeviceNamePath =  "MDL#Environment|CFG#ProjectInformation|ATB#DeviceName";

        private readonly SystemDeviceBrick systemDeviceBrick;
        readonly CompatibilityDataHandler compatibilityDataHandler;
        private readonly AtsOptimumSystemServices.ServiceHelper.TopologyDataHandler topologyDataHandler;
        public SetControlParameters(DeviceBrick serviceOwner)
            : base("SetControlParameters", serviceOwner)
        {
            systemDeviceBrick = serviceOwner as SystemDeviceBrick;
            compatibilityDataHandler = new CompatibilityDataHandler(serviceOwner, systemDeviceBrick);
            topologyDataHandler = new AtsOptimumSystemServices.ServiceHelper.TopologyDataHandler(serviceOwner, systemDeviceBrick);
        }


        protected override object[] DecodeParameters(object[] parameters)
        {
            return parameters;
        }

        protected override object[] ExecuteService(object[] parameters)
        {
            object[] result;
            try
            {
                var sManager = this.kernel?.ServicesManager;
                string parametersData = parameters[0] as string;
                List<ControlParameterGroup> controlParameterGroups = this.topologyDataHandler?.ReadControlParameters(parametersData);
                if (sManager != null && sManager.SynchronousServiceRegistered("SetCurrentControlParameters"))
                {
                    result = sManager.ExecuteInternalService("SetCurrentControlParameters", parameters);
                }
                // All model updates are skipped when the kernel or its domain id is missing.
                if (this.kernel?.DomainId != null)
                {
                    IAttribute controlParameterAttribute = this.topologyDataHandler?.ExtraDataParametersManagerBrick?.GetElement(ControlParametersPath) as IAttribute;

                    // Groups are found by exact Id, so each step is skipped when its group is
                    // absent.
                    ControlParameterGroup topologyParametersGroup = controlParameterGroups.Find(group => group.Id.Equals("TopologyParameters"));
                    if (topologyParametersGroup != null)
                    {
                        // A new TopologyInformation is built on each call, and the DTM topology is
                        // passed as the reference for the preselect.
                        this.topologyDataHandler?.UpdateTopologyFromPreselect(topologyParametersGroup, new TopologyInformation(), compatibilityDataHandler.GetDtmTopology());
                    }
                    if (controlParameterAttribute != null)
                    {
                        // Any non-empty input marks the kernel as control-interface-plus.
                        if (this.kernel != null && !this.kernel.IsControlInterfacePlus && !string.IsNullOrEmpty(parametersData))
                        {
                            this.kernel.IsControlInterfacePlus = true;
                        }
                        ControlParameterGroup ethernetParametersGrp = controlParameterGroups.Find(group => group.Id.Equals("EthernetParameters"));
                        if (ethernetParametersGrp != null)
                        {
                            IAttribute currentCommProtocolAttr = this.topologyDataHandler?.ExtraDataParametersManagerBrick?.GetElement(CurrentCommProtocolPath) as IAttribute;
                            IAttribute fdtNameAttribute = this.topologyDataHandler?.ExtraDataParametersManagerBrick?.GetElement(FdtToolIdentificationPath) as IAttribute;
                            // The protocol is switched only when both attributes exist and the FDT
                            // tool identification name equals the one fixed value tested here.
                            if (currentCommProtocolAttr != null && fdtNameAttribute != null && fdtNameAttribute.AsString().Equals("SoMachine"))
                            {
                                ControlParameter controlParameter = ethernetParametersGrp.ControlParameters.Find(parameter => parameter.Id.Equals("EtherNetMode"));
                                if(controlParameter != null)
                                {
                                    // EtherNetIP and ModbusTcp each map to a fixed protocol
                                    // identifier; any other EtherNetMode value leaves the current
                                    // protocol unchanged.
                                    if ("EtherNetIP".Equals(controlParameter.Value))
                                    {
                                        currentCommProtocolAttr.ChangeFrom(this, "6CD80F51-019D-4E60-AEAC-B10144943B4B", true);
                                    }
                                    else if ("ModbusTcp".Equals(controlParameter.Value))
                                    {
                                        currentCommProtocolAttr.ChangeFrom(this, "59629A41-285F-11DB-A98B-0800200C9A66", true);
                                    }
                                }
                            }

                            // Both sides go through XElement.Parse and ToString, so whitespace and
                            // quote-style differences do not count as a change; for example,
                            // <A><B/></A> and the same XML indented over three lines compare
                            // equal. Malformed XML throws into the catch.
                            string receivedParams = !string.IsNullOrEmpty(controlParameterAttribute.AsString()) ? XElement.Parse(controlParameterAttribute.AsString()).ToString() : string.Empty;
                            string changedParams = !string.IsNullOrEmpty(parametersData) ? XElement.Parse(parametersData).ToString() : string.Empty;
                            if (!receivedParams.Equals(changedParams))
                            {
                                // A change sets ProcessParameterModified to true and raises
                                // OnParameterChanged; an empty stored value against non-empty
                                // input counts as a change.
                                IAttribute processParamModifiedAttr = this.topologyDataHandler?.ExtraDataParametersManagerBrick?.GetElement(ProcessParamModifiedAttrPath) as IAttribute;
                                if (processParamModifiedAttr != null)
                                {
                                    processParamModifiedAttr.ChangeFrom(this, "true", true);
                                }
                                kernel.ServicesManager.NotifyEvent("OnParameterChanged", "<OnParameterChanged/>");
                            }
                            // Stored only after the comparison above, which needs the previous
                            // value; the raw input string is stored, not its normalised form.
                            controlParameterAttribute.ChangeFrom(this, parametersData, true);
                            // The DeviceName parameter of the Ethernet group is mirrored into the
                            // project information DeviceName attribute when both exist.
                            ControlParameter deviceName = ethernetParametersGrp.ControlParameters.Find(parameter => parameter.Id.Equals("DeviceName"));
                            if (deviceName != null)
                            {
                                IAttribute deviceNameAttribute = this.topologyDataHandler?.ExtraDataParametersManagerBrick?.GetElement(DeviceNamePath) as IAttribute;
                                if (deviceNameAttribute != null)
                                {
                                    deviceNameAttribute.ChangeFrom(this, deviceName.Value, true);
                                }
                            }
                        }
                    }
                }
                result = new object[] { string.Empty };
            }
            catch (Exception ex)
            {
                // Errors are reported as critical with the exception message.
                kernel.ServicesManager.NotifyError(ErrorLevel.Critical, "Error occured while setting control parameters data.\r\nMessage:" + ex.Message);
                result = new object[] { string.Empty };
            }
            return result;
        }

        protected override object[] EncodeResult(object[] parameters)
        {
            // Returned unchanged, so callers receive the single empty string built in
            // ExecuteService.
            return parameters;
        }
    }
}
