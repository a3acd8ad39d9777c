/*
 * Reads identification data from a connected drive and writes it into a topology model. The
 * constructor builds the helper handlers once, all around the same owner brick, and
 * UpdateTopologyData reuses them on each call. The identification handlers are pointed at the TEMP
 * or CURRENT model, depending on whether the topology matches. Compatibility data is read first,
 * because a drive above the highest supported VGP switches the state model to a downgraded
 * communication mode. A chain of reference, firmware, board, option-board and communication
 * updates follows, each running only while the previous ones returned true. After a fully
 * successful chain, the VGP flag and the C1CT value are written.
 */
using DD.SysDev.Architecture;
using ArchitectureLayer.Architecture.Attributes;
using DD.SysDev.System;
using ParametersManager.Valorizations.Attributes;
using System;
using System.Collections.Generic;

namespace AtsOptimumSystemServices.Identification
{
    /// <summary>
    /// Service to read the physical and update the topology.
    /// </summary>
    [DefaultService(true)]
    public class UpdateFromPhysical : UpdateTopologyFromPhysical
    {
        #region Fields

        /// <summary>
        /// Device Brick (MX). Initialized in Constructor.
        /// </summary>
        private readonly IDeviceBrick _deviceBrick;

        /// <summary>
        /// SystemDeviceBrick Brick (System). Initialized in Constructor.
        /// </summary>
        private readonly SystemDeviceBrick _systemDeviceBrick;

        /// <summary>
        /// Manages the firmware version validation and retrieval.
        /// </summary>
        private readonly FirmwareVersionDataHandler _firmwareVersionHandler;

        /// <summary>
        /// Identification Parameter Handler.
        /// </summary>
        private readonly IdentificationParamHandler _identificationParameterHandler;

        /// <summary>
        /// Option board Identification Parameter Handler.
        /// </summary>
        private readonly AtsOptimumSystemServices.ServiceHelper.OptionBoardIdentificationParamHandler _optionBoardIdentificationParamHandler;

        /// <summary>
        /// Compatibility Manager.
        /// </summary>
        private readonly CompatibilityDataHandler _compatibilityDataHandler;

        /// <summary>
        /// Attribute path for VGP values supported by the software.
        /// </summary>
        private const string SupportedVgp = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_VGP|PPT#SupportedValues";

        /// <summary>
        /// Attribute path for VGP FDT-EDD02 Position for Com Down Grade.
        /// </summary>
        private const string DownGradeComAttributePath = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#CommunicationMode|PRM#DowngradedCom|ATB#value";

        /// <summary>
        /// Attribute path for the downgraded mode.
        /// </summary>
        private const string DowngradedModeAttributePath = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#CommunicationMode|PRM#DowngradedMode|ATB#value";

        /// <summary>
        /// Attribute path for Communication protocol currently in use on com card.
        /// </summary>
        private const string CurrentCommProtocolAttributePath = "MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#CurrentCommProtocol";

        /// <summary>
        /// Default Downgrade Mode
        /// </summary>
        private const string DriveSupMode = "DRIVE_SUP";

        /// <summary>
        /// Property identifier for Drive_Embedded Card Fieldbus.
        /// </summary>
        private const string DriveEmbeddedCardFieldbusAttribute = "Drive_Embedded Card Fieldbus";

