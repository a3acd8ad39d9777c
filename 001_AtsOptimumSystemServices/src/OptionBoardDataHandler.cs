using AtsOptimumDtmConstants;
using AtsOptimumSystemServices.Properties;
using DD.SysDev.Architecture;
using DriveTransportServices.DriveTransportTypes;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using Tools.Xml;
namespace AtsOptimumSystemServices
{
    /// <summary>
    /// The constructor used decides what works. The identification-handler constructors support the
    /// identification updates. The SystemDeviceBrick constructor is the one that supports
    /// CheckForCommunicationSettings and the lookups made through GetParametersManagerBrick, which
    /// return null without it.
    /// </summary>
    public class OptionBoardDataHandler
    {
        private IDeviceBrick deviceBrickInstance;
        private IdentificationParamHandler identificationParamHandler;
        private ServiceHelper.OptionBoardIdentificationParamHandler optionBoardIdentificationParamHandler;
        private SystemDeviceBrick systemDeviceBrickInstance;
        /// <summary>
        /// Option card type last decoded from the drive. UpdateOptionBoardInformation sets it, and
        /// UpdateCommunicationData, ReadIpAddress and the clearing step of the private
        /// UpdateOptionBoardInformation overload read it. It starts at 0 and is set back to 0 when
        /// the drive returns an empty identification.
        /// </summary>
        private Int16 O1ctType = 0;
        private const UInt16 modbusNodeId = 248;
        private const byte comDtmSettinglengthMbTCP = 3;    //atleast 3 objects expected in comDtmSettings.
        private const byte comDtmSettinglengthMbSl = 2;     //atleast 2 objects expected in comDtmSettings.
        /// <summary>
        /// Positions in the object array returned by ExecuteCommunicationService: element 0 holds
        /// the status flag and element 1 the array of read results.
        /// </summary>
        private const UInt16 StatusIndex = 0;
        private const UInt16 ResultIndex = 1;
        private string DriveOb1FieldBusAdressAtb = "OB1_FieldbusAddress";
        /// <summary>
        /// Object id passed to ReadObjects to fetch the option board identification block. The card
        /// type is taken from reply bytes 0 and 1, and the CommonUtilities helpers read further
        /// fields from offsets 2, 4 and 10.
        /// </summary>
        private readonly UInt16 optionBoardIdentification = 138;
        /// <summary>
        /// Object id passed to ReadObjects in ReadIpAddress; bytes 1 to 4 of its reply form the
        /// dotted address.
        /// </summary>
        private readonly UInt16 optionIpv4Identification = 770;

        /// <summary>
        /// Leaves systemDeviceBrickInstance and optionBoardIdentificationParamHandler null, so with
        /// this constructor the null-conditional call in UpdateCommunicationDetailsToTopologyModel
        /// skips every OB1 key.
        /// </summary>
        internal OptionBoardDataHandler(IDeviceBrick deviceBrick, IdentificationParamHandler identificationParameterHandler)
        {
            this.deviceBrickInstance = deviceBrick;
            this.identificationParamHandler = identificationParameterHandler;
        }

