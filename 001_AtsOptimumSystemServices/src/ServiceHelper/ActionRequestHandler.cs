/*
 * Bridges the system device brick to the drive's parameter models for apply, download and
 * device-name workflows. The constructor stores the brick and runs Initialize, which resolves the
 * device parameter brick, the environment model, the drive parameter port and the synchronization
 * attribute once. The public methods then read these cached references and tolerate them being
 * null. Device names flow from the PAN attributes, or from a caller's array, through
 * GetUintToString to the device name handler. The configuration state parameter is resolved lazily
 * and shared by DownloadEthernetFile and ResetDeviceConfigurationCounter; each public method
 * catches its own exceptions and writes them to debug output instead of rethrowing.
 */
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using AtsOptimumSystemServices.Properties;
using CommonParameterTemplates;
using CommonParametersManager;
using DD.FM;
using DD.FM.Architecture;
using DD.ProtMgr.Architecture;
using DD.SysDev.Architecture;
using DriveTransportServices.DriveTransportTypes;
using FMP.FileTransfert;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using CommonDtmShared.DeviceConfigurationCountersImpl;

namespace AtsOptimumSystemServices.ServiceHelper
{
    public class ActionRequestHandler
    {
        #region Public Fields

        public bool ProcessParametersHaveChanged;
        public List<IAttribute> ListOfModifiedAttributesBeforeAction;

        #endregion Public Fields

        #region Private Fields

        private IDtmParametersManagerPort _atsOptimumParameterManagerPort;
        private ParametersManagerBrick _pmBrick;

        private DeviceBrick _dtmDeviceBrick;
        private IAttribute _processParameterModAttr;

        private IParametersManagerPort _environmentModel;
        /// <summary>
        /// Resolved on first use by DownloadEthernetFile or ResetDeviceConfigurationCounter and
        /// then reused by both; stays null while the device model lacks the configuration state
        /// parameter.
        /// </summary>
        private DeviceConfigStateParameters _configStateParameter;
        private IAttribute _synchroModeAttr;
        private IModel _deviceParameterModel;

        private readonly DeviceBrick _systemDeviceBrick;
        private readonly DeviceNameDataHandler _deviceNameDataHandler;

        /// <summary>
        /// Appended to the kernel domain id to address the drive's device brick, both in
        /// DtmDeviceBrick and in DownloadEthernetFile.
        /// </summary>
        private const string DeviceBrickPath = "#DEV#Drive#DeviceModule.DD.Device";
        private const string SecureConnectManagerService = "SecureConnectManagerService";

        #endregion Private Fields

        #region Properties

        /// <summary>
        /// Cached only after a non-null lookup; a null result is not stored, so later reads retry
        /// the lookup against the extra-data parameters manager.
        /// </summary>
        public IAttribute ProcessParameterModAttr => _processParameterModAttr ?? (_processParameterModAttr = _systemDeviceBrick?.ExtraDataParametersManager?.GetAttribute("MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#ProcessParameterModified"));

        /// <summary>
        /// Resolved like ProcessParameterModAttr: the element at domain id plus DeviceBrickPath is
        /// cached only once it is found.
        /// </summary>
        public DeviceBrick DtmDeviceBrick => _dtmDeviceBrick ?? (_dtmDeviceBrick = _systemDeviceBrick?.Kernel?.ElementsProvider?.GetElement<DeviceBrick>(_systemDeviceBrick?.Kernel?.DomainId + DeviceBrickPath));

        #endregion Properties

        #region AtsOptimum