        /// <summary>
        /// Property identifier for Drive_Embedded Card Fieldbus Address.
        /// </summary>
        private const string DriveEmbeddedCardFieldbusAddressAttribute = "Drive_Embedded Card Fieldbus Address";

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateFromPhysical" /> class.
        /// </summary>
        /// <param name="serviceOwner">The service owner.</param>
        public UpdateFromPhysical(IDeviceBrick serviceOwner)
            : base("UpdateTopologyFromPhysical", serviceOwner)
        {
            // The as cast gives null when the owner is not a SystemDeviceBrick, and that null is
            // passed on as-is to the compatibility and firmware handlers below.
            this._systemDeviceBrick = serviceOwner as SystemDeviceBrick;
            this._deviceBrick = serviceOwner;
            // Both identification handlers wrap the same device brick and are kept for the life of
            // the service. Each call to UpdateTopologyData re-initializes them against the chosen
            // model.
            this._identificationParameterHandler = new IdentificationParamHandler(this._deviceBrick);
            this._optionBoardIdentificationParamHandler = new AtsOptimumSystemServices.ServiceHelper.OptionBoardIdentificationParamHandler(this._deviceBrick);
            // The compatibility and firmware handlers take both the plain device brick and its
            // system-brick view.
            this._compatibilityDataHandler = new CompatibilityDataHandler(this._deviceBrick, this._systemDeviceBrick);
            this._firmwareVersionHandler = new FirmwareVersionDataHandler(this._deviceBrick, this._systemDeviceBrick);
        }

        #endregion

        #region UpdateTopologyFromPhysical Overrides

