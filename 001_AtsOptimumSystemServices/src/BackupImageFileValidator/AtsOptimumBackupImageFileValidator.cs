/*
 * Checks a parsed backup image against the Ats Optimum compatibility data before a restore.
 * CompareTheCompatibilityData reads the reference data from the drive or from the model, depending
 * on the base class's CompareWithDeviceData flag. It then requires every topology word checked by
 * TopologyMatched to be equal. When the topology matches, the word at index 7 goes through
 * ValidateVGP, which either compares it directly or, with forward compatibility switched on,
 * compares the file's word against a value read live from the drive. Mismatches are reported
 * through SetMessage, and any exception during the check yields false.
 */
using System;
using ArchitectureLayer.Architecture;
using CommonDtmServices.BackupImageFileValidator;
using DD.FM;

namespace AtsOptimumSystemServices.BackupImageFileValidator
{
    /// <summary>
    /// This class contains Ats Optimum specific implementation to validate backup image file against deviceView 
    /// OR restore backup image file to device in case of file mismatch 
    /// </summary>
    public class AtsOptimumBackupImageFileValidator : CommonDtmServices.BackupImageFileValidator.BackupImageFileValidator
    {
        /// <summary>
        /// Stays null when the device brick is not a SystemDeviceBrick. The null-conditional reads
        /// then give null data, and the indexing that follows throws into the catch, returning
        /// false.
        /// </summary>
        private readonly CompatibilityDataHandler _compatibilityDataHandler;

        public AtsOptimumBackupImageFileValidator(IArchitectureElement serviceOwner)
            : base(serviceOwner)
        {
            var systemDeviceBrick = DeviceBrickObject as DD.SysDev.Architecture.SystemDeviceBrick;
            if (systemDeviceBrick != null)
            {
                this._compatibilityDataHandler = new CompatibilityDataHandler(DeviceBrickObject, systemDeviceBrick);
            }
        }

        //this method matches the specific parameters for validation in case of ats optimum
        protected override bool CompareTheCompatibilityData(ushort[] parsedData)
        {
            bool returnValue = true;
            try
            {
                ushort[] modelData = this.CompareWithDeviceData?
                                         this._compatibilityDataHandler?.ReadCompatibilityDataFromDrive() :
                                         this._compatibilityDataHandler?.ReadCompatibilityDataFromModel();
                if (TopologyMatched(modelData, parsedData))
                {
                    const ushort vgpTopologyId = 7;
                    // The word at index 7 is validated apart from the topology words, and a
                    // mismatch here can still be accepted by the user.
                    bool isVgpValidated = ValidateVGP(modelData[vgpTopologyId], parsedData[vgpTopologyId]);
                    if (!isVgpValidated)
                    {
                        // A mismatch returns false unless the user answers No, in which case the
                        // result stays true.
                        if (SetMessage(Properties.Resources.BkiFirmwareChangedMessage, Properties.Resources.BkiRestoreConfigurationTitle, MsgStyle.YES_NO, MsgIco.WARNING) != MsgBt.NO)
                        {
                            returnValue = false;
                        }
                    }
                }
                else
                {
                    // A topology mismatch is never offered to the user; it returns false after an
                    // OK-only warning.
                    returnValue = false;
                    // Show message saying either device or file is incorrect
                    SetMessage(Properties.Resources.BkiIncorrectTopologyMessage, Properties.Resources.BkiRestoreConfigurationTitle, MsgStyle.OK, MsgIco.WARNING);
                }
            }
            catch (Exception)
            {
                returnValue = false;
            }
            return returnValue;
        }
        private bool ValidateVGP(ushort modelVgp, ushort fileVgp)
        {
            bool isVgpValidated = false;
            if (this.DeviceBrickObject != null)
            {
                // Reads the ForwardCompatibility value attribute from the SystemDeviceModule
                // parameter model of the current domain.
                object forwardCompObject = this.DeviceBrickObject.Kernel.ElementsProvider.GetElement(this.DeviceBrickObject.Kernel.DomainId + "#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel").GetElement("MDL#Environment|CFG#DeviceStates|PRM#ForwardCompatibility|ATB#value");
                // Anything but an attribute reading true, including a missing element, falls back
                // to a plain equality test between the model and file words.
                if (!(forwardCompObject is ParametersManager.Valorizations.Attributes.IAttribute && ((ParametersManager.Valorizations.Attributes.IAttribute)forwardCompObject).AsBoolean()))
                {
                    isVgpValidated = this.ValidateTopologyIdentifier(modelVgp, fileVgp);
                }
                else
                {
                    int vgpIndex = 1;
                    int statusVariableparam = 0;
                    object[] controllerData = new object[] { (ushort)3050 };
                    // Reads parameter 3050 from the connected drive; the answer is expected as a
                    // bool status at index 0 followed by a ReadParamResult array at index 1.
                    controllerData = DeviceBrickObject.protocolsManager.ExecuteCommunicationService("ReadParamsNonCons", controllerData);

                    if (controllerData != null && controllerData.Length > vgpIndex && controllerData[statusVariableparam] is bool)
                    {
                        bool result = (bool)controllerData[statusVariableparam];
                        if (result && controllerData[vgpIndex] is DriveTransportServices.DriveTransportTypes.ReadParamResult[])
                        {
                            DriveTransportServices.DriveTransportTypes.ReadParamResult[] readParams = controllerData[vgpIndex] as DriveTransportServices.DriveTransportTypes.ReadParamResult[];
                            if (readParams != null)
                            {
                                DriveTransportServices.DriveTransportTypes.ReadParamResult rline = readParams[statusVariableparam];
                                uint currentvgp = rline.value;
                                // Only the first result is used, and its value is cut to 16 bits
                                // before comparison, so a read value of 0x00010005 matches a file
                                // word of 5.
                                if ((ushort)currentvgp == fileVgp)
                                {
                                    isVgpValidated = true;
                                }
                            }

                        }
                    }
                }
            }
            return isVgpValidated;
        }

        private bool ValidateTopologyIdentifier(ushort modelData, ushort parsedData)
        {
            bool returnStatus = false;
            if (modelData == parsedData)
            {
                returnStatus = true;
            }
            return returnStatus;
        }
        /// <summary>
        /// Compares the words at indexes 11, 12, 15, 16, 14, 13 and 9 in that order and stops at
        /// the first mismatch; both arrays need at least 17 entries or the indexing throws.
        /// </summary>
        private bool TopologyMatched(ushort[] modelData, ushort[] parsedData)
        {
            bool returnStatus = false;
            ushort[] topologyData = new ushort[] { 11, 12, 15, 16, 14, 13, 9 };

            foreach (ushort i in topologyData)
            {
                returnStatus = ValidateTopologyIdentifier(modelData[i], parsedData[i]);
                if (!returnStatus)
                {
                    break;
                }
            }
            return returnStatus;
        }
    }
}