        /// <summary>
        /// Initialize required properties
        /// </summary>
        private void Initialize()
        {
            // Without a system device brick every reference below stays null, and the public
            // methods fall back to their defaults.
            if (_systemDeviceBrick != null)
            {
                var deviceModelPath = "#DEV#Drive#DeviceModule.CD.ParameterModel";
                var systemDeviceModelPath = "#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel";
                var synchroModeAttributeId = "MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#Synchronized|ATB#value";
                // The device parameter brick is only fetched when the provider reports the
                // element, so an absent device model leaves _pmBrick null.
                _pmBrick = _systemDeviceBrick.Kernel.ElementsProvider.ContainsElement(_systemDeviceBrick.Kernel.DomainId + deviceModelPath) ?
                    _systemDeviceBrick.Kernel.ElementsProvider.GetElement<ParametersManagerBrick>(_systemDeviceBrick.Kernel.DomainId + deviceModelPath) : null;
                _environmentModel = _systemDeviceBrick
                    .Kernel
                    .ElementsProvider
                    .GetElement<ParametersManagerBrick>(_systemDeviceBrick.Kernel.DomainId + systemDeviceModelPath)?.parameterManagerPort;
                // The same device model path is fetched here without the ContainsElement check;
                // the port is kept only if it implements IDtmParametersManagerPort, otherwise the
                // field is null.
                _atsOptimumParameterManagerPort = _systemDeviceBrick
                    .Kernel
                    .ElementsProvider
                    .GetElement<ParametersManagerBrick>(_systemDeviceBrick.Kernel.DomainId + deviceModelPath)?.parameterManagerPort as IDtmParametersManagerPort;
                // IsOnline reads this attribute; it stays null when the environment model or the
                // element is missing.
                _synchroModeAttr = _environmentModel?.GetElement(synchroModeAttributeId) as IAttribute;
            }
        }

        /// <summary>
        /// Every device-name update ends here; a missing handler makes the update a silent no-op.
        /// </summary>
        private void UpdateDeviceName(string name)
        {
            _deviceNameDataHandler?.UpdateDeviceNameToEnvModel(name);
        }

        // Converts UShort to string
        private string GetUintToString(ushort[] nameArray)
        {
            // Each ushort is split into two bytes and the high byte is added first, with zero
            // bytes skipped. On a little-endian platform 0x4142 gives the array 0x42, 0x41, so
            // 0x41 and then 0x42 are added, producing "AB". 0x4100 yields just "A", because a zero
            // byte is dropped rather than ending the string.
            var byteArrayList = new List<byte>();
            foreach (var deviceName in nameArray)
            {
                var byteArray = BitConverter.GetBytes((short) deviceName);
                if (byteArray[1] != 0x00)
                {
                    byteArrayList.Add(byteArray[1]);
                }
                if (byteArray[0] != 0x00)
                {
                    byteArrayList.Add(byteArray[0]);
                }
            }

            // ASCII decoding turns any byte above 0x7F into '?'.
            return Encoding.ASCII.GetString(byteArrayList.ToArray());
        }

        /// <summary>
        /// Checks if the drive is in Safety Gating off mode.
        /// To edit parameter online, the drive must be in either of the following modes
        /// Gating off or Commissioning
        /// </summary>
        /// <returns></returns>
        private bool IsDriveInGatingOffMode()
        {
            // Returns false when the device brick, the model, the UIManagement configuration, the
            // parameter or its Value attribute is missing.
            var isGatingOffMode = false;
            var gatingOffModeStatus =
                _pmBrick?.GetModel(ParameterModels.DeviceParameters)
                    ?.GetConfiguration("UIManagement")
                    ?.GetParameter("GatingOffActivated")
                    ?.GetAttribute("Value");
            if (gatingOffModeStatus != null)
            {
                isGatingOffMode = gatingOffModeStatus.AsBoolean();
            }

            return isGatingOffMode;
        }