        /// <summary>
        /// Updates the topology.
        /// </summary>
        /// <param name="updateTopoArguments">Update Topology Argument object.</param>
        /// <returns>
        /// True if update successful, else false.
        /// </returns>
        public override bool UpdateTopologyData(object[] updateTopoArguments)
        {
            // Starts false, so the method reports failure unless the update chain below actually
            // runs and succeeds.
            bool status = false;

            // Without both identification handlers nothing is read from the drive and false is
            // returned.
            if ((this._identificationParameterHandler != null) && (this._optionBoardIdentificationParamHandler != null))
            {
                // When the physical drive does not match the stored topology, parameters are
                // initialized against the TEMP model; otherwise they target the CURRENT model.
                if (!this.IsTopologyMatch)
                {
                    this._identificationParameterHandler.InitializeIdentificationParameters(this.parametersManager, CommonUtilities.TopologyModelEnum.TEMP);
                    this._optionBoardIdentificationParamHandler.InitializeIdentificationParameters(this.parametersManager, CommonUtilities.TopologyModelEnum.TEMP);
                }
                else
                {
                    this._identificationParameterHandler.InitializeIdentificationParameters(this.parametersManager, CommonUtilities.TopologyModelEnum.CURRENT);
                    this._optionBoardIdentificationParamHandler.InitializeIdentificationParameters(this.parametersManager, CommonUtilities.TopologyModelEnum.CURRENT);
                }

                // Any exception in the read sequence is swallowed and reports false.
                try
                {
                    // Reads the compatibility data and updates the communication downgrade state.
                    ushort[] driveCompatibilityData = this._compatibilityDataHandler?.ReadCompatibilityDataFromDrive();
                    // A null read skips the downgrade check here and, later, the C1CT update; the
                    // identification chain still runs.
                    if (driveCompatibilityData != null)
                    {
                        this.UpdateDownGradeComAndMode(driveCompatibilityData);
                    }

                    // Each later step is joined with &&, so the first step that returns false
                    // skips every step after it. For example, if UpdateProductSerialNumber returns
                    // false, no firmware, board, option-board or communication data is written,
                    // and the method returns false.
                    status = this._identificationParameterHandler.UpdateVendorName();
                    status = status && this.UpdateReferenceAndCharacteristics();
                    status = status && this._identificationParameterHandler.UpdateProductSerialNumber();
                    
                    // Updates main board firmware version to model.
                    status = status && this._firmwareVersionHandler.UpdateFirmwareToTopology(this._identificationParameterHandler);

                    // Updates control board data to topology.
                    status = status && this._identificationParameterHandler.UpdateControlBoardData(this._firmwareVersionHandler);

                    // Updates power board information to topology.
                    status = status && this._identificationParameterHandler.UpdatePowerBoardInformation();

                    // Updates HardwareSafetyBoard data to topology.
                    status = status && this._identificationParameterHandler.UpdateMCUSafetyBoardData();

                    // Updates Drive_Embedded board information to topology.
                    status = status && this._identificationParameterHandler.UpdateEmbeddedBoardInformation();

                    // Updates Display_Terminal board information to topology.
                    status = status && this._identificationParameterHandler.UpdateDisplayTerminalBoardInformation();

                    // Read option board data
                    var optionBoarDataHandler = new OptionBoardDataHandler(this._deviceBrick, this._identificationParameterHandler, this._optionBoardIdentificationParamHandler);
                    // A new option board handler is built on each call from both identification
                    // handlers. The two fieldbus updates after the communication step are not part
                    // of the && chain, so they run even when status is already false.
                    status = status && optionBoarDataHandler.UpdateOptionBoardInformation();

                    // Reads Communication data.
                    status = status && optionBoarDataHandler.UpdateCommunicationData();

                    // Update Embedded Card Fieldbus attribute
                    this.UpdateEmbeddedCardFieldbus();

                    // Update Embedded Card Fieldbus Address attribute
                    this.UpdateEmbeddedCardFieldbusAddress();

                    // The device name step is added to the chain only when the kernel is not in
                    // ControlInterfacePlus mode; otherwise status carries over unchanged.
                    if (!this._systemDeviceBrick.Kernel.IsControlInterfacePlus)
                    {
                        var deviceNameDataHandler = new DeviceNameDataHandler(this._systemDeviceBrick);
                        status = status && deviceNameDataHandler.UpdateDeviceNameToModel();
                    }

                    // The VGP and C1CT writes happen only after every chained step succeeded. The
                    // return value of UpdateVgpValue does not affect status.
                    if (status)
                    {
                        this.UpdateVgpValue();

                        // update C1CT parameter if value exists in acceptance range with latest software version.
                        var c1CtParameterIndex = Convert.ToUInt16(CommonUtilities.CompatibilityEnum.C1CT);
                        // The C1CT value is taken from the compatibility array at the position
                        // given by CompatibilityEnum.C1CT, so this block needs the data read at
                        // the start of the call.
                        if (driveCompatibilityData != null)
                        {
                            var isC1CtParameterAvailalbe = false;
                            // Linear search of the acceptable values, stopping at the first one
                            // equal to the drive's C1CT entry.
                            foreach (var constant in AtsOptimumDtmConstants.CommonConstants.C1CTParameterAcceptableInternalFirmwareValues)
                            {
                                if (driveCompatibilityData[c1CtParameterIndex] == constant)
                                {
                                    isC1CtParameterAvailalbe = true;
                                    break;
                                }
                            }

                            if (isC1CtParameterAvailalbe)
                            {
                                // The accepted value is written twice, to the identification
                                // parameter Drive_C1CT and to the C1CT parameter of the device
                                // parameter model.
                                this._identificationParameterHandler.UpdateParameter("Drive_C1CT", driveCompatibilityData[c1CtParameterIndex]);
                                this.UpdateC1CtToModel(driveCompatibilityData[c1CtParameterIndex]);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Not to handle
                    status = false;
                }
            }

            return status;
        }

        /// <summary>
        /// Updates the Embedded card fieldbus topology parameter.
        /// </summary>
        private void UpdateEmbeddedCardFieldbus()
        {
            // Default when the current protocol cannot be determined: both protocol names joined
            // by "/". A recognized protocol replaces it with that single name.
            string embeddedCardFieldbus = string.Concat(Properties.Resources.EthernetIp, "/", Properties.Resources.ModbusTcp);

            // The extra-data parameter model is looked up by a path built from the device kernel's
            // domain id. If the model or its protocol attribute is missing, the default above is
            // kept.
            var smartCardEmbeddedModel = this.kernel.ElementsProvider.GetElement<ParametersManager.Architecture.ParametersManagerBrick>(this._deviceBrick.Kernel.DomainId + "#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel");
            if (smartCardEmbeddedModel != null)
            {
                var prtAttribute = smartCardEmbeddedModel.parameterManagerPort.GetAttribute(CurrentCommProtocolAttributePath);
                if (prtAttribute != null)
                {
                    string prtValue = prtAttribute.AsString();
                    // Compared case-insensitively with the invariant culture. A value matching
                    // neither product id keeps the combined default.
                    if (string.Equals(prtValue, Properties.Resources.ProdIdModbusTcp, StringComparison.InvariantCultureIgnoreCase))
                    {
                        embeddedCardFieldbus = Properties.Resources.ModbusTcp;
                    }
                    else if (string.Equals(prtValue, Properties.Resources.ProdIdEtherNetIp, StringComparison.InvariantCultureIgnoreCase))
                    {
                        embeddedCardFieldbus = Properties.Resources.EthernetIp;
                    }
                }
            }

            // Skipped when the identification handler is null.
            this._identificationParameterHandler?.UpdateParameter(DriveEmbeddedCardFieldbusAttribute, embeddedCardFieldbus);
        }

        /// <summary>
        /// Updates the Embedded card fieldbus address topology parameter.
        /// </summary>
        private void UpdateEmbeddedCardFieldbusAddress()
        {
            // Stays empty when the read fails or returns nothing usable, and the empty string is
            // then written as the address.
            string embeddedCardFieldbus = string.Empty;

            var arguments = new object[] { (ushort)769 };
            // The result must hold at least two entries with a bool first. The second entry is
            // cast to a ReadObjectResult array, and only its first element is used.
            var objectResult = this.protocolsManager.ExecuteCommunicationService("ReadObjects", arguments);
            if ((objectResult != null) && (objectResult.Length >= 2) && (objectResult[0] is bool))
            {
                var readObjectResult = objectResult[1] as DriveTransportServices.DriveTransportTypes.ReadObjectResult[];
                if ((readObjectResult != null) && (readObjectResult != null) && (readObjectResult.Length >= 1))
                {
                    // Index 1 is passed, so the four address parts are read from positions 1 to 4
                    // of the result value.
                    embeddedCardFieldbus = this.GetIpAddressFromObject(readObjectResult[0], 1);
                }
            }

            this._identificationParameterHandler?.UpdateParameter(DriveEmbeddedCardFieldbusAddressAttribute, embeddedCardFieldbus);
        }

        /// <summary>
        /// Gets the ip address from the result object.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="ipAddressIndex">The IP address index.</param>
        /// <returns>
        /// Formatted IP Address.
        /// </returns>
        public string GetIpAddressFromObject(DriveTransportServices.DriveTransportTypes.ReadObjectResult result, int ipAddressIndex)
        {
            string embeddedCardFieldbus = string.Empty;
            if (result.value != null)
            {
                // A value array with fewer than ipAddressIndex + 4 entries throws here. When
                // called from UpdateTopologyData, that exception ends the update with false.
                ushort firstAddr = result.value[ipAddressIndex];
                ushort secondAddr = result.value[ipAddressIndex + 1];
                ushort thirdAddr = result.value[ipAddressIndex + 2];
                ushort fourthAddr = result.value[ipAddressIndex + 3];
                embeddedCardFieldbus = firstAddr.ToString() + "." + secondAddr.ToString() + "." + thirdAddr.ToString() + "." + fourthAddr.ToString();
            }

            return embeddedCardFieldbus;
        }

        /// <summary>
        /// Writes the C1CT value into the RAM configuration of the device parameter model, with
        /// this service as the change source. Returns false when the model is not registered, or
        /// when any step of the model, configuration, parameter or attribute lookup yields null.
        /// </summary>
        private bool UpdateC1CtToModel(ushort c1CtValue)
        {
            bool status = false;

            //Read the C1CT parameter(in general, parameter value is taken from model)
            var iParameterModelPath = this.kernel?.DomainId + "#DEV#Drive#DeviceModule.CD.ParameterModel";
            // ContainsElement is checked before GetElement, so a missing parameter model simply
            // leaves status false.
            if (this._systemDeviceBrick?.Kernel.ElementsProvider != null && this._systemDeviceBrick.Kernel.ElementsProvider.ContainsElement(iParameterModelPath))
            {
                var c1CtParameter = this._systemDeviceBrick.Kernel.ElementsProvider.GetElement<ParametersManager.Architecture.ParametersManagerBrick>(iParameterModelPath)?.GetModel("DeviceParameters")?.GetConfiguration("RAM")?.GetParameter("C1CT")?.GetAttribute("Value");

                if (c1CtParameter != null)
                {
                    c1CtParameter.ChangeFrom(this, c1CtValue);
                    status = true;
                }
            }

            return status;
        }

        /// <summary>
        /// Passes the boolean DowngradedCom flag from the extra-data model to the identification
        /// handler. UpdateDownGradeComAndMode may have set that flag earlier in the same
        /// UpdateTopologyData call, so the value read here already reflects this drive. Returns
        /// false if the handler or the attribute is missing.
        /// </summary>
        private bool UpdateVgpValue()
        {
            bool status = false;
            var vgpFileValueObject = this.kernel?.ElementsProvider?.GetElement<ParametersManager.Architecture.ParametersManagerBrick>(this.kernel.DomainId + "#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel")?.GetElement(DownGradeComAttributePath) as IAttribute;
            if ((this._identificationParameterHandler != null) && (vgpFileValueObject != null))
            {
                status = this._identificationParameterHandler.UpdateVgpValue(vgpFileValueObject.AsBoolean());
            }

            return status;
        }

        /// <summary>
        /// Updates the Reference Characteristics.
        /// </summary>
        private bool UpdateReferenceAndCharacteristics()
        {
            // A new reference handler is created on each call, and false is returned without using
            // it when there is no identification handler.
            bool success = false;
            var referenceDataHandler = new ReferenceDataHandler(this._deviceBrick);
            if (this._identificationParameterHandler != null)
            {
                success = referenceDataHandler.UpdateReferenceAndCharacteristics(this._identificationParameterHandler);
            }

            return success;
        }

        /// <summary>
        /// Updates the state model with comm down grade information
        /// </summary>
        /// <param name="driveCompatData">Compatibility data</param>
        private void UpdateDownGradeComAndMode(ushort[] driveCompatData)
        {
            // Finds the highest VGP position the software supports. Entries that fail to parse
            // come out of TryParse as 0, so they never raise the maximum. For example, supported
            // values "1", "3" and "x" give 3.
            ushort maxVgpPosition = 0;
            if (this._deviceBrick != null)
            {
                var vgpValues = this._deviceBrick.ParametersManager?.GetAttribute(SupportedVgp);
                if (vgpValues != null)
                {
                    foreach (var vgpValue in vgpValues.AsObject() as List<string>)
                    {
                        ushort.TryParse(vgpValue, out var vgpPosition);
                        if (vgpPosition > maxVgpPosition)
                        {
                            maxVgpPosition = vgpPosition;
                        }
                    }
                }

                // Continuing the example, a drive VGP of 4 exceeds 3 and switches the state model
                // to downgraded mode, while a drive VGP of 3 leaves it alone. An empty or missing
                // supported list leaves the maximum at 0, so any drive value above 0 triggers the
                // downgrade.
                if (maxVgpPosition < driveCompatData[(int)CommonUtilities.CompatibilityEnum.VGP])
                {
                    // Only sets DowngradedCom to true and the mode to DRIVE_SUP. Nothing here
                    // clears them when the drive is within range, so they keep whatever values
                    // they already had.
                    var dtmModel = this.kernel.ElementsProvider.GetElement<ParametersManager.Architecture.ParametersManagerBrick>(this._deviceBrick.Kernel.DomainId + "#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel");
                    if (dtmModel != null)
                    {
                        (dtmModel.GetElement(DownGradeComAttributePath) as IAttribute)?.ChangeFrom(this, true);
                        (dtmModel.GetElement(DowngradedModeAttributePath) as IAttribute)?.ChangeFromString(this, DriveSupMode);
                    }
                }
            }
        }
        #endregion
    }
}