        /// <summary>
        /// Leaves both identification handlers null, so the update methods push nothing through an
        /// instance built this way.
        /// </summary>
        public OptionBoardDataHandler(IDeviceBrick deviceBrick, SystemDeviceBrick systemDeviceBrick)
        {
            this.deviceBrickInstance = deviceBrick;
            this.systemDeviceBrickInstance = systemDeviceBrick;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OptionBoardDataHandler"/> class.
        /// </summary>
        /// <param name="deviceBrick">The device brick.</param>
        /// <param name="identificationParameterHandler">The identification parameter handler.</param>
        /// <param name="optionBoardIdentificationParameterHandler">The optionBoardIdentificationParameterHandler</param>
        public OptionBoardDataHandler(IDeviceBrick deviceBrick, IdentificationParamHandler identificationParameterHandler, ServiceHelper.OptionBoardIdentificationParamHandler optionBoardIdentificationParameterHandler)
        {
            this.deviceBrickInstance = deviceBrick;
            this.identificationParamHandler = identificationParameterHandler;
            this.optionBoardIdentificationParamHandler = optionBoardIdentificationParameterHandler;
        }

        /// <summary>
        /// Updates the option board information.
        /// </summary>
        /// <returns>Operation status</returns>
        internal bool UpdateOptionBoardInformation()
        {
            Int16 optionCardType = 0;
            UInt16 mlfAtype = 0;
            object[] data = { optionBoardIdentification };
            bool operationStatus = false;
            try
            {
                object[] result = this.deviceBrickInstance.ProtocolsManager.ExecuteCommunicationService("ReadObjects", data);
                // Only the type of the status element is tested, not its value, so parsing goes
                // ahead whatever the flag says.
                if (result != null && result.Length >= 2 && result[StatusIndex] is bool)
                {
                    ReadObjectResult[] readResult = result[ResultIndex] as ReadObjectResult[];
                    if (readResult != null && readResult != null && readResult.Length >= 1)
                    {
                        if (readResult[0].value != null && readResult[0].value.Length != 0)
                        {
                            // The first two reply bytes are swapped before BitConverter.ToInt16,
                            // giving a big-endian read on a little-endian host. For example, bytes
                            // 0x00, 0x87 become the array 0x87, 0x00 and decode to 135. A one-byte
                            // reply throws here and ends in the catch with false.
                            optionCardType = BitConverter.ToInt16(new byte[] { readResult[0].value[1], readResult[0].value[0] }, 0);
                            // A decoded type of 0 updates nothing and leaves O1ctType at its
                            // previous value, yet the method still reports success.
                            if (optionCardType != 0)
                            {
                                this.SetOptionBoardInformation(optionCardType, readResult[0]);
                            }
                        }
                        else
                        {
                            // An empty or missing value means no board is reported. O1ctType is
                            // reset to 0 before the call so that the private overload's clearing
                            // step also blanks the OB1 address and fieldbus entries.
                            this.O1ctType = optionCardType;
                            this.UpdateOptionBoardInformation(optionCardType, string.Empty, string.Empty, mlfAtype, string.Empty);
                        }

                        // Success means a read result was present and handled, not that any
                        // parameter changed.
                        operationStatus = true;
                    }
                }
            }
            catch (Exception)
            {
            }


            return operationStatus;
        }

        /// <summary>
        /// Reads the option board card type.
        /// </summary>
        /// <returns>Option Board IdentificationId</returns>
        internal string ReadOptionBoardCardType()
        {
            // Returns "0" when the read fails, throws, or yields anything other than exactly one
            // non-empty result. Otherwise it applies the same big-endian decode as
            // UpdateOptionBoardInformation and returns decimal text, without touching O1ctType or
            // any handler.
            string optionCardType = "0";
            object[] data = { optionBoardIdentification };
            try
            {
                object[] result = this.deviceBrickInstance.ProtocolsManager.ExecuteCommunicationService("ReadObjects", data);
                if (result != null && result.Length >= 2 && result[StatusIndex] is bool)
                {
                    ReadObjectResult[] readResult = result[ResultIndex] as ReadObjectResult[];
                    if (readResult != null && readResult != null && readResult.Length == 1 && readResult[0].value != null && readResult[0].value.Length != 0)
                    {
                        optionCardType = BitConverter.ToInt16(new byte[] { readResult[0].value[1], readResult[0].value[0] }, 0).ToString();
                    }
                }
            }
            catch (Exception)
            {
            }

            return optionCardType;
        }

        /// <summary>
        /// Updates the Communication data.
        /// </summary>
        /// <returns>True, if update is Successfull, else return false</returns>
        internal bool UpdateCommunicationData()
        {
            bool dataUpdateStatus = false;
            try
            {
                // The list depends on O1ctType, so UpdateOptionBoardInformation must already have
                // run for the board-specific address to be requested. With type 0 only parameter
                // 6001 is read; with type 130 the request is {6001, 6051}.
                object[] parametersRead = GetOptionBoardAddressParametersToRead(this.O1ctType);
                Dictionary<string, string> currentValues = null;
                if (this.deviceBrickInstance != null)
                {
                    object[] res = this.deviceBrickInstance.ProtocolsManager.ExecuteCommunicationService("ReadParamsNonCons", parametersRead);
                    // Unlike the object reads, this path requires the status flag to be true.
                    if (res != null && res.Length >= 2 && res[0] is bool && (bool)res[0] == true)
                    {
                        // This is a direct cast: if element 1 holds another type, the
                        // InvalidCastException lands in the catch and the method returns false.
                        ReadParamResult[] nonConsecutiveParameterValues = (ReadParamResult[])res[1];
                        if (nonConsecutiveParameterValues != null)
                        {
                            currentValues = this.UpdateCurrentParamValues(nonConsecutiveParameterValues, parametersRead, this.O1ctType);
                        }
                    }

                    if (currentValues != null)
                    {
                        // All three steps write into the same dictionary, which is pushed last.
                        // ReadIpAddress sends its own request, so a failure there throws to the
                        // catch and nothing is pushed. ReadIpAddress and
                        // UpdateCommunicationProtocolInfo add a key only when it is absent, so
                        // earlier entries win.
                        this.ReadIpAddress(currentValues);
                        this.UpdateCommunicationProtocolInfo(this.O1ctType, currentValues);
                        this.UpdateCommunicationDetailsToTopologyModel(currentValues);
                        // True only when the parameter read succeeded and produced values.
                        dataUpdateStatus = true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return dataUpdateStatus;
        }

        /// <summary>
        /// Read the MLFA Value from drive.
        /// </summary>
        /// <returns>MLFAtype</returns>
        internal ushort ReadMLFValueFromDrive()
        {
            // 3 is the result when neither the stored attribute nor the drive read provides a
            // value; UpdateOptionBoardReference maps it to its generic reference.
            ushort mlfa1 = 3;
            try
            {
                IAttribute mlfaValueAttribute = GetParametersManagerBrick()?.parameterManagerPort?.GetAttribute("MDL#Topology|CFG#System_Current|CFG#Drive_Current|PRM#Drive_Identification|ATB#Drive_MLFA1");
                string mlfaValue = mlfaValueAttribute?.AsDisplayedValue();
                if (!string.IsNullOrEmpty(mlfaValue))
                {
                    // The stored attribute is compared as text: "1" gives 1, and any other
                    // non-empty text gives 0.
                    mlfa1 = mlfaValue.Equals("1") ? (ushort)1 : (ushort)0;
                }

                // Four parameters whose values GetMLFAValueFromDrive unpacks into ASCII text. A
                // successful read overrides the value taken from the stored attribute.
                object[] parametersRead = { (ushort)3610, (ushort)3611, (ushort)3612, (ushort)3613 };

                object[] res = this.deviceBrickInstance.ProtocolsManager.ExecuteCommunicationService("ReadParamsNonCons", parametersRead);
                if (res != null && res.Length >= 2 && res[0] is bool && (bool)res[0] == true)
                {
                    // The drive-derived value is also written back to the Drive_MLFA1 attribute.
                    mlfa1 = this.GetMLFAValueFromDrive(res, mlfa1, mlfaValueAttribute);
                }
            }
            catch (Exception)
            {
            }

            return mlfa1;
        }

        /// <summary>
        /// Checks the communication settings of the connection against the drive parameters.
        /// </summary>
        /// <returns>True, if a check has been done, else false</returns>
        public bool CheckForCommunicationSettings()
        {
            // Returns true when a comparison was started for a recognised protocol with settings
            // available, not when a mismatch was found. It returns false on any failed
            // precondition or exception.
            bool canOpenCheckInProgress = false;
            try
            {
                // Requires the SystemDeviceBrick constructor; with systemDeviceBrickInstance null
                // this line throws and the catch returns false.
                if (this.systemDeviceBrickInstance.IsPS3FDT() && this.systemDeviceBrickInstance.TopologyCreated && this.systemDeviceBrickInstance.ProtocolsManager != null && this.systemDeviceBrickInstance.protocolsManager != null)
                {
                    // Upper-casing with the invariant culture lets the upper-case ids in
                    // CheckComSettingsForProtocol match regardless of the casing the protocols
                    // manager returns.
                    string protocolId = this.systemDeviceBrickInstance.protocolsManager.GetWorkingPhysicalProtocol().ToUpper(CultureInfo.InvariantCulture);
                    object[] comDtmSettings = this.systemDeviceBrickInstance.protocolsManager.GetUserConnectionInfoAsObjects();
                    // The drive's parameter model is looked up by a path built from the kernel
                    // domain id; when it is absent no check is made.
                    string configDtmPath = this.systemDeviceBrickInstance.Kernel.DomainId + "#DEV#Drive#DeviceModule.CD.ParameterModel";
                    if (this.systemDeviceBrickInstance.Kernel.ElementsProvider.ContainsElement(configDtmPath))
                    {
                        IModel deviceParametersModel = this.systemDeviceBrickInstance.Kernel.ElementsProvider.GetElement<ParametersManagerBrick>(configDtmPath)?.GetModel("DeviceParameters");
                        IConfiguration ramConfig = deviceParametersModel?.GetConfiguration("RAM");
                        if (ramConfig != null)
                        {
                            canOpenCheckInProgress = this.CheckComSettingsForProtocol(protocolId, comDtmSettings, ramConfig);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return canOpenCheckInProgress;
        }

        /// <summary>
        /// Updates the option board reference from the MLFA value of the drive.
        /// </summary>
        public void UpdateOptionBoardReference()
        {
            try
            {
                // Reads the drive again, which can also rewrite the Drive_MLFA1 attribute as a
                // side effect.
                ushort mlfa1 = this.ReadMLFValueFromDrive();
                IAttribute referenceAttribute = GetParametersManagerBrick()?.parameterManagerPort?.GetAttribute("MDL#Topology|CFG#System_Current|CFG#Drive_Current|CFG#OB1_Current|PRM#OB1_Identification|ATB#OB1_Reference");
                // Default for MLFA values other than 0 and 1, including the 3 returned when
                // nothing could be read.
                string optionBoardReference = "VW3A372x";
                if (mlfa1 == 0)
                {
                    optionBoardReference = "VW3A3720";
                }
                else if (mlfa1 == 1)
                {
                    optionBoardReference = "VW3A3721";
                }

                // Skipped without error when the parameters manager brick or the attribute path is
                // unavailable.
                if (referenceAttribute != null)
                {
                    referenceAttribute.ChangeFrom(this, optionBoardReference);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// True only when the RAM configuration's O1CT parameter reads as "ADV". A missing link
        /// anywhere in the chain of lookups gives false.
        /// </summary>
        private bool IsEthernetOptionCardPresent()
        {
            bool isPresent = false;
            string configDtmPath = this.deviceBrickInstance.Kernel.DomainId + "#DEV#Drive#DeviceModule.CD.ParameterModel";
            if (!this.deviceBrickInstance.Kernel.ElementsProvider.ContainsElement(configDtmPath))
            {
                isPresent = false;
            }

            // Getting the reference to the ConfigurationBrick instance
            ParametersManagerBrick configDTMBrick = this.deviceBrickInstance.Kernel.ElementsProvider.GetElement<ParametersManagerBrick>(configDtmPath);
            // Getting the reference to the "DeviceParameters". 
            IModel deviceParametersModel = configDTMBrick?.GetModel("DeviceParameters");
            // Getting the reference to the "RAM" configuration
            IConfiguration ramConfig = deviceParametersModel?.GetConfiguration("RAM");
            // Getting the reference to the "O1CT" parameter
            IParameter o1ctParameter = ramConfig?.GetParameter("O1CT");
            // Getting the reference to the "Value" attribute of the parameter
            IExtendedAttribute value = o1ctParameter?.GetAttribute("Value");
            if (value != null)
            {
                // The comparison is ordinal and case-sensitive.
                isPresent = value.AsString() == "ADV";
            }

            return isPresent;
        }

        /// <summary>
        /// Gets the MLFA value from drive.
        /// </summary>
        /// <param name="res">The result.</param>
        /// <param name="mlfa1">The MLFA1 value.</param>
        /// <param name="mlfaValueAttribute">The MLFA value Attribute.</param>
        /// <returns>Returns Ushort</returns>
        private ushort GetMLFAValueFromDrive(object[] res, ushort mlfa1, IAttribute mlfaValueAttribute)
        {
            // Copies the read values in order. Fewer than four results leave both mlfa1 and the
            // attribute untouched.
            ushort[] nameArray = new ushort[4];
            ReadParamResult[] nonConsecutiveParameterValues = (ReadParamResult[])res[1];
            if (nonConsecutiveParameterValues != null && nonConsecutiveParameterValues.Length >= 4)
            {
                for (int i = 0; i < nonConsecutiveParameterValues.Length; i++)
                {
                    UInt16 parameterValue = (ushort)nonConsecutiveParameterValues[i].value;
                    nameArray[i] = parameterValue;
                }

                // The result is 1 when the unpacked text matches the reference in
                // IsMDLinkOBAttached and 0 otherwise; the stored attribute is then updated to
                // agree.
                mlfa1 = this.IsMDLinkOBAttached(nameArray) ? (ushort)1 : (ushort)0;
                if (mlfaValueAttribute != null)
                {
                    mlfaValueAttribute.ChangeFrom(this, mlfa1);
                }
            }

            return mlfa1;
        }

        /// <summary>
        /// Validates communication parameter settings of parameter manager o,f PS3 with com dtm.
        /// If there is any mismatch then user will shown a dialog which has dtm top disable comparision or end.
        /// 1.Modbus Serial Line
        /// 2.ModbusTCP
        /// 3.Profinet
        /// </summary>
        /// <param name="protocolId">protocol Id</param>
        /// <param name="comDtmSettings">comDtmSettings[0] - com dtm address, comDtmSettings[1] - Baud rate</param>
        /// <param name="ramConfig">ramConfig</param>
        /// <returns>bool</returns>
        private bool CheckComSettingsForProtocol(string protocolId, object[] comDtmSettings, IConfiguration ramConfig)
        {
            // The first protocol id goes to the slave-address check using the ADD parameter. The
            // next two ids share the TCP check, which builds dotted addresses from IC01 to IC04
            // and from IC11 to IC14. Any other protocol returns false without checking.
            bool canOpenCheckInProgress = false;
            switch (protocolId)
            {
                case "59629A40-285F-11DB-A98B-0800200C9A66":
                    // This is to Check Add parameter for MBSL
                    object dtmAddressforModbusSl = ramConfig.GetParameter("ADD").GetAttribute("Value").AsObject();

                    // ADD must come back boxed as UInt16; any other type skips the check and
                    // returns false.
                    if (dtmAddressforModbusSl is UInt16)
                    {
                        UInt16 dtmSlAddress = (UInt16)dtmAddressforModbusSl;
                        // True here means only that the settings were handed over, even if
                        // CheckComSettingsForMbSl then finds them too short or of the wrong types.
                        if (comDtmSettings != null)
                        {
                            this.CheckComSettingsForMbSl(comDtmSettings, dtmSlAddress);
                            canOpenCheckInProgress = true;
                        }
                    }

                    break;
                case "6CD80F51-019D-4E60-AEAC-B10144943B4B":
                case "59629A41-285F-11DB-A98B-0800200C9A66":
                    // This is to Check IC01-04 and IC11-14 parameter for MBTCP
                    string dtmEmbeddedAddressMbTcp = ramConfig.GetParameter("IC01").GetAttribute("Value").AsObject()?.ToString() + "." +
                    ramConfig.GetParameter("IC02").GetAttribute("Value").AsObject()?.ToString() + "." +
                    ramConfig.GetParameter("IC03").GetAttribute("Value").AsObject()?.ToString() + "." +
                    ramConfig.GetParameter("IC04").GetAttribute("Value").AsObject()?.ToString();
                    string dtmAddress = ramConfig.GetParameter("IC11").GetAttribute("Value").AsObject()?.ToString() + "." +
                    ramConfig.GetParameter("IC12").GetAttribute("Value").AsObject()?.ToString() + "." +
                    ramConfig.GetParameter("IC13").GetAttribute("Value").AsObject()?.ToString() + "." +
                    ramConfig.GetParameter("IC14").GetAttribute("Value").AsObject()?.ToString();
                    if (comDtmSettings != null)
                    {
                        this.CheckComsettingsForMbTCP(comDtmSettings, dtmEmbeddedAddressMbTcp, dtmAddress);
                        canOpenCheckInProgress = true;
                    }

                    break;
                default:
                    break;
            }

            return canOpenCheckInProgress;
        }

        /// <summary>
        /// Check Com UserAddress set0tings vs dtm MB TCP address.
        /// If there is any mismatch then user will shown a dialog which has dtm top disable comparison or end.
        /// </summary>
        /// <param name="comDtmSettings"> The comDtmSetings[o] object(string) is ip address of comDtm, [1] int16 is server Port number, [2] is serverAdress both are zero for the remote drive</param>
        private void CheckComsettingsForMbTCP(object[] comDtmSettings, string dtmEmbeddedAddressMbTcp, string dtmAddress)
        {
            // 3 object atleast are expected in comDtmSettings
            if (comDtmSettings.Length >= comDtmSettinglengthMbTCP)
            {
                // The first setting must be the connection address string; otherwise nothing is
                // compared.
                if (comDtmSettings[0] is string comAddress)
                {
                    // Decides which drive address applies: without an "ADV" board the IC01 to IC04
                    // address is compared, and with one the IC11 to IC14 address.
                    bool isEthOptionCardPresent = this.IsEthernetOptionCardPresent();

                    if (!"0.0.0.0".Equals(dtmEmbeddedAddressMbTcp) && !isEthOptionCardPresent && !string.Equals(dtmEmbeddedAddressMbTcp, comAddress, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The device names are only displayed in the dialog, so null or empty
                        // names do not change the comparison.
                        this.GetDTMReferences(out string comDeviceName, out string dtmDeviceName);

                        CommonDtmShared.Common.AddressMismatchInfo addressMismatchInfo = new CommonDtmShared.Common.AddressMismatchInfo();
                        addressMismatchInfo.ComAddress = comAddress;
                        addressMismatchInfo.DtmAddress = dtmEmbeddedAddressMbTcp;
                        addressMismatchInfo.ComDeviceName = comDeviceName;
                        addressMismatchInfo.DtmDeviceName = dtmDeviceName;

                        string dialogResult = this.ShowDialogResultMbTCP(comAddress, dtmEmbeddedAddressMbTcp, comDeviceName, dtmDeviceName);

                        // Only the exact answer "DTM" changes anything. The connection info is
                        // replaced by the drive address, OnParameterChanged is raised when
                        // SetUserConnectionInfo accepts it, and AddressUsedByDTM is updated
                        // whatever SetUserConnectionInfo returns.
                        if (string.Equals("DTM", dialogResult))
                        {
                            string outputBuffer = this.CreateOutputBufferMbTCP(dtmEmbeddedAddressMbTcp);

                            if (this.systemDeviceBrickInstance.protocolsManager.SetUserConnectionInfo(outputBuffer))
                            {
                                this.systemDeviceBrickInstance.Kernel.ServicesManager.NotifyEvent("OnParameterChanged", "<OnParameterChanged/>");
                            }

                            this.UpdateAddressInfoToFdt(dtmEmbeddedAddressMbTcp);
                        }
                    }
                    else if (isEthOptionCardPresent)
                    {
                        if (!string.Equals(dtmAddress, comAddress, StringComparison.InvariantCultureIgnoreCase) ||
                            ("0.0.0.0".Equals(dtmAddress) && !string.Equals(dtmAddress, comAddress, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            //Non uniform value
                            this.GetDTMReferences(out string comDeviceName, out string dtmDeviceName);

                            string dialogResult = this.ShowDialogResultMbTCP(comAddress, dtmAddress, comDeviceName, dtmDeviceName);


                            // Same "DTM" handling as in the first branch, but writing the IC11 to
                            // IC14 address.
                            if (string.Equals("DTM", dialogResult))
                            {
                                string outputBuffer = this.CreateOutputBufferMbTCP(dtmAddress);

                                if (this.systemDeviceBrickInstance.protocolsManager.SetUserConnectionInfo(outputBuffer))
                                {
                                    this.systemDeviceBrickInstance.Kernel.ServicesManager.NotifyEvent("OnParameterChanged", "<OnParameterChanged/>");
                                }

                                this.UpdateAddressInfoToFdt(dtmAddress);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the dialog's first result element when it is a string, and an empty string
        /// otherwise; callers treat an empty string as declining the change.
        /// </summary>
        private string ShowDialogResultMbTCP(string comDtmAddress, string dtmAddress, string comDeviceName, string dtmDeviceName)
        {
            string dialogResult = string.Empty;

            CommonDtmShared.Common.AddressMismatchInfo addressMismatchInfo = new CommonDtmShared.Common.AddressMismatchInfo
            {
                ComAddress = comDtmAddress,
                DtmAddress = dtmAddress,
                ComDeviceName = comDeviceName,
                DtmDeviceName = dtmDeviceName
            };


            object[] result = this.systemDeviceBrickInstance.functionManager.DisplayComplexDialogBox("AddressMismatchWarningDialog", new object[] { addressMismatchInfo });


            if (result != null && result.Length != 0)
            {
                string dialogResultTemp = result[0] as string;


                if (dialogResultTemp != null)
                {
                    dialogResult = dialogResultTemp;
                }
            }

            return dialogResult;
        }

        /// <summary>
        /// Check Com Usersettings vs dtm modbus slave address.
        /// If there is any MisMatch then user will shown a dialog which has DTM Top disable comparison or end.
        /// </summary>
        /// <param name="comDtmSettings"> The comDtmSetings[o] object will be of byte type</param>
        /// <param name="dtmAddress">modbus slave address from dtm</param>
        private void CheckComSettingsForMbSl(object[] comDtmSettings, ushort dtmAddress)
        {
            // 2 object atleast are expected in comDtmSettings
            if (comDtmSettings.Length >= comDtmSettinglengthMbSl && comDtmSettings[0] is byte && comDtmSettings[1] is int)
            {
                // Requires the first setting to be a byte address and the second an int; the byte
                // is widened to UInt16 so it can be compared with the ADD value.
                UInt16 result = Convert.ToUInt16(comDtmSettings[0]);

                // For example, drive 5 and connection 3 raise the dialog, while a drive address of
                // 0, a connection address of 248, or equal addresses skip it.
                if (dtmAddress != 0 && result != 248 && dtmAddress != result)
                {
                    this.GetDTMReferences(out string comDeviceName, out string dtmDeviceName);

                    string dialogResult = this.ShowDialogResultMbSl(result, dtmAddress, comDeviceName, dtmDeviceName);

                    // Case-sensitive match on "DTM". On a match, the connection info gets the
                    // drive's slave address, OnParameterChanged is raised if SetUserConnectionInfo
                    // accepts it, and the address is recorded as decimal text.
                    if ("DTM".Equals(dialogResult))
                    {
                        string outputBuffer = this.CreateOutputBuffer(dtmAddress);

                        if (this.systemDeviceBrickInstance.protocolsManager.SetUserConnectionInfo(outputBuffer))
                        {
                            this.systemDeviceBrickInstance.Kernel.ServicesManager.NotifyEvent("OnParameterChanged", "<OnParameterChanged/>");
                        }

                        this.UpdateAddressInfoToFdt(dtmAddress.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Works like ShowDialogResultMbTCP, except that the two numeric addresses are passed to
        /// the dialog as decimal text.
        /// </summary>
        private string ShowDialogResultMbSl(UInt16 comDtmAddress, UInt16 dtmAddress, string comDeviceName, string dtmDeviceName)
        {
            string dialogResult = string.Empty;

            CommonDtmShared.Common.AddressMismatchInfo addressMismatchInfo = new CommonDtmShared.Common.AddressMismatchInfo
            {
                ComAddress = comDtmAddress.ToString(),
                DtmAddress = dtmAddress.ToString(),
                ComDeviceName = comDeviceName,
                DtmDeviceName = dtmDeviceName
            };


            object[] result = this.systemDeviceBrickInstance.functionManager.DisplayComplexDialogBox("AddressMismatchWarningDialog", new object[] { addressMismatchInfo });


            if (result != null && result.Length != 0)
            {
                string dialogResultTemp = result[0] as string;


                if (dialogResultTemp != null)
                {
                    dialogResult = dialogResultTemp;
                }
            }

            return dialogResult;
        }

        /// <summary>
        /// Builds the XML text passed to SetUserConnectionInfo for the slave-address case. It is an
        /// MBAddress element carrying the protocol id that CheckComSettingsForProtocol routes to
        /// the slave check, plus the address in decimal.
        /// </summary>
        private string CreateOutputBuffer(ushort dtmAddress)
        {
            StringBuilder outputBuffer = new StringBuilder();
            XmlWriter xmlWriter = Writing.CreateXmlWriter(true, true, outputBuffer);

            Writing.StartBuffer(xmlWriter, "MBAddress");
            xmlWriter.WriteAttributeString("protocolId", "59629A40-285F-11DB-A98B-0800200C9A66");
            xmlWriter.WriteAttributeString("address", dtmAddress.ToString());
            Writing.CloseBuffer(xmlWriter);
            return outputBuffer.ToString();
        }

        /// <summary>
        /// TCP variant of the buffer. The IP address text is written as given, port 502 and unit id
        /// 248 are fixed, and the protocol id is the one in the second TCP case label.
        /// </summary>
        private string CreateOutputBufferMbTCP(string dtmAddress)
        {
            StringBuilder outputBuffer = new StringBuilder();
            XmlWriter xmlWriter = Writing.CreateXmlWriter(true, true, outputBuffer);
            Writing.StartBuffer(xmlWriter, "MBAddress");
            xmlWriter.WriteAttributeString("protocolId", "59629A41-285F-11DB-A98B-0800200C9A66");
            xmlWriter.WriteAttributeString("ipaddress", dtmAddress);
            xmlWriter.WriteAttributeString("tcpport", "502");
            xmlWriter.WriteAttributeString("unitid", "248");
            Writing.CloseBuffer(xmlWriter);
            return outputBuffer.ToString();
        }

        /// <summary>
        /// The drive-side name comes from ReferenceDataHandler and the connection-side name from
        /// the DtmScanInfo attribute; comDeviceName ends up null when that attribute is missing.
        /// </summary>
        private void GetDTMReferences(out string comDeviceName, out string dtmDeviceName)
        {
            comDeviceName = string.Empty;
            ReferenceDataHandler refDataHandler = new ReferenceDataHandler(this.deviceBrickInstance);
            dtmDeviceName =  refDataHandler?.GetDtmReference();
            IAttribute attribute = this.systemDeviceBrickInstance.extraDataParametersManager.GetAttribute("MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#DtmScanInfo");
            comDeviceName = attribute?.AsString();
        }

        private void UpdateAddressInfoToFdt(string dtmAddress)
        {
            // AddressUsedByDTM is first set to empty and then to the address, so each call issues
            // two changes even when the address is unchanged. A missing attribute makes the call
            // do nothing.
            IAttribute attribute = this.systemDeviceBrickInstance.extraDataParametersManager.GetAttribute("MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#AddressUsedByDTM");
            if (attribute != null)
            {
                attribute.ChangeFrom(this, string.Empty);
                attribute.ChangeFrom(this, dtmAddress);
            }
        }

        /// <summary>
        /// Check whether the value scanned from drive is valid
        /// </summary>
        /// <param name="optionCardType">Option card type</param>
        /// <param name="optionBoardData">Option card data</param>
        private void SetOptionBoardInformation(Int16 optionCardType, ReadObjectResult optionBoardData)
        {
            // mlfa1 stays 0 unless the card type is 135, the only type for which the drive's MLFA
            // parameters are read here.
            ushort mlfa1 = 0;
            const int versionStartIndex = 4;
            const int serialNoStartIndex = 10;
            // Stored here so that a later UpdateCommunicationData selects the address parameters
            // for this card type.
            this.O1ctType = optionCardType;
            // Version, serial number and checksum are decoded by CommonUtilities from the same
            // reply at offsets 4, 10 and 2.
            string obVersionNumber = CommonUtilities.FormatVersionToString(optionBoardData, versionStartIndex);
            string obSerialNumber = CommonUtilities.GetSerialNumber(optionBoardData, serialNoStartIndex);
            if (optionCardType == 135)
            {
                mlfa1 = this.ReadMLFValueFromDrive();
            }

            string xOptionBoardCheckSum = CommonUtilities.FormatGetCheckSumValueToString(optionBoardData, 2);
            this.UpdateOptionBoardInformation(optionCardType, obVersionNumber, obSerialNumber, mlfa1, xOptionBoardCheckSum);
        }

        /// <summary>
        /// Unpacks each 16-bit value high byte first, drops zero bytes, and compares the ASCII
        /// result with the expected reference. For example, 0x4100 yields bytes 0x41 and 0x00 and
        /// contributes only "A".
        /// </summary>
        private bool IsMDLinkOBAttached(ushort[] nameArray)
        {
            bool isMDLAttached = false;
            string stringToCompare = "VW3A3721";

            List<byte> byteArray = new List<byte>();
            for (int i = 0; i < nameArray.Length; i++)
            {
                // GetBytes follows host byte order; on a little-endian host the reverse puts the
                // high byte first.
                byte[] returnInt16 = BitConverter.GetBytes((Int16)nameArray[i]);
                Array.Reverse(returnInt16);

                if (returnInt16[0] != 0)
                {
                    byteArray.Add(returnInt16[0]);
                }

                if (returnInt16[1] != 0)
                {
                    byteArray.Add(returnInt16[1]);
                }
            }

            // Dropping zero bytes lets padded text match. The comparison itself is exact and
            // case-sensitive, so any extra or differing character gives false.
            if (Encoding.ASCII.GetString(byteArray.ToArray()) == stringToCompare)
            {
                isMDLAttached = true;
            }

            return isMDLAttached;
        }
        /// <summary>
        /// The request always starts with 6001. Types 17, 130 and 131 add 6051, type 15 adds 6601,
        /// and any other type reads 6001 alone.
        /// </summary>
        private object[] GetOptionBoardAddressParametersToRead(Int16 o1CtType)
        {
            List<object> parametersRead = new List<object>();
            parametersRead.Add((ushort)6001); // Device address

            switch ((ushort)this.O1ctType)
            {
                case 17:
                case 130:
                case 131:
                    parametersRead.Add((ushort)6051); // MBDU address
                    break;
                case 15:
                    parametersRead.Add((ushort)6601); // Node address
                    break;
            }

            return parametersRead.ToArray();
        }

        /// <summary>
        /// Seeds the dictionary with the Drive_Fieldbus label from the resources before the address
        /// values are added.
        /// </summary>
        private Dictionary<string, string> UpdateCurrentParamValues(ReadParamResult[] nonConsecutiveParameterValues, object[] parametersRead, Int16 o1CtType)
        {
            string driveCommunicationAtb = "Drive_Fieldbus";
            Dictionary<string, string> currentValues = new Dictionary<string, string>();
            if (!currentValues.ContainsKey(driveCommunicationAtb))
            {
                currentValues.Add(driveCommunicationAtb, Resources.DriveCommunication);
            }

            currentValues = this.GetCurrentValues(nonConsecutiveParameterValues, parametersRead, o1CtType, currentValues);

            return currentValues;
        }

        /// <summary>
        /// Values are matched to parameters by position, so a reply whose length differs from the
        /// request adds nothing and only the seed entry remains.
        /// </summary>
        private Dictionary<string, string> GetCurrentValues(ReadParamResult[] nonConsecutiveParameterValues, object[] parametersRead, Int16 o1CtType, Dictionary<string, string> currentValues)
        {
            string modbusNodeId = "248";
            string driveFbAddress = "Drive_FieldbusAddress";
            if (nonConsecutiveParameterValues != null)
            {
                if (nonConsecutiveParameterValues.Length == parametersRead.Length)
                {
                    for (int i = 0; i < parametersRead.Length; i++)
                    {
                        UInt16 parameterValue = (ushort)nonConsecutiveParameterValues[i].value;
                        switch ((ushort)parametersRead[i])
                        {
                            case 6001:
                                // A drive address of 0 is reported as "248". For example, 0 gives
                                // "248" and 12 gives "12".
                                string address = parameterValue == 0 ? modbusNodeId : parameterValue.ToString(CultureInfo.InvariantCulture);
                                if (!currentValues.ContainsKey(driveFbAddress))
                                {
                                    currentValues.Add(driveFbAddress, address);
                                }

                                break;
                            case 6051:
                                // OB CANOPEN and OB RS485. Done for 17, 130, 131
                                if ((o1CtType == 130 || o1CtType == 131 ||
                                    (o1CtType == 17 && !currentValues.ContainsKey(this.DriveOb1FieldBusAdressAtb))))
                                {
                                    currentValues.Add(this.DriveOb1FieldBusAdressAtb, parameterValue.ToString(CultureInfo.InvariantCulture));
                                }

                                break;
                            case 6601:
                                // PROFIBUS
                                if (o1CtType == 15)
                                {
                                    if (!currentValues.ContainsKey(this.DriveOb1FieldBusAdressAtb))
                                    {
                                        currentValues.Add(this.DriveOb1FieldBusAdressAtb, parameterValue.ToString(CultureInfo.InvariantCulture));
                                    }
                                }

                                break;
                        }
                    }
                }
            }

            return currentValues;
        }

        /// <summary>
        /// Only types 135 and 40 store the result, under the OB1 address key. For other types the
        /// reply is read and then discarded.
        /// </summary>
        private void ReadIpAddress(Dictionary<string, string> currentValues)
        {
            object[] data = { this.optionIpv4Identification };
            object[] result = this.deviceBrickInstance.ProtocolsManager.ExecuteCommunicationService("ReadObjects", data);
            const int IpAddressIndex = 1;

            if (result != null && result.Length >= 2 && result[StatusIndex] is bool)
            {
                ReadObjectResult[] readResult = result[ResultIndex] as ReadObjectResult[];
                if (readResult != null && readResult != null && readResult.Length >= 1)
                {
                    // GetIp throws when the reply holds fewer than five bytes, and the exception
                    // reaches UpdateCommunicationData's catch.
                    string ipAddress = this.GetIp(readResult[0], IpAddressIndex);

                    // if device is connecting through O1, store O1 attribute value
                    if (this.O1ctType == 135 || this.O1ctType == 40)
                    {
                        if (!currentValues.ContainsKey(this.DriveOb1FieldBusAdressAtb))
                        {
                            currentValues.Add(this.DriveOb1FieldBusAdressAtb, ipAddress);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Joins value[1] to value[4] as decimal fields, so bytes a, b, c, d at those positions
        /// give "a.b.c.d". A null value gives an empty string.
        /// </summary>
        private string GetIp(ReadObjectResult result, int ipAddressIndex)
        {
            string ipAddress = string.Empty;
            if (result.value != null)
            {
                UInt16 octet1 = result.value[ipAddressIndex];
                UInt16 octet2 = result.value[ipAddressIndex + 1];
                UInt16 octet3 = result.value[ipAddressIndex + 2];
                UInt16 octet4 = result.value[ipAddressIndex + 3];

                ipAddress = octet1.ToString() + "." + octet2.ToString() + "." + octet3.ToString() + "." + octet4.ToString();
            }

            return ipAddress;
        }

        /// <summary>
        /// Validate the Communication Service Protocol.
        /// </summary>
        /// <param name="optionBoardId">The O1CT Value.</param>
        /// <param name="currentValues">The current Value Dictionary object.</param>
        private void UpdateCommunicationProtocolInfo(Int16 optionBoardId, Dictionary<string, string> currentValues)
        {
            // Adds a localised fieldbus label for types 17, 130, 131, 15, 135 and 40. Type 0 and
            // any other type add nothing, and type 135 gets two labels joined with a slash.
            string OB1_Fieldbus = "OB1_Fieldbus";
            if (optionBoardId != 0)
            {
                switch ((ushort)optionBoardId)
                {
                    case 17:
                    case 130:
                    case 131:
                        if (!currentValues.ContainsKey(OB1_Fieldbus))
                        {
                            currentValues.Add(OB1_Fieldbus, Resources.CanOpen);
                        }

                        break;
                    case 15:
                        if (!currentValues.ContainsKey(OB1_Fieldbus))
                        {
                            currentValues.Add(OB1_Fieldbus, Resources.Profibus);
                        }

                        break;
                    case 135:
                        string ethMbValue = Resources.EthernetIp + "/" + Resources.ModbusTcp;
                        if (!currentValues.ContainsKey(OB1_Fieldbus))
                        {
                            currentValues.Add(OB1_Fieldbus, ethMbValue);
                        }

                        break;
                    case 40:
                        if (!currentValues.ContainsKey(OB1_Fieldbus))
                        {
                            currentValues.Add(OB1_Fieldbus, Resources.Profinet);
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Routes each entry by key: keys containing "OB1" go to the option board handler and the
        /// rest to the drive handler. A null handler drops its entries without error.
        /// </summary>
        private void UpdateCommunicationDetailsToTopologyModel(Dictionary<string, string> currentValues)
        {
            if (currentValues != null && currentValues.Count > 0)
            {
                foreach (KeyValuePair<string, string> item in currentValues)
                {
                    if (item.Key.Contains("OB1"))
                    {
                        this.optionBoardIdentificationParamHandler?.UpdateParameter(item.Key, item.Value);
                    }
                    else
                    {
                        this.identificationParamHandler?.UpdateParameter(item.Key, item.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null through null-conditional access when systemDeviceBrickInstance, its kernel
        /// or the element provider is missing, so callers then get null attributes instead of
        /// exceptions.
        /// </summary>
        private ParametersManagerBrick GetParametersManagerBrick()
        {
            return this.systemDeviceBrickInstance?.Kernel?.ElementsProvider?.GetElement<ParametersManagerBrick>(this.systemDeviceBrickInstance?.Kernel?.DomainId + "#SystemDeviceModule#SystemDeviceModule.CD.ParameterModel");
        }

        /// <summary>
        /// Does nothing when identificationParamHandler is null. The card type and MLFA value go to
        /// the drive handler; version, serial number and checksum go to the option board handler.
        /// </summary>
        private void UpdateOptionBoardInformation(Int16 ObCardType, string ObVersionNumber,
                   string ObSerialNumber, UInt16 MLFAAttributeValue, string optionBoardCheckSum)
        {
            if (this.identificationParamHandler != null)
            {
                string driveOb1CardType = "Drive_O1CT";
                string obAttributeSerialNumber = "OB1_SerialNumber";
                string obAttributeVersion = "OB1_Version";
                string optionBoardChecksum = "OB1_Checksum";
                string mlfAType = "Drive_MLFA1";
                string obFieldBus = "OB1_Fieldbus";
                this.identificationParamHandler.UpdateParameter(driveOb1CardType, ObCardType);
                this.optionBoardIdentificationParamHandler.UpdateParameter(obAttributeVersion, ObVersionNumber);
                this.optionBoardIdentificationParamHandler.UpdateParameter(obAttributeSerialNumber, ObSerialNumber);
                this.identificationParamHandler.UpdateParameter(mlfAType, MLFAAttributeValue);
                this.optionBoardIdentificationParamHandler.UpdateParameter(optionBoardChecksum, optionBoardCheckSum);
                // Reads the field, not ObCardType, so callers set O1ctType before calling. When it
                // is 0, the OB1 address and fieldbus entries are blanked so values from an earlier
                // read are overwritten.
                if (O1ctType == 0)
                {
                    this.optionBoardIdentificationParamHandler.UpdateParameter(this.DriveOb1FieldBusAdressAtb, string.Empty);
                    this.optionBoardIdentificationParamHandler.UpdateParameter(obFieldBus, string.Empty);
                }
            }
        }
    }
}
