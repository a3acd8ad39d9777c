/*
 * Moves drive topology data between XML control-parameter strings and the device's Topology
 * parameters. ReadControlParameters parses XML into parameter groups, and
 * UpdateTopologyFromPreselect takes the topology group, copies its values into a
 * TopologyInformation and updates the AllowTopologyModification environment attribute. When the
 * result differs from the project topology, it writes the values to the drive temp identification
 * attributes and applies the topology through the system device. UpdateTopologyInformation works
 * the other way, appending a locked TopologyParameters group built from a TopologyInformation to
 * an XML result. The environment parameters manager is looked up lazily and cached, and the public
 * methods swallow exceptions.
 */
using ArchitectureLayer.Architecture;
using DD.SysDev.Architecture;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Tools;

namespace AtsOptimumSystemServices.ServiceHelper
{
    public class TopologyDataHandler
    {
        private const string EnvironmentPM = "#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel";
        private const string ReferencePath = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Reference";
        private const string FwVersionPath = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Firmware Version";
        private const string SlotAPath = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_O1CT";
        private const string MlfaPath = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_MLFA1";
        private const string SlotName = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|CFG#OB1_Temp|PRM#OB1_Identification|ATB#OB1_Name";
        private const string StandardModePath = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_IsStandardMode";
        readonly IDeviceBrick deviceBrickInstance;
        readonly SystemDeviceBrick systemDeviceInstance;
        readonly IdentificationParamHandler identificationParamHandler;
        /// <summary>
        /// Filled on the first read of ExtraDataParametersManagerBrick and reused afterwards.
        /// </summary>
        ParametersManagerBrick extraDataParametersManagerBrick;


        public TopologyDataHandler(IDeviceBrick deviceBrick, SystemDeviceBrick systemDeviceBrick)
        {
            deviceBrickInstance = deviceBrick;
            systemDeviceInstance = systemDeviceBrick;
            // Runs in the constructor against the CURRENT topology model; a null deviceBrick
            // throws here, because nothing in the constructor catches it.
            identificationParamHandler = new IdentificationParamHandler(deviceBrickInstance);
            identificationParamHandler.InitializeIdentificationParameters(deviceBrickInstance.ParametersManager,
                CommonUtilities.TopologyModelEnum.CURRENT); //NOSONAR
        }

        public ParametersManagerBrick ExtraDataParametersManagerBrick
        {
            get
            {
                if (extraDataParametersManagerBrick == null)
                {
                    // A null system device or kernel throws from this getter;
                    // UpdateTopologyFromPreselect catches such an exception with the rest of its
                    // body.
                    var domainId = systemDeviceInstance.Kernel.DomainId;
                    // The element id is the kernel's domain id followed by the EnvironmentPM
                    // suffix. A failed cast leaves the field null, so the lookup is repeated on
                    // the next access.
                    extraDataParametersManagerBrick = systemDeviceInstance.Kernel.ElementsProvider.GetElement(domainId + EnvironmentPM) as ParametersManagerBrick;
                }

                return extraDataParametersManagerBrick;
            }
        }

