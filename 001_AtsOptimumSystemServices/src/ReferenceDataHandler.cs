using System;
using System.Collections.Generic;
using System.Text;
using ParametersManager.Valorizations.Attributes;
using DD.SysDev.Architecture;
using DD.FM;
using AtsOptimumSystemServices.Properties;
using AtsOptimumDtmModel.TopologyDataModel;


namespace AtsOptimumSystemServices
{
    public class ReferenceDataHandler
    {
        #region Private

        /// <summary>
        /// The system brick is the device brick's parent, so a null device brick leaves both fields
        /// null.
        /// </summary>
        readonly IDeviceBrick _deviceBrickInstance;
        readonly IDeviceBrick _systemBrickInstance;
        private ReadFirmwareReferenceConfiguration _readFirmwareReferenceConfiguration;
        /// <summary>
        /// Indexes into the array returned by the "ReadObjects" service: slot 0 holds the status
        /// flag, slot 1 the result records.
        /// </summary>
        private const UInt16 statusIndex = 0;
        private const UInt16 resultIndex = 1;
        /// <summary>
        /// Object identifier sent to "ReadObjects" to request the product code.
        /// </summary>
        private const UInt16 productCodeId = 1;
        private const UInt16 productCodeIndex = 0;
        private const int expectedResultLength = 1;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="deviceBrick"></param>
        public ReferenceDataHandler(IDeviceBrick deviceBrick)
        {
            _deviceBrickInstance = deviceBrick;
            _systemBrickInstance = deviceBrick?.ParentDevice;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// The method validates whether the read Drive reference is a known reference or not.
        /// </summary>
        /// <returns></returns>
        public bool ValidateDeviceReference()
        {
            // Any failure while reading or checking leaves this false, so an unreadable reference
            // counts as unknown.
            bool isValidRef = false;

            try
            {
                string readReference = ReadDeviceReference();
                // An empty string from a failed read is passed on unchanged; whether it is
                // accepted is decided by ValidateReference.
                isValidRef = new ReadFirmwareReferenceConfiguration(_deviceBrickInstance.Kernel).ValidateReference(readReference);
                if (!isValidRef)
                {
                    // The warning is shown through the system brick: the device brick's parent,
                    // or the device brick itself when it is the system brick. Without a function
                    // manager the result is returned without a dialog.
                    var systemBrickInstance = (_systemBrickInstance ?? _deviceBrickInstance) as SystemDeviceBrick;
                    if (systemBrickInstance?.functionManager != null)
                    {
                        systemBrickInstance.functionManager.DisplayMessageDialogBox(
                            new MsgConf(MsgIco.Warning,
                                        MsgStyle.UseIcon,
                                        MsgBt.Ok,
                                        Resources.MessageDriveReference),
                                        new List<string> { Resources.MessageUnknownRefConf });
                    }
                }
            }
            catch (Exception)
            {
            }

            return isValidRef;
        }

        /// <summary>
        /// The method  compares the Drive reference obtained from mGet and Drive reference from DTM of identification section.
        /// </summary>
        /// <returns> Returns true if Drive's reference matches the DTM reference, otherwise returns false.</returns>
        public bool ValidateDriveDtmReference()
        {
            bool validStatus = false;

            try
            {
                string driveDtmRef = GetDtmReference();
                // ReadDeviceReference never returns null, so this is always set. A failed read
                // gives an empty string, and that still matches when the stored reference is also
                // empty.
                bool? isValidRefMatch = ReadDeviceReference()?.Equals(driveDtmRef);
                // The catch below keeps any exception here from reaching the caller and leaves the
                // result false.
                validStatus = isValidRefMatch.Value;
            }
            catch (Exception)
            {
            }

            return validStatus;
        }

        /// <summary>
        /// The method reads the Drive reference and showroom reference from the Drive to update the Drive and Showroom reference in DTM.
        /// It also updates the corresponding nominal currents of the reference from Showroom.
        /// </summary>
        /// <param name="identificationParamHandler"></param>
        /// <returns></returns>
        public bool UpdateReferenceAndCharacteristics(IdentificationParamHandler identificationParamHandler)
        {
            bool validStatus = false;
            try
            {
                string refValue = ReadDeviceReference();
                // Kept in a field, unlike in ValidateDeviceReference, which uses a throwaway
                // instance.
                _readFirmwareReferenceConfiguration = new ReadFirmwareReferenceConfiguration(_deviceBrickInstance.Kernel);
                string nominalCurrentValue = _readFirmwareReferenceConfiguration?.GetMaxCurrentForReference(refValue);
                string driveReferenceKey = "Drive_Reference";
                string driveDisplayedReferenceKey = "Drive_Displayed Reference";
                string driveNominalCurrentKey = "Drive_Nominal Current";

                // Both the stored and the displayed reference receive the same value read from the
                // drive, even when that value is empty.
                identificationParamHandler?.UpdateParameter(driveReferenceKey, refValue);
                identificationParamHandler?.UpdateParameter(driveDisplayedReferenceKey, refValue);
                identificationParamHandler?.UpdateParameter(driveNominalCurrentKey, nominalCurrentValue);
                // True means only that no exception was thrown. An empty reference or a null
                // current still reports success, and a null handler means nothing was written.
                validStatus = true;
            }
            catch (Exception)
            {
            }

            return validStatus;
        }

        /// <summary>
        /// The method retrieves the Drive reference from its DTM's identification section.
        /// </summary>
        internal string GetDtmReference()
        {
            string driveReference = string.Empty;
            try
            {
                // Read from the system brick (the parent), not from the drive brick that owns the
                // communication link.
                string driveRefDtmPath = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Reference";
                IAttribute driveRef = _systemBrickInstance?.ParametersManager?.GetAttribute(driveRefDtmPath);
                if (driveRef != null)
                {
                    driveReference = driveRef.AsString();
                }
            }
            catch (Exception)
            {
            }

            return driveReference;
        }

        /// <summary>
        /// The method reads the Device reference from the communication.
        /// </summary>
        internal string ReadDeviceReference()
        {
            // Every failure path returns an empty string, never null.
            string readReference = string.Empty;

            try
            {
                var objIndex = new object[] { productCodeId };
                object[] readObject = _deviceBrickInstance?.ProtocolsManager?.ExecuteCommunicationService("ReadObjects", objIndex);
                // Element 0 must be a bool, but its value is not checked, so a false status is
                // still decoded if records are present.
                if (readObject != null && readObject.Length >= 2 && readObject[0] is bool)
                {
                    var refValue = readObject[resultIndex] as DriveTransportServices.DriveTransportTypes.ReadObjectResult[];
                    if (refValue != null && refValue.Length >= expectedResultLength
                                         && refValue[productCodeIndex].value != null && refValue[productCodeIndex].value.Length != 0)
                    {
                        // Bytes are decoded as ASCII, so any byte above 127 becomes '?'.
                        readReference = Encoding.ASCII.GetString(refValue[0].value);
                    }
                }
            }
            catch (Exception)
            {
            }

            return readReference;
        }      

        #endregion
    }
}