        /// <summary>
        /// Displays modal/panel screen
        /// </summary>
        /// <param name="panelId"></param>
        /// <param name="showBorder"></param>
        /// <param name="userData"></param>
        /// <returns></returns>
        private int DisplayModalDialogBox(string panelId, bool showBorder, params object[] userData)
        {
            // Only the first FunctionsManagerBrick found is used; with none, no dialog is shown
            // and 0 is returned.
            var userActionTaken = 0;
            var functionManagers = _systemDeviceBrick?.Kernel?.ElementsProvider?.GetElements<FunctionsManagerBrick>();
            if (functionManagers != null && functionManagers.Count > 0)
            {
                var panelDisplayer = functionManagers[0];
                // The dialog returns an object array whose first element is the user's choice,
                // cast to int; showBorder picks the bordered or borderless variant.
                userActionTaken =
                    (int)
                        (showBorder
                            ? panelDisplayer.DisplayComplexDialogBox(panelId, userData)
                            : panelDisplayer.DisplayComplexDialogBoxNoBorder(panelId, userData))[0];
            }

            return userActionTaken;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// ActionRequestHandler constructor
        /// </summary>
        /// <param name="systemDeviceBrick"></param>
        public ActionRequestHandler(DeviceBrick systemDeviceBrick)
        {
            // Exceptions from creating the handler or from Initialize are swallowed, so the
            // instance can exist with some or all cached references null.
            try
            {
                _systemDeviceBrick = systemDeviceBrick;
                // The cast yields null when the brick is not a SystemDeviceBrick, and
                // DeviceNameDataHandler receives that null as given.
                _deviceNameDataHandler = new DeviceNameDataHandler(_systemDeviceBrick as SystemDeviceBrick);
                Initialize();

            }
            catch (Exception ex)
            {
                Debug.WriteLine("Exception - " + ex.Message);
            }
        }
        /// <summary>
        /// UpdateModifiedProperty of attribute.
        /// fix to reset modifiedCv property
        /// it was remaining true even after download when previously transferred value was different from download value.
        /// or when modifiedCV property is true and user revert the value back to initial value then also modifiedCV property is not updated.
        /// </summary>
        /// <param name="listOfParametersAfterAction"></param>
        public void UpdateModifiedCvPropertyOfAttribute(List<IAttribute> listOfParametersAfterAction, List<IAttribute> listofParametersBeforeAction)
        {
            try
            {
                // Acts only when the after-action list is empty but not null, and a before-action
                // list exists; any other combination leaves all properties untouched.
                if (listOfParametersAfterAction != null && listOfParametersAfterAction.Count == 0 &&
                    listofParametersBeforeAction != null)
                {
                    foreach (var initialAttribute in listofParametersBeforeAction)
                    {
                        // Only entries whose Id equals the Value attribute id are handled; other
                        // attributes in the list are skipped.
                        if (initialAttribute != null && initialAttribute.Id.Equals(ParameterAttributes.Value))
                        {
                            var extendedAttribute = initialAttribute as IExtendedAttribute;
                            if (extendedAttribute != null)
                            {
                                var modifiedCV = extendedAttribute.GetProperty("ModifiedCV");
                                if (modifiedCV != null)
                                {
                                    modifiedCV.ChangeFrom(this, false, true);
                                }

                                var modifiedFS =
                                    extendedAttribute.GetProperty("ModifiedFS");
                                var modifiedEx =
                                    extendedAttribute.GetProperty("ModifiedEx");
                                // ModifiedEx is recomputed from ModifiedFS and from ModifiedCV as
                                // read after its reset just above, and only when all three
                                // properties exist.
                                if (modifiedCV != null && modifiedEx != null && modifiedFS != null)
                                {
                                    modifiedEx.ChangeFrom(this, modifiedFS.AsBoolean() || modifiedCV.AsBoolean(), true);

                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("UpdateModifiedCvPropertyOfAttribute - " + ex.Message);
            }
        }


        /// <summary>
        /// With no array, the name is rebuilt from the eight RAM attributes PAN0 to PAN7, one
        /// ushort each, giving at most 16 characters. A missing attribute leaves 0 in its slot,
        /// which GetUintToString drops.
        /// </summary>
        public void UpdateDeviceNameToEnvModel(ushort[] nameArray = null  )
        {
            try
            {
                if (nameArray == null)
                {
                    nameArray = new ushort[8];
                    if (_pmBrick != null)
                    {
                        for (var charIndex = 0; charIndex < 8; charIndex++)
                        {
                            var deviceNameIndexAttribute =
                                _pmBrick.GetElement(
                                    @"MDL#DeviceParameters|CFG#RAM|PRM#PAN" +
                                    charIndex + @"|ATB#Value") as IAttribute;
                            if (deviceNameIndexAttribute != null)
                            {
                                // The unboxing cast needs the attribute's object to be a boxed
                                // ushort; any other type throws, and the catch below abandons the
                                // whole update.
                                nameArray[charIndex] = (ushort)deviceNameIndexAttribute.AsObject();
                            }
                        }
                    }
                }

                var name = GetUintToString(nameArray);
                UpdateDeviceName(name);
            }
            catch (Exception ex)
            {
                Debug.WriteLine("UpdateDeviceNameToEnvModel - " + ex.Message);
            }
        }

        /// <summary>
        /// Reset deviceName to default value as user modifications are discarded.
        /// </summary>
        public void ResetDeviceNameAsUserValueIsDiscarded()
        {
            try
            {
                // Writes the attribute's current string back into itself through ChangeFrom; a
                // missing environment model throws and ends in the catch.
                var deviceFromEnv = _environmentModel.GetElement("MDL#Environment|CFG#ProjectInformation|ATB#DeviceName") as IAttribute;
                if (deviceFromEnv != null)
                {
                    deviceFromEnv.ChangeFrom(this, deviceFromEnv.AsString(), true);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("ResetDeviceNameAsUserValueIsDiscarded "+ ex.Message);
            }
        }

        /// <summary>
        /// Skips the PAN lookup and hands the given name straight to the device name handler.
        /// </summary>
        public void UpdateDeviceNameToEnvModel(string deviceName)
        {
            try
            {
                UpdateDeviceName(deviceName);
            }
            catch (Exception ex)
            {
                Debug.WriteLine("UpdateDeviceNameToEnvModel - " + ex.Message);
            }
        }

        public bool IsBoardUsed(string boardType)
        {
            bool isOBPresent = false;

            try
            {
                // Only the OB1 board name in the current topology is examined.
                var ob1BoardPath =
                    _systemDeviceBrick?.ParametersManager?.GetAttribute(@"MDL#Topology|CFG#System_Current|CFG#Drive_Current|CFG#OB1_Current|PRM#OB1_Identification|ATB#OB1_Name");
                var ob1Name = ob1BoardPath?.AsString();
                // Matches by prefix with culture-sensitive StartsWith, so a name beginning with
                // boardType counts as present. An empty boardType matches any non-null name, and a
                // null name returns false.
                if (ob1Name != null && ob1Name.StartsWith(boardType))
                {
                    isOBPresent = true;
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("IsBoardUsed - " + ex.Message);
            }

            return isOBPresent;
        }

        /// <summary>
        /// IsApplyActionAllowed
        /// Checks if the drive is in Gating off mode before downloading parameters to drive
        /// </summary>
        /// <param name="modifiedParameters">Attribute modified</param>
        /// <param name="cultureInfo">Culture Info</param>
        /// <returns></returns>
        public bool IsApplyActionAllowed(List<IAttribute> modifiedParameters, CultureInfo cultureInfo)
        {
            // Defaults to allowed: outside gating-off mode every change is permitted without the
            // list being inspected.
            var isApplyActionAllowed = true;
            try
            {
                if (IsDriveInGatingOffMode())
                {
                    var isDECNeeded = false;
                    // A single attribute is enough to block the apply if its parent parameter path
                    // is in the Ethernet basic or advanced list, or if the port reports it as
                    // mutable. A null list throws, and the catch then returns false.
                    foreach (var modifiedParameter in modifiedParameters)
                    {
                        if (_atsOptimumParameterManagerPort != null &&
                                _atsOptimumParameterManagerPort != null &&
                                ((_atsOptimumParameterManagerPort?.GetEthernetBasicList != null &&
                                  _atsOptimumParameterManagerPort.GetEthernetBasicList
                                      .Contains(modifiedParameter.Parent.Path)) ||
                                 (_atsOptimumParameterManagerPort?.GetEthernetAdvanceList != null &&
                                  _atsOptimumParameterManagerPort.GetEthernetAdvanceList
                                      .Contains(modifiedParameter.Parent.Path))
                                  || _atsOptimumParameterManagerPort.IsMutableParameter(modifiedParameter)))
                        {
                            isDECNeeded = true;
                            break;
                        }
                    }

                    // The warning and the refusal go together: when no function manager exists,
                    // the method returns true even if a change matched.
                    if (_systemDeviceBrick?.functionManager != null && isDECNeeded)
                    {
                        if (cultureInfo != null)
                        {
                            // Setting Resources.Culture makes the title and the message below load
                            // in the caller's culture.
                            Resources.Culture = cultureInfo;
                        }

                        var config = new MsgConf(MsgIco.Warning, MsgStyle.Simple, MsgBt.OK,
                            Resources.LBL_APPLY_ACTION);
                        var messages = new List<string> { Resources.Message_ModificationNotAllowed };
                        _systemDeviceBrick.functionManager.DisplayMessageDialogBox(config, messages);
                        isApplyActionAllowed = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("IsApplyActionAllowed - " + ex.Message);
                // Any exception denies the apply.
                isApplyActionAllowed = false;
            }

            return isApplyActionAllowed;
        }

        /// <summary>
        /// Returns true if the parameter specified is diferent
        ///    than value stored for it in the parameter service
        /// </summary>
        /// <param name="attribute"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool IsDifferentFromFactoryValue(IAttribute attribute, string value)
        {
            var isValueChanged = false;
            try
            {
                // A null attribute, or a null or empty reference value, always reports unchanged.
                if (attribute != null && !string.IsNullOrEmpty(value))
                {
                    // Compares display strings with ordinal equality, so a displayed "1.0" against
                    // a value of "1" counts as a change.
                    isValueChanged = attribute.AsDisplayedValue() != value;
                }
            }
            catch (Exception exception)
            {
                Debug.WriteLine("IsDifferentFromFactoryValue - " + exception.Message);
                isValueChanged = false;
            }

            return isValueChanged;
        }

        /// <summary>
        /// IsOnline checks if the software is synchronized with drive
        /// </summary>
        /// <returns>true if application is online</returns>
        public bool IsOnline()
        {
            var isOnline = false;
            try
            {
                // Online only when the synchronization attribute reads exactly "YES", with case
                // mattering; a missing attribute means offline.
                if (_synchroModeAttr != null && _synchroModeAttr.AsString() == "YES")
                {
                    isOnline = true;
                }
            }
            catch (Exception exception)
            {
                Debug.WriteLine("IsOnline - " + exception.Message);
                isOnline = false;
            }

            return isOnline;
        }

        public bool SetAttributeProperty(IExtendedAttribute attribute, string propertyName)
        {
            var isValueUpdated = false;
            try
            {
                var propAttribute = attribute?.GetProperty(propertyName);
                if (propAttribute != null)
                {
                    // Copies the attribute's Modified flag into the named property and returns
                    // what ChangeFrom reports; a missing attribute or property returns false.
                    isValueUpdated = propAttribute.ChangeFrom(this, attribute.Modified, true);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("SetAttributeProperty - " + ex.Message);
            }

            return isValueUpdated;
        }

        /// <summary>
        /// Download Ethernet File to Drive
        /// </summary>
        /// <param name="bufferToDownload">Data to write</param>
        /// <param name="filePath">File to Download</param>
        /// <param name="isAdvanceBoard">IsAdvanceBoard</param>
        public void DownloadEthernetFile(byte[] bufferToDownload, string filePath, bool isAdvanceBoard)
        {
            var transferResult = false;
            try
            {
                // Open mode "w" asks the DownloadFile communication service to write the whole
                // buffer to filePath on the drive.
                var args = new FileTransferArgs
                {
                    FileOpenMode = "w",
                    FilePath = filePath,
                    OperationAborted = false,
                    DataToTransfer = bufferToDownload
                };
                var dataGetObject = _systemDeviceBrick?.ProtocolsManager?.ExecuteCommunicationService("DownloadFile", new object[] { args });
                // The reply must hold more than one element, and its first element's text is
                // parsed as a bool; anything unparseable counts as a failed transfer.
                if (dataGetObject != null && dataGetObject.Length > 1)
                {
                    bool.TryParse(dataGetObject[0].ToString(), out transferResult);
                }

                if (transferResult)
                {
                    // Looked up once here and cached for later downloads and for
                    // ResetDeviceConfigurationCounter.
                    if (_configStateParameter == null)
                    {
                        var model = _atsOptimumParameterManagerPort?.GetModel(ParameterModels.DeviceParameters);
                        if (model != null)
                        {
                            _configStateParameter =
                                model.GetConfiguration(ConfigurationNames.DeviceConfigStateManagement)
                                    ?.GetParameter(ParameterNames.DeviceConfigStatePrm) as
                                    DeviceConfigStateParameters;
                        }
                    }

                    if (_configStateParameter != null)
                    {
                        string signature;
                        using (var md5 = System.Security.Cryptography.MD5.Create())
                        {
                            // The signature is the MD5 hash of exactly the downloaded bytes, which
                            // BitConverter formats as uppercase hex pairs joined by dashes.
                            signature = BitConverter.ToString(md5.ComputeHash(bufferToDownload));
                        }
                        // The advanced-board flag chooses which of the two Ethernet signatures is
                        // recorded as a write.
                        if (isAdvanceBoard)
                        {
                            DeviceConfigStateCounterUtility.UpdateOptionEthernetSignature(_configStateParameter,
                                signature, DeviceConfigStateCounterUtility.StateOperation.Write);
                        }
                        else
                        {
                            DeviceConfigStateCounterUtility.UpdateEthernetSignature(_configStateParameter,
                                signature, DeviceConfigStateCounterUtility.StateOperation.Write);
                        }

                    }

                    // The device configuration counters record the download even when no
                    // configuration state parameter was found.
                    DeviceConfigStateCounterUtility.UpdateDeviceConfigCounters(
                        _systemDeviceBrick?.Kernel?.ElementsProvider?.GetElement(
                            _systemDeviceBrick?.Kernel?.DomainId + DeviceBrickPath) as DeviceBrick,
                        DeviceConfigStateCounterUtility.StateOperation.DownLoad);
                }
                else { 
                    //Something went wrong while downloading the ethernet file.
                    //Error Message => Transfer Interruption Danger Screen
                    this.DisplayModalDialogBox("TransferInterruptionDangerScreen", false, null);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("DownloadEthernetFile - " + ex.Message);
            }
        }
        #endregion

        public void ResetDeviceConfigurationCounter(IServiceOwner serviceOwner)
        {
            try
            {
                // Counters are reset only when the owner is a device brick with a protocols
                // manager, no protocol is active, and the project is not a saved one.
                var device = serviceOwner as IDeviceBrick;
                if (_atsOptimumParameterManagerPort != null &&
                    device?.ProtocolsManager != null &&
                    device.ProtocolsManager.GetActiveProtocol() == null &&
                    !_atsOptimumParameterManagerPort.IsSavedProject())
                {
                    if (_configStateParameter == null)
                    {
                        _configStateParameter = _atsOptimumParameterManagerPort.GetModel(ParameterModels.DeviceParameters)?.GetConfiguration(ConfigurationNames.DeviceConfigStateManagement)?.GetParameter(ParameterNames.DeviceConfigStatePrm) as
                               DeviceConfigStateParameters;
                    }

                    _configStateParameter?.ResetToDefaultValue();
                }
            }
            catch(Exception ex)
            {
                Debug.WriteLine("ResetDeviceConfigurationCounter - " + ex.Message);
            }
        }

        public void NotifyToFDTOnParameterChanged()
        {
            try
            {
                // Raises OnParameterChanged with a bare XML element as payload through the kernel
                // services manager; a missing kernel or manager skips the event silently.
                _systemDeviceBrick?.Kernel?.ServicesManager?.NotifyEvent(
                    "OnParameterChanged",
                    "<OnParameterChanged/>");
            }
            catch (Exception ex)
            {
                Debug.WriteLine("NotifyToFDTOnParameterChanged - " + ex.Message);
            }
        }

    }
}