        /// <summary>
        /// A malformed string or an empty input returns an empty list. An exception raised while
        /// building a group drops that group and every later one, but keeps the groups already
        /// added.
        /// </summary>
        public List<ControlParameterGroup> ReadControlParameters(string controlParameters)
        {
            var resultCpgList = new List<ControlParameterGroup>();
            try
            {
                if (!string.IsNullOrEmpty(controlParameters))
                {
                    var doc = new XmlDocument();
                    doc.LoadXml(controlParameters);
                    // GetElementsByTagName finds ParameterGroup elements at any depth, not only
                    // under the root.
                    var paramGroupType = doc.GetElementsByTagName("ParameterGroup");
                    foreach (XmlNode paramGroup in paramGroupType)
                    {
                        var cpList = new List<ControlParameter>();
                        var paramList = paramGroup.ChildNodes;
                        if (paramList.Count > 0)
                        {
                            for (var i = 0; i < paramList.Count; i++)
                            {
                                string id = null;
                                string value = null;
                                var paramNode = paramList[i];
                                bool lockedForChanges = false;
                                // Child nodes without attributes, such as text nodes, keep id and
                                // value null and are dropped below.
                                if (paramNode != null && paramNode.Attributes != null)
                                {
                                    foreach (XmlAttribute atribute in paramNode.Attributes)
                                    {
                                        if (atribute.Name == "id")
                                        {
                                            id = atribute.Value;
                                        }
                                        else if (atribute.Name == "value")
                                        {
                                            value = atribute.Value;
                                        }
                                        else if (atribute.Name == "lockedForChanges")
                                        {
                                            // An unparsable or missing flag leaves
                                            // lockedForChanges false; bool.TryParse accepts "true"
                                            // in any letter case.
                                            bool.TryParse(atribute.Value, out lockedForChanges);
                                        }
                                    }
                                }

                                var controlParam = new ControlParameter
                                {
                                    Id = id,
                                    LockedForUiChanges = lockedForChanges,
                                    Value = value
                                };

                                // A parameter needs both an id and a value; duplicates, as judged
                                // by ControlParameter's own equality, are kept only once.
                                if (id != null && value != null && !cpList.Contains(controlParam))
                                {
                                    cpList.Add(controlParam);
                                }
                            }
                        }

                        if (paramGroup.Attributes != null)
                        {
                            var controlParamGrop = new ControlParameterGroup();
                            // A group without an "id" or "lockedForChanges" attribute throws a
                            // NullReferenceException here, which ends parsing through the catch
                            // below.
                            controlParamGrop.Id = paramGroup.Attributes["id"].Value;
                            {
                                // For example, <ParameterGroup id="TopologyParameters"
                                // lockedForChanges="true"> gives a group locked for UI changes
                                // that holds the Parameter children parsed above.
                                bool.TryParse(paramGroup.Attributes["lockedForChanges"].Value, out bool result);
                                controlParamGrop.LockedForUiChanges = result;
                            }
                            controlParamGrop.ControlParameters = cpList;
                            if (!resultCpgList.Contains(controlParamGrop))
                            {
                                resultCpgList.Add(controlParamGrop);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return resultCpgList;
        }

        // Read the reference/Part Number data from a user input and update in DTM Parameters && find Match and Update in StandardMode/Expert Mode
        public void UpdateTopologyFromPreselect(ControlParameterGroup topologyParameterGroup, TopologyInformation driveTopologyInfo, TopologyInformation projectTopologyInfo)
        {
            // The order matters: UI values are copied into driveTopologyInfo first, then the
            // modification flag is set, and only on a mismatch are the temp attributes written
            // before ApplyTopology. An exception at any step ends the sequence silently.
            try {
                var commandPath = "MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#AllowTopologyModification";
                UpdateTopologyControlParameterGroup(topologyParameterGroup, ref driveTopologyInfo);
                var element = ExtraDataParametersManagerBrick?.GetElement(commandPath);
                var attribute = element as IAttribute;
                // A group locked for UI changes sets AllowTopologyModification to false; an
                // unlocked group sets it to true.
                attribute?.ChangeFrom(this, !topologyParameterGroup.LockedForUiChanges);
                // When the drive topology exactly matches the project topology, nothing beyond the
                // flag above is changed.
                if (driveTopologyInfo.IsExactMatch(projectTopologyInfo) == false)
                {
                    systemDeviceInstance.PrepareForEditTopology(true);
                    // Check if FW version changed -> If yes update Identification attributes in Drive temp to create TopologyModel
                    if (!string.IsNullOrEmpty(projectTopologyInfo.FirmwareVersion) && 
                        projectTopologyInfo.FirmwareVersion != driveTopologyInfo.FirmwareVersion)
                    {
                        // Set only when the project has a firmware version and it differs from the
                        // one taken from the UI.
                        systemDeviceInstance.ModeChangingBetweenStandardAndExpert = true;
                    }
                    // The temp identification attributes must hold the new values before
                    // ApplyTopology below reads the topology.
                    UpdateDTMTopology(driveTopologyInfo);
                    if (systemDeviceInstance.Kernel != null)
                    {
                        var sourceFile = string.Empty;
                        var refFilterSourceFilePath = "data\\TopologyFiles\\ReferenceFilterConfiguration";
                        //replace extracted file to temp file from IsolatedStorage 
                        if (systemDeviceInstance.Kernel != null && systemDeviceInstance.Kernel.FilesManager.DataFolderZipped)
                        {
                            // When the data folder is zipped, the file is extracted into isolated
                            // storage, and the first returned path is used and then deleted; an
                            // unzipped file is only resolved and left in place.
                            sourceFile = systemDeviceInstance.Kernel.FilesManager.ExtractFileToIsoLatedStorage(refFilterSourceFilePath)[0];
                        }
                        else
                        {
                            sourceFile = systemDeviceInstance.Kernel.GetFullAbsoluteDataPath(null, refFilterSourceFilePath);
                        }
                        if (systemDeviceInstance.Kernel != null && systemDeviceInstance.Kernel.FilesManager.DataFolderZipped && File.Exists(sourceFile))
                        { 
                            File.Delete(sourceFile);
                        }
                    }
                    systemDeviceInstance.ApplyTopology(true); //NOSONAR
                }
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// The ref string is rewritten only when the topology has a non-empty reference; otherwise,
        /// or when the XML fails to load, it is returned unchanged.
        /// </summary>
        public void UpdateTopologyInformation(ref string controlParameterResult, TopologyInformation dtmTopology)
        {
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml(controlParameterResult);
                // Only a top-level CetControlParameters element is found; without one the group is
                // not appended, though the string is still re-serialized.
                var rootNode = (XmlNode)doc.SelectSingleNode("CetControlParameters");
                // add ParameterGroup 
                var parameterGroup = doc.CreateElement("ParameterGroup");
                // The ids written below match the ones UpdateTopologyControlParameterGroup reads
                // back, so a result produced here can be fed into UpdateTopologyFromPreselect.
                parameterGroup.SetAttribute("id", "TopologyParameters");
                parameterGroup.SetAttribute("lockedForChanges", "true");

                var topologyInfo = dtmTopology;
                if (string.IsNullOrEmpty(topologyInfo.Reference) == false)
                {
                    var parameter = AddTopologyParameter(doc, "Drive_Reference", topologyInfo.Reference);
                    parameterGroup.AppendChild(parameter);
                    parameter = AddTopologyParameter(doc, "Drive_FirmwareVersion", topologyInfo.FirmwareVersion);
                    parameterGroup.AppendChild(parameter);
                    parameter = AddTopologyParameter(doc, "OptionBoard1", topologyInfo.SlotAName);
                    parameterGroup.AppendChild(parameter);
                    // A null IsStandardMode leaves the parameter out; true becomes "YES", false
                    // becomes "NO".
                    if(topologyInfo.IsStandardMode != null)
                    {
                        string isStandardMode = topologyInfo.IsStandardMode == true ? "YES" : "NO";
                        parameter = AddTopologyParameter(doc, "IsStandardMode", isStandardMode);
                        parameterGroup.AppendChild(parameter);
                    }
                    rootNode?.AppendChild(parameterGroup);

                    controlParameterResult = doc.OuterXml;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Several spellings map to the same field, and unknown ids are ignored. The struct or
        /// object is passed by ref so the caller sees the updated values.
        /// </summary>
        private void UpdateTopologyControlParameterGroup(ControlParameterGroup topologyParameterGroup, ref TopologyInformation driveTopologyInfo)
        {
            // Reading control parameters from UI and save to topologyInformation
            foreach (var paramValue in topologyParameterGroup.ControlParameters)
            {
                switch (paramValue.Id)
                {
                    case "Drive_Reference":
                    case "Reference":
                        driveTopologyInfo.Reference = paramValue.Value;
                        break;
                    case "Drive_FirmwareVersion":
                    case "FirmwareVersion":
                    case "FirmWareVersion":
                        driveTopologyInfo.FirmwareVersion = paramValue.Value;
                        break;
                    // A numeric value such as "135" is stored as the slot code, while any other
                    // text, for example a board name, is stored as the slot name.
                    case "OptionBoard1":
                        if(int.TryParse(paramValue.Value, out var _))
                        {
                            driveTopologyInfo.SlotA = paramValue.Value;
                        }
                        else
                        {
                            driveTopologyInfo.SlotAName = paramValue.Value;
                        }
                        break;
                    case "IsStandardMode":
                        // Only the exact text "YES" gives true; any other value, including null,
                        // gives false rather than leaving the mode unset.
                        driveTopologyInfo.IsStandardMode = paramValue.Value != null && paramValue.Value.Equals("YES");
                        break;
                }
            }
        }

        /// <summary>
        /// Writes reference, firmware version, slot data and standard mode into the temp
        /// identification attributes, skipping any attribute that is not found.
        /// </summary>
        private void UpdateDTMTopology(TopologyInformation driveTopologyInfo)
        {
            // Update Drive temp identification params (If it is expert mode) so that the expert map is loaded when confirming the topology changes (in UpdateParametersContainer())
            var drive = new TopologyInformation();
            var optionBoardHandler = new OptionBoardDataHandler(deviceBrickInstance, identificationParamHandler);

            var referenceAtt = deviceBrickInstance.ParametersManager.GetAttribute(ReferencePath);
            if (referenceAtt != null)
            {
                referenceAtt.ChangeFrom(this, driveTopologyInfo.Reference);
            }
            var fwVersionAtt = deviceBrickInstance.ParametersManager.GetAttribute(FwVersionPath);
            if (fwVersionAtt != null)
            {
                fwVersionAtt.ChangeFrom(this, driveTopologyInfo.FirmwareVersion);
            }

            var optionBoardAttribute = deviceBrickInstance.ParametersManager.GetAttribute(SlotAPath);
            // The MLFA1 attribute is refreshed only when the slot code is exactly "135". It takes
            // the value read from the drive through OptionBoardDataHandler, written with invariant
            // culture and only when the stored value is empty or different.
            if (optionBoardAttribute != null && driveTopologyInfo.SlotA != null && driveTopologyInfo.SlotA.Equals("135"))
            {
                optionBoardAttribute = deviceBrickInstance.ParametersManager.GetAttribute(MlfaPath);
                var mlfValue = optionBoardHandler.ReadMLFValueFromDrive().ToString(CultureInfo.InvariantCulture); //NOSONAR
                if (string.IsNullOrEmpty(optionBoardAttribute.AsString()) || optionBoardAttribute.AsString() != mlfValue) //NOSONAR
                {
                    optionBoardAttribute.ChangeFromString(this, mlfValue, true);
                }
            }
            optionBoardAttribute = deviceBrickInstance.ParametersManager.GetAttribute(SlotName);
            // A null slot name leaves the stored OB1 name untouched.
            if (optionBoardAttribute != null && driveTopologyInfo.SlotAName != null)
            {
                optionBoardAttribute.ChangeFrom(this, driveTopologyInfo.SlotAName);
            }

            // Update IsStandardMode attribute so that the correct mode is loaded when applying topology (in ApplyDtm() in SystemDeviceBrick.cs) 
            if ((driveTopologyInfo.IsStandardMode) != null)
            {
                var isStandardModeAttribute = deviceBrickInstance.ParametersManager.GetAttribute(StandardModePath); //NOSONAR
                if (isStandardModeAttribute != null)
                {                    
                    if (driveTopologyInfo.IsStandardMode == true)
                    {
                        isStandardModeAttribute.ChangeFrom(this, "YES"); //NOSONAR
                    }
                    else
                    {
                        isStandardModeAttribute.ChangeFrom(this, "NO"); //NOSONAR
                    }
                }
            }
        }

        /// <summary>
        /// Builds a locked Parameter element with id and value attributes; the caller appends it to
        /// its group.
        /// </summary>
        private XmlElement AddTopologyParameter(XmlDocument xmlDoc, string parameterId, string parameterValue)
        {
            var parameter = xmlDoc.CreateElement("Parameter");
            parameter.SetAttribute("id", parameterId);
            parameter.SetAttribute("lockedForChanges", "true");
            parameter.SetAttribute("value", parameterValue);
            return parameter;
        }
    }
}
