/*
 * Adapts the generic parameter manager services to this drive. Most conversions between raw,
 * displayed, edit and percentage forms go through a drive parameter port that is looked up in the
 * kernel's element provider. Unit labels are appended for display and stripped again on the way
 * back. Edits are converted to real values and then pass a safety check that can show a warning
 * dialog and veto the change. Cancel and apply work with a lazily created ActionRequestHandler:
 * OnBeforeApplyActionRequest snapshots the modified attributes and flags process parameters,
 * OnApplyActionRequest applies Ethernet and Profinet list changes itself and downloads encoder
 * files when online, and OnAfterApplyActionRequest reports the flag. The port, the safety messages
 * and the handler are cached in fields and shared by all these paths.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using GUIDeviceLibrary.SafetyPopup;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Attributes.Enum;
using ParametersManager.Valorizations.Attributes.Mixed;
using ParametersManager.Valorizations.Parameters;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Model;
using CommonParametersManager;
using DD.SysDev.Architecture;
using DD.SysDev;
using ParametersManager.Services;
using DD.FM.Architecture;
using GUILibraryInterfaces.DataObjects.Common;
using AtsOptimumSystemServices.ServiceHelper;
using AtsOptimumSystemServices.Properties;
using CommonParameterTemplates;
using ParametersManager.Architecture;
using ParametersManager.Descriptors.DataTypes;
using DD.FM;
using System.Linq;
using System.Text.RegularExpressions;
using AtsOptimumDtmConstants;

namespace AtsOptimumSystemServices.Common
{
    /// <summary>
    /// Class containing the functions to present the visible parameters and their values to the end-user.
    /// This class does embeds the following overloaded methods:
    /// a) Methods found in super class.
    /// </summary>
    public class AtsOptimumParameterManagerService : ParametersManagerServices
    {
        #region Constants

        /// <summary>
        /// Value of the inherited dtmMode that selects direct mode. In this mode cancel and apply
        /// skip ModifiedCV bookkeeping, and ModifiedPS is derived from a factory-value comparison
        /// instead.
        /// </summary>
        private const string DirectMode = "DIRECT_MODE"; 

        #endregion

        #region Class Members

        /// <summary>
        /// Created on first use by SafetyMessagesInstance and kept for the life of the service, so
        /// its dictionaries reflect the model as it was at that first call.
        /// </summary>
        private SafetyMessages safetyMessages;

        /// <summary>
        /// Null when the service owner is not a DeviceBrick. Cancel handling, the action request
        /// handler and the failure dialog in PerformDownloadOperation read it directly, so they
        /// expect the owner to be a DeviceBrick.
        /// </summary>
        private readonly DeviceBrick systemDeviceBrick;

        /// <summary>
        /// Cache for the drive's parameter port. Read it through AtsOptimumParameterManagerPort,
        /// which refreshes it when it is missing or released. SafetyMessagesInstance,
        /// ApplyChangesForEthernetDeviceParametersBasicList and the custom-parameter
        /// OnAttributeValueChanged read this field directly, so they see whatever was last cached.
        /// </summary>
        private IDtmParametersManagerPort atsOptimumParameterManagerPort;

        /// <summary>
        /// Created on first access through the ActionRequestHandler property and then reused. This
        /// keeps the state set before apply, the modified-attribute snapshot and the
        /// process-parameter flag, available during and after apply.
        /// </summary>
        private ActionRequestHandler actionRequestHandler;

        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// Constructor of the parameter manger services
        /// </summary>
        /// <param name="serviceOwner">Service owner</param>
        public AtsOptimumParameterManagerService(ArchitectureLayer.Services.IServiceOwner serviceOwner)
            : base(serviceOwner)
        {
            // The as cast leaves systemDeviceBrick null rather than throwing when the owner is
            // another kind of service owner.
            systemDeviceBrick = serviceOwner as DeviceBrick;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the ATS Optimum port.
        /// </summary>
        /// <value>The ATS Optimum port.</value>
        private IDtmParametersManagerPort AtsOptimumParameterManagerPort
        {
            get
            {
                // The port is looked up again only when a kernel exists and the cache is empty or
                // reports Released. Otherwise the cached value is returned as is, and it stays
                // null when the drive element is absent.
                if (kernel != null &&
                    (atsOptimumParameterManagerPort == null ||
                     (atsOptimumParameterManagerPort != null && atsOptimumParameterManagerPort.Released)))
                {
                    // The element path is built from the kernel's domain id, so the lookup finds
                    // the drive parameter model of this device's own domain.
                    string driveElementpath = kernel.DomainId + "#DEV#Drive#DeviceModule.CD.ParameterModel";
                    if (kernel.ElementsProvider.ContainsElement(driveElementpath))
                    {
                        // The brick's parameterManagerPort is cast with as, so a port of another
                        // type caches null and the next access tries again.
                        atsOptimumParameterManagerPort = kernel.ElementsProvider.GetElement<ParametersManagerBrick>(driveElementpath).parameterManagerPort as IDtmParametersManagerPort;
                    }
                }

                return atsOptimumParameterManagerPort;
            }

        }

        /// <summary>
        /// Gets an instance of Safety Messages
        /// </summary>
        private SafetyMessages SafetyMessagesInstance
        {
            get
            {
                // The instance is built once. When the cached port or its DeviceParameters model
                // is missing at that moment, FillSafetyDictionaries is skipped and is not called
                // again for this service.
                if (safetyMessages == null)
                {
                    safetyMessages = new SafetyMessages();
                    // This reads the cached field, not the property, so it relies on the port
                    // having been resolved by an earlier conversion call.
                    IModel model = atsOptimumParameterManagerPort?.GetModel("DeviceParameters");
                    if (model != null)
                    {
                        safetyMessages.FillSafetyDictionaries(model);
                    }
                }
                return safetyMessages;
            }
        }

        /// <summary>
        /// Gets the action request handler.
        /// </summary>
        private ActionRequestHandler ActionRequestHandler
        {
            get
            {
                if (actionRequestHandler == null)
                {
                    // The handler receives the owning device brick. It is created once and shared
                    // by cancel, before-apply, apply, after-apply and value-change handling.
                    actionRequestHandler = new ActionRequestHandler(systemDeviceBrick);
                }
                return actionRequestHandler;
            }
        }

        #endregion

        #region Overloaded methods found in super class

        #region Integration mode

        protected override string GetRawValueOfAttribute(ICustomParameter customParameter, string attributeId)
        {
            // Without a port no raw value can be read, so an empty string is returned instead of
            // null.
            if (AtsOptimumParameterManagerPort == null)
            {
                return string.Empty;
            }
            return AtsOptimumParameterManagerPort?.GetRawValueOfAttribute(customParameter, attributeId);
        }
        #endregion

        #region Display mode

        protected override string GetDisplayModeValueOfAttribute(IAttribute relatedAttribute)
        {
            // Starts from the base class's display string and lets the port convert it from real
            // to displayed form; with no port the result becomes null.
            string displayModeValue = base.GetDisplayModeValueOfAttribute(relatedAttribute);
            displayModeValue = AtsOptimumParameterManagerPort?.TransformRealValueToDisplayedValue(relatedAttribute, displayModeValue);
            // Units are appended only for these value-like attributes, so labels, ids and other
            // attributes are shown without a unit.
            if ((relatedAttribute.Id == "Value") || (relatedAttribute.Id == "DisplayedValue")
                || (relatedAttribute.Id == "DisplayedFactoryValue") ||
                (relatedAttribute.Id == "DisplayedMinValue") || (relatedAttribute.Id == "DisplayedMaxValue"))
            {
                // A mixed attribute gets a unit only while its current value parses as a whole
                // number; see CheckForUnitApplicability.
                if (CheckForUnitApplicability(relatedAttribute))
                {
                    DeviceParameter deviceParameter = relatedAttribute.Parent as DeviceParameter;
                    //Adding unit label if there is a unit label for parameter.
                    if ((deviceParameter != null) && (!string.IsNullOrEmpty(deviceParameter.UnitLabel)))
                    {
                        // Example: displayed value 50 with UnitLabel Hz becomes "50 Hz".
                        // GetRawValueFromDisplayModeValue strips the label again on the way back.
                        displayModeValue = displayModeValue + " " + deviceParameter.UnitLabel;
                    }
                }
            }
            return displayModeValue;
        }

        protected override  string GetDisplayModeValueOfAttribute(ICustomParameter customParameter, string attributeId)
        {
            // Custom parameters are not converted by the port here. The stored attribute value is
            // returned verbatim, or an empty string for a null parameter.
            if (customParameter == null)
            {
                return string.Empty;
            }

            return customParameter.GetAttributeValue(attributeId);
        }

        protected override string GetRawValueFromDisplayModeValue(IAttribute relatedAttribute, string displayModeValue)
        {
            // The input is kept unchanged when the parent is not a DeviceParameter or has no unit
            // label.
            string modifiedDisplayValue = displayModeValue;
            var parameter = relatedAttribute?.Parent as DeviceParameter;
            if (parameter != null)
            {
                if (!string.IsNullOrEmpty(parameter?.UnitLabel))
                {
                    // Removes every occurrence of the unit label but keeps the separating space,
                    // so "50 Hz" reaches the port as "50 ". The custom-parameter overload below
                    // also trims.
                    modifiedDisplayValue = displayModeValue?.Replace(parameter?.UnitLabel, string.Empty);
                }
            }

            // Null when no port is available.
            return AtsOptimumParameterManagerPort?.TransformDisplayedValueToRealValue(relatedAttribute, modifiedDisplayValue);
        }

        protected override string GetRawValueFromDisplayModeValue(ICustomParameter customParameter, string attributeId, string displayModeValue)
        {
            // Stays empty for anything that is not a DeviceParameter, so such custom parameters
            // yield an empty raw value.
            string realValue = string.Empty;
            var parameter = customParameter as DeviceParameter;
            if (parameter != null)
            {
                if (!string.IsNullOrEmpty(parameter.UnitLabel))
                {
                    displayModeValue = displayModeValue?.Replace(parameter.UnitLabel, string.Empty);
                }
                // Trimming after the unit is removed turns "50 Hz" into "50" before conversion.
                displayModeValue = displayModeValue?.Trim();
                // Null rather than empty when the port is unavailable.
                realValue = AtsOptimumParameterManagerPort?.TransformDisplayedValueToRealValue(parameter, attributeId, displayModeValue);
            }
            return realValue;
        }

        #endregion

        #region Edit mode

        protected override string GetRawValueFromEditModeValue(ICustomParameter deviceParameter, string attributeId, string editModeValue)
        {
            string realValue;
            // Custom-parameter edits have no base fallback: without a port the raw value is empty.
            if (AtsOptimumParameterManagerPort != null)
            {
                realValue = AtsOptimumParameterManagerPort.TransformDisplayedValueToRealValue(deviceParameter, attributeId, editModeValue);
            }
            else
            {
                realValue = string.Empty;
            }

            return realValue;
        }


        protected override string GetRawValueFromEditModeValue(IAttribute relatedAttribute, string editModeValue)
        {
            string realValue;
            if (AtsOptimumParameterManagerPort != null)
            {
                realValue = AtsOptimumParameterManagerPort.TransformDisplayedValueToRealValue(relatedAttribute, editModeValue);
            }
            else
            {
                // Attribute edits fall back to the base conversion when the port is missing,
                // unlike the custom-parameter overload above.
                realValue = base.GetRawValueFromEditModeValue(relatedAttribute, editModeValue);
            }
            return realValue;
        }

        #endregion

        #region Percentage

        protected override string GetPercentageModeValueOfAttribute(IAttribute relatedAttribute)
        {
            if (relatedAttribute == null)
            {
                return string.Empty;
            }
            // The port takes a parameter and an attribute id, so the attribute is split into its
            // parent and its Id. The parent is null if it is not an ICustomParameter, and the
            // result is null without a port.
            return AtsOptimumParameterManagerPort?.GetPercentageModeValueOfAttribute(relatedAttribute.Parent as ICustomParameter, relatedAttribute.Id);
        }

        protected override string GetPercentageModeValueOfAttribute(ICustomParameter parameter, string attributeId)
        {
            // Empty string when no port is available.
            if (AtsOptimumParameterManagerPort == null)
            {
                return string.Empty;
            }
            return AtsOptimumParameterManagerPort.GetPercentageModeValueOfAttribute(parameter, attributeId);
        }

        #endregion

        #region Action requests

        protected override bool OnCancelActionRequest()
        {
            // NotifyFDTEnabled is switched off while the resets below change attributes. It is
            // switched back on before the base cancel runs.
            systemDeviceBrick.NotifyFDTEnabled = false;

            // In direct mode no ModifiedCV bookkeeping is done on cancel.
            if (dtmMode != DirectMode)
            {
                // Cancel leaves nothing modified, so the list after it is empty and the ModifiedCV
                // property of each attribute modified now is reset.
                ActionRequestHandler.UpdateModifiedCvPropertyOfAttribute(new List<IAttribute>(),
                    GetListOfModifiedParameters());
            }

            //Reset device name if user has modified it and then canceled
            ActionRequestHandler.ResetDeviceNameAsUserValueIsDiscarded();
            systemDeviceBrick.NotifyFDTEnabled = true;
            return base.OnCancelActionRequest();
        }


        protected override bool OnAfterApplyActionRequest()
        {
            // The flag is set by OnBeforeApplyActionRequest, so this notification depends on that
            // call having run earlier in the same apply sequence.
            if (ActionRequestHandler.ProcessParametersHaveChanged)
            {
                ActionRequestHandler.NotifyToFDTOnParameterChanged();
            }

            return base.OnAfterApplyActionRequest();
        }

        protected override bool OnBeforeApplyActionRequest()
        {
            // Cleared first so that a flag from a previous apply does not carry into this one.
            ActionRequestHandler.ProcessParametersHaveChanged = false;
            // Snapshot of the attributes modified before apply. OnApplyActionRequest later
            // compares it with the list after apply to update ModifiedCV.
            ActionRequestHandler.ListOfModifiedAttributesBeforeAction = GetListOfModifiedParameters();
            foreach (var modifiedParameter in ActionRequestHandler.ListOfModifiedAttributesBeforeAction)
            {
                if (modifiedParameter.Parent?.Id != null)
                {
                    var path = modifiedParameter.Parent.Id;
                    Regex regex;
                    // The parameter-id pattern depends on the fitted board. With the EtherNet/IP -
                    // ModbusTCP board, ids such as P105 count as process parameters; otherwise ids
                    // such as P005 do. IsMatch searches anywhere in the id, so a longer id
                    // containing such a run also matches.
                    if (ActionRequestHandler.IsBoardUsed("EtherNet/IP - ModbusTCP"))
                    {
                       regex = new Regex("[P][1][0-9][0-9]");
                    }
                    else
                    {
                       regex = new Regex("[P][0][0-9][0-9]");
                    }

                    // A modified attribute counts as a process-parameter change in three cases:
                    // its parent id matches the pattern, its parent id is one of the named
                    // Ethernet or IO-scan ids, or its grandparent is one of the IO scanning
                    // configurations. The grandparent is read only when the earlier tests fail.
                    if (regex?.IsMatch(path) == true || path.Equals("EthernetProfilePath") || path.Equals("IoScanParameter") ||
                        path.Equals("AdvanceIoScanParameter") || modifiedParameter.Parent.Parent.Id.
                        Equals("IOScanningConfiguration") || modifiedParameter.Parent.Parent.Id.
                        Equals("IOScanningConfigurationEmb"))
                    {
                        // Marks the process-parameter attribute true and stops at the first hit,
                        // since one match is enough.
                        ActionRequestHandler?.ProcessParameterModAttr?.ChangeFrom(this, "true", true);
                        ActionRequestHandler.ProcessParametersHaveChanged = true;
                        break;
                    }
                }
            }

            // When nothing matched, the attribute is explicitly set to false so that a true from
            // an earlier edit does not remain.
            if (ActionRequestHandler?.ProcessParametersHaveChanged == false)
                ActionRequestHandler?.ProcessParameterModAttr?.ChangeFrom(this, "false", true);

            // Returns false only if the handler is missing. With an empty or null snapshot it
            // returns true without asking the base class; otherwise it returns the base result.
            // Example: zero modified attributes gives !(false), which is true.
            return ActionRequestHandler != null &&
                   (!(ActionRequestHandler.ListOfModifiedAttributesBeforeAction?.Count > 0) || base.OnBeforeApplyActionRequest());
        }

        protected override bool OnApplyActionRequest()
        {
            bool result = false;
            // IsApplyActionAllowed receives the modified attributes and the UI culture and can
            // block the whole apply. In that case nothing is written and false is returned.
            if (ActionRequestHandler != null && ActionRequestHandler.IsApplyActionAllowed(GetListOfModifiedParameters(), kernel.ServicesManager.GetUICulture()))
            {
                // These flags start true and turn false as soon as any attribute from the Ethernet
                // basic or advanced list is applied. False therefore means that list changed and
                // its file must be handled after the base apply.
                bool isBasicBoard = true;
                bool isAdvanceBoard = true;
                // Ensures the device name is pushed to the environment model only once per apply,
                // however many PAN attributes changed.
                bool caParameterPersisted = false;
                //Listing dirty attributes
                List<IAttribute> listOfModifiedAttributes = GetListOfModifiedParameters();
                GetListOfModifiedCustomParameters();
                foreach (var item in listOfModifiedAttributes)
                {
                    if (!caParameterPersisted && item.Parent.Id.Contains("PAN"))
                    {
                        ActionRequestHandler.UpdateDeviceNameToEnvModel();
                        caParameterPersisted = true;
                    }
                    // A changed SystemName passes its new value to the environment model each time
                    // one is seen.
                    if (item.Parent.Id.Contains("SystemName"))
                    {
                        ActionRequestHandler.UpdateDeviceNameToEnvModel(item.AsString());
                    }
                    // Ethernet basic-list attributes are matched by parent Path, applied one by
                    // one here, and then get their ModifiedCV property set.
                    if (AtsOptimumParameterManagerPort?.GetEthernetBasicList != null && AtsOptimumParameterManagerPort.GetEthernetBasicList.Contains(item.Parent.Path))
                    {
                        isBasicBoard = false;
                        item.ApplyChanges();
                        ActionRequestHandler.SetAttributeProperty(item
                                                                  as IExtendedAttribute,
                                                                  "ModifiedCV");
                    }
                    // Handles the device-parameter basic list, which is matched by parent Id
                    // instead of Path.
                    ApplyChangesForEthernetDeviceParametersBasicList(item, ActionRequestHandler);

                    // Only the list for the fitted board is applied: advanced Ethernet parameters
                    // for the EtherNet/IP - ModbusTCP board, Profinet parameters for Profinet.
                    // Neither list is touched for other boards.
                    if (ActionRequestHandler.IsBoardUsed("EtherNet/IP - ModbusTCP"))
                    {
                        if (AtsOptimumParameterManagerPort.GetEthernetAdvanceList != null && AtsOptimumParameterManagerPort.GetEthernetAdvanceList.Contains(item.Parent.Path))
                        {
                            isAdvanceBoard = false;
                            item.ApplyChanges();
                            ActionRequestHandler.SetAttributeProperty(item
                                                                      as IExtendedAttribute,
                                                                      "ModifiedCV");
                        }
                    }
                    else if (ActionRequestHandler.IsBoardUsed("Profinet"))
                    {
                        if (AtsOptimumParameterManagerPort.GetProfinetParametersList != null && AtsOptimumParameterManagerPort.GetProfinetParametersList.Contains(item.Parent.Path))
                        {
                            item.ApplyChanges();
                            ActionRequestHandler.SetAttributeProperty(item
                                                                      as IExtendedAttribute,
                                                                      "ModifiedCV");
                        }
                    }
                }

                // The remaining modified attributes are applied by the base class, and its result
                // is what this method returns.
                result = base.OnApplyActionRequest();



                // The EtherNetFileRelatedParameters configuration supplies the encoder file names
                // and paths used by PerformDownloadOperation.
                var modelConfig = AtsOptimumParameterManagerPort?.GetModel("DeviceParameters")?.GetConfiguration
                                  ("EtherNetFileRelatedParameters");

                // Files are downloaded only online and only for the lists that changed. When both
                // lists changed, both downloads run, basic first.
                if (ActionRequestHandler.IsOnline() && modelConfig != null)
                {
                    if (!isBasicBoard)
                    {
                        PerformDownloadOperation(modelConfig, ActionRequestHandler);
                    }

                    if (!isAdvanceBoard)
                    {
                        PerformDownloadOperation(modelConfig, ActionRequestHandler, true);
                    }
                }

                // Offline, a change to either Ethernet list resets the device configuration
                // counter instead of downloading.
                if (!ActionRequestHandler.IsOnline())
                {
                    if (!isBasicBoard || !isAdvanceBoard)
                    {
                        ActionRequestHandler.ResetDeviceConfigurationCounter(owner);
                    }
                }

                // Re-read after the base apply so that ModifiedCV can be updated from what is
                // still modified, compared with the snapshot taken before apply.
                List<IAttribute> listOfModifiedAttributesAfterApply = GetListOfModifiedParameters();
                if (dtmMode != DirectMode)
                {
                    ActionRequestHandler.UpdateModifiedCvPropertyOfAttribute(listOfModifiedAttributesAfterApply,
                        ActionRequestHandler.ListOfModifiedAttributesBeforeAction);
                }

            }

            return result;
        }

        #endregion

        #region Helpers methods

        /// <summary>
        /// Gets the safety dialog result.
        /// </summary>
        /// <param name="relatedAttribute">Related attribute</param>
        /// <param name="newValue">New value to be set</param>
        /// <returns>
        /// True if user chooses to go ahead with the change; 
        /// False if user chooses to cancel the transaction;
        /// </returns>
        private bool GetSafetyDialogResult(IAttribute relatedAttribute, string newValue)
        {
            // Defaults to true, so the change proceeds when the parameter has no safety entry, the
            // value is empty, or no matching value is found.
            bool result = true;
            if (relatedAttribute != null)
            {
                DeviceParameter parameterToCheckSafety = relatedAttribute.Parent as DeviceParameter;
                // Safety entries are keyed by parameter Id. WriteEditModeValueToAttribute passes
                // the value already converted to its real form.
                if ((parameterToCheckSafety != null) && (!(string.IsNullOrEmpty(newValue)))
                          && (SafetyMessagesInstance.SafetyParameters.ContainsKey(parameterToCheckSafety.Id)))
                {
                    SafetyMessages.SafetyParameter safetyParameterValueObj =
                        SafetyMessagesInstance.SafetyParameters[parameterToCheckSafety.Id];
                    if ((safetyParameterValueObj.ListOfSafetyParameterValue != null) &&
                        (safetyParameterValueObj.ListOfSafetyParameterValue.Count > 0))
                    {
                        SafetyMessages.SafetyParameterValue safetyParamValueObj = null;
                        // Enumerated attributes are matched by their code, so displayed text is
                        // first mapped to its code. For other attributes, or when no code is
                        // found, the value itself is compared.
                        string enumCode = GetEnumIdForDisplayValue(relatedAttribute, newValue);
                        if (string.IsNullOrEmpty(enumCode))
                        {
                            enumCode = newValue;
                        }
                        // The first entry whose ParameterValue equals the code is used. With no
                        // match, safetyParamValueObj stays null and the dialog is skipped.
                        foreach (var safetyParamValueObject in safetyParameterValueObj.ListOfSafetyParameterValue)
                        {
                            if (safetyParamValueObject.ParameterValue.Equals(enumCode))
                            {
                                safetyParamValueObj = safetyParamValueObject;
                                break;
                            }
                        }
                        result = LaunchAndGetSafetyWarningDialogResult(safetyParamValueObj, safetyParameterValueObj);
                    }
                }
            }
            return result;
        }

        private string GetEnumIdForDisplayValue(IAttribute valueAttribute, string newDisplayValue)
        {
            string enumId = string.Empty;
            var enumAttribute = valueAttribute as IEnumerableAttribute;
            if (enumAttribute != null)
            {
                enumId = enumAttribute.GetCodeValueFromDisplayedValue(newDisplayValue);
            }
            return enumId;
        }

        /// <summary>
        /// Checks for unit applicability.
        /// </summary>
        /// <param name="valueAttribute">The value attribute.</param>
        /// <returns></returns>
        private bool CheckForUnitApplicability(IAttribute valueAttribute)
        {
            long valueNumber;
            // True for every non-mixed attribute. A mixed attribute qualifies only when its
            // current string parses as a long: "120" gives true, while a non-numeric text gives
            // false.
            return !(valueAttribute is AbstractMixedAttribute) || long.TryParse(valueAttribute.AsString(), out valueNumber);
        }

        /// <summary>
        /// Launches the safety warning dialog and gets result of the dialog.
        /// </summary>
        /// <param name="safetyParamValueObj">Safety parameter value object.</param>
        /// <param name="safetyParameter">The safety parameter.</param>
        /// <returns>
        /// True if user chooses to go ahead with the change;
        /// False if user chooses to cancel the transaction;
        /// </returns>
        private bool LaunchAndGetSafetyWarningDialogResult(SafetyMessages.SafetyParameterValue safetyParamValueObj,
                                                           SafetyMessages.SafetyParameter safetyParameter)
        {
            bool result = true;
            // Without both objects no dialog is shown and the change is allowed.
            if (safetyParamValueObj != null && safetyParameter != null)
            {
                string statementOfAvoidance = safetyParamValueObj.StatementOfAvoidance;
                string statementOf_Hazard = safetyParamValueObj.StatementOfHazard;
                string statementOfconsequence = safetyParameter.Category.StatementOfConsequence;
                // The category type is mapped to the popup's eSafetyType by name through
                // Enum.Parse, which throws if no member of that name exists.
                SafetyParams safetyparamsToPopup = new SafetyParams((SafetyParams.eSafetyType)Enum.Parse(typeof(SafetyParams.eSafetyType), safetyParameter.Category.Type.ToString()), safetyParameter.Category.Title,
                                                    SafetyParams.ePopupButtonType.Continue, statementOf_Hazard, statementOfAvoidance, statementOfconsequence,
                                                    string.Empty);
                // The user-functions manager in the kernel's domain displays the dialog. Without a
                // kernel, or when the call returns nothing, the change is allowed.
                var functionManager = kernel?.ElementsProvider.GetElement<FunctionsManagerBrick>
                    (kernel.DomainId + "#FunctionModule#FunctionModule.DD.UserFunctions");
                object[] values = functionManager?.DisplayComplexDialogBoxNoBorder("SafetyWarningDialogId", new object[] { safetyparamsToPopup });
                if (values != null && values.Length > 0)
                {
                    // Only a boxed int 0 in the first returned slot counts as cancel; any other
                    // result keeps true.
                    if (values[0] is int && ((int)values[0]) == 0)
                    {
                        result = false;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the modified parameter info.
        /// </summary>
        /// <param name="modifiedData">Modified data</param>
        /// <returns></returns>
        private ModifiedParametersInfo GetModifiedParameterInfo(IAttribute modifiedData)
        {
            ModifiedParametersInfo modifiedParameterInfo = null;
            if (modifiedData != null)
            {
                // Only generic Parameter parents are described. Otherwise, or when the port is
                // missing, null is returned, and GetListOfModifiedParametersInfo adds that null to
                // its list.
                var modifiedParameterData = modifiedData.Parent as Parameter;
                if (modifiedParameterData != null && AtsOptimumParameterManagerPort != null)
                {
                    modifiedParameterInfo = new ModifiedParametersInfo();
                    var attribute = modifiedParameterData.GetAttribute("LongLabel");
                    // Generic parameters are identified by Id, whereas
                    // GetModifiedDeviceParameterInfo uses the Mnemo attribute.
                    modifiedParameterInfo.Code = modifiedParameterData.Id;
                    modifiedParameterInfo.LongLabel = attribute?.AsString();
                    modifiedParameterInfo.CurrentValue = modifiedData.AsDisplayedValue();
                    // The persisted value is taken in displayed form and then passed through the
                    // port, matching how current values are shown.
                    string persistedValue = AtsOptimumParameterManagerPort.
                        TransformRealValueToDisplayedValue(modifiedData, modifiedData.PersistedValueAsDisplayedValue());
                    string unit = modifiedParameterData.
                        GetAttribute("UnitLabel")?
                        .AsString();
                    // Example: persisted 10 with unit s gives "10 s". Without a UnitLabel
                    // attribute the result is "10 " with a trailing space.
                    modifiedParameterInfo.PersistedValue = persistedValue + " " + unit;
                }
            }
            return modifiedParameterInfo;
        }

        /// <summary>
        /// Gets the modified device parameter info.
        /// </summary>
        /// <param name="modifiedData">Modified data.</param>
        /// <returns></returns>
        private ModifiedParametersInfo GetModifiedDeviceParameterInfo(IAttribute modifiedData)
        {
            ModifiedParametersInfo modifiedDeviceParameterInfo = null;
            if (modifiedData != null)
            {
                // Device parameters take Code from the Mnemo attribute and the current value from
                // the parameter's DisplayedValue rather than from the attribute.
                DeviceParameter modifiedDeviceParameterData = modifiedData.Parent as DeviceParameter;
                if (modifiedDeviceParameterData != null && AtsOptimumParameterManagerPort != null)
                {
                    modifiedDeviceParameterInfo = new ModifiedParametersInfo();
                    var mnemo = modifiedDeviceParameterData.GetAttribute("Mnemo");
                    var longLabel = modifiedDeviceParameterData.GetAttribute("LongLabel");
                    modifiedDeviceParameterInfo.Code = mnemo?.AsString();
                    modifiedDeviceParameterInfo.LongLabel = longLabel?.AsString();
                    modifiedDeviceParameterInfo.CurrentValue = modifiedDeviceParameterData.DisplayedValue;
                    string persistedValue = AtsOptimumParameterManagerPort.
                        TransformRealValueToDisplayedValue(modifiedData, modifiedData.PersistedValueAsDisplayedValue());
                    // The unit comes from the UnitLabel property here, not from a UnitLabel
                    // attribute as it does for generic parameters.
                    modifiedDeviceParameterInfo.PersistedValue = persistedValue + " " + modifiedDeviceParameterData.UnitLabel;
                }
            }
            return modifiedDeviceParameterInfo;
        }

        private void ApplyChangesForEthernetDeviceParametersBasicList(IAttribute attribute, ActionRequestHandler atsOptimumActionRequestHandler)
        {
            // Reads the cached port field. Membership is tested with the parent's Id, whereas the
            // other Ethernet lists are tested with Path.
            if (atsOptimumParameterManagerPort.GetEthernetDeviceParametersBasicList != null && atsOptimumParameterManagerPort.GetEthernetDeviceParametersBasicList.Contains(attribute.Parent.Id))
            {
                attribute.ApplyChanges();
                // After applying, ModifiedCV is set to the attribute's own Modified state.
                var modifiedPropertyAttribute = (attribute as IExtendedAttribute)?.GetProperty("ModifiedCV");
                modifiedPropertyAttribute?.ChangeFrom(this, attribute.Modified, true);
                var parameter = attribute.Parent as IParameter;
                if (parameter != null)
                {
                    var processParameterAttribute = parameter.GetAttribute("ModifiedPS");
                    if (processParameterAttribute != null)
                    {
                        // In direct mode, ModifiedPS reflects whether the applied value differs
                        // from the factory value; in other modes it is cleared. In direct mode
                        // with no FactoryValue attribute, ModifiedPS is left untouched.
                        if (dtmMode == DirectMode)
                        {
                            var factoryValueAttribute = parameter.GetAttribute("FactoryValue");
                            if (factoryValueAttribute != null)
                            {
                                bool isDifferentFromFactoryValue = atsOptimumActionRequestHandler.IsDifferentFromFactoryValue(factoryValueAttribute, attribute.AsDisplayedValue());
                                processParameterAttribute.ChangeFrom(this, isDifferentFromFactoryValue, true);
                                return;
                            }
                        }
                        else
                        {
                            processParameterAttribute.ChangeFrom(this, false, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Performs the download operation AFTER APPLY action request for Ethernet parameters changes
        /// </summary>
        /// <param name="ethernetConfig">Ethernet Specific Configuration</param>
        /// <param name="atsOptimumActionRequestHandler">Action request handler</param>
        /// <param name="isAdvanceBoard">bool field for Advance and Basic Board parameters</param>
        private void PerformDownloadOperation(IConfiguration ethernetConfig, ActionRequestHandler atsOptimumActionRequestHandler, bool isAdvanceBoard = false)
        {
            object[] returnedValues = null;
            bool isEthernetEPromReady = false;
            if ((ethernetConfig != null) && (atsOptimumActionRequestHandler != null) && (atsOptimumActionRequestHandler.DtmDeviceBrick != null))
            {
                // The drive is asked, synchronously, for its ready status. When the service is
                // absent, returnedValues stays null, the flag stays false and the failure dialog
                // is shown.
                if (atsOptimumActionRequestHandler.DtmDeviceBrick.SynchronousServiceExists("WaitForEPromReadyStatus"))
                {
                    returnedValues = atsOptimumActionRequestHandler.DtmDeviceBrick.ExecuteSynchronousDeviceService("WaitForEPromReadyStatus", null);
                }

                if (returnedValues != null)
                {
                     if (returnedValues.Length > 0)
                    {
                        // Only a first value whose text parses as true counts as ready. A false,
                        // unparsable or missing value leads to the failure message.
                        bool.TryParse(returnedValues[0].ToString(), out isEthernetEPromReady);
                    }
                }
                if (isEthernetEPromReady)
                {
                    string filePath = null;
                    string encoderFileName = null;
                    byte[] fileContent = null;
                    // Basic and advanced boards differ only in which configuration parameters give
                    // the encoder file name and target path. Both read the file from the
                    // DeviceParameters model with version V1.
                    if (!isAdvanceBoard)
                    {
                        encoderFileName = ethernetConfig.GetParameter("BASIC_BOARD_EncoderFile_Name")?.GetAttribute("Value").AsString();
                        fileContent = AtsOptimumParameterManagerPort?.GetModel("DeviceParameters")
                            ?.GetFileContent(encoderFileName, "V1", string.Empty);
                        filePath = ethernetConfig.GetParameter("BASIC_BOARD_File_Path")?.GetAttribute("Value").AsString();
                    }
                    else
                    {
                        encoderFileName = ethernetConfig.GetParameter("ADV_BOARD_EncoderFile_Name")?.GetAttribute("Value").AsString();
                        fileContent = AtsOptimumParameterManagerPort?.GetModel("DeviceParameters")
                            ?.GetFileContent(encoderFileName, "V1", string.Empty);
                        filePath = ethernetConfig.GetParameter("ADV_BOARD_File_Path")?.GetAttribute("Value").AsString();
                    }
                    // Nothing is downloaded when the configuration has no path parameter.
                    // Otherwise the target is the configured path prefixed with Proc:/Mod.
                    if (filePath != null)
                    {
                        atsOptimumActionRequestHandler.DownloadEthernetFile(fileContent, "Proc:/Mod" + filePath, isAdvanceBoard);
                    }
                }
                else
                {
                    // When the drive is not ready, the user sees an apply-failed message. The base
                    // apply has already run by this point.
                    systemDeviceBrick.functionManager.DisplayMessageDialogBox(new MsgConf(MsgIco.MsgNone
                                                                                    , MsgStyle.MsgOk
                                                                                    , MsgBt.BtOk
                                                                                    , Resources.APPLY_FAILED_HEADER),
                                                                                    new List<string> { Resources.APPLY_FAILED_TEXT });
                }
            }
        }

        #endregion

        #endregion

        protected override string GetEditModeValueOfAttribute(IAttribute relatedAttribute)
        {
            // The base edit string is converted from real to displayed form by the port; the
            // result is null without a port.
            string editModeValue = base.GetEditModeValueOfAttribute(relatedAttribute);
            editModeValue = AtsOptimumParameterManagerPort?.TransformRealValueToDisplayedValue(relatedAttribute, editModeValue);
            return editModeValue;
        }

        protected override string GetEditModeValueOfAttribute(ICustomParameter deviceParameter, string attributeId)
        {
            // Custom parameters get their edit value straight from the port, or null when it is
            // missing.
            return AtsOptimumParameterManagerPort?.GetEditModeValueOfAttribute(deviceParameter, attributeId);
        }

        protected override string GetEditModeIncrementedValue(IAttribute relatedAttribute, string oldEditModeValue)
        {
            // Increment works on real values: the displayed value is converted to real, the base
            // class increments it, and the result is converted back. If the base returns null the
            // real value is reused; if there is no port the old value is returned unchanged.
            string newEditModeValue = oldEditModeValue;
            string realValue = AtsOptimumParameterManagerPort?.TransformDisplayedValueToRealValue(relatedAttribute, oldEditModeValue);
            if (realValue != null)
            {

                newEditModeValue = base.GetEditModeIncrementedValue(relatedAttribute, realValue) ?? realValue;
                newEditModeValue = AtsOptimumParameterManagerPort?.TransformRealValueToDisplayedValue(relatedAttribute, newEditModeValue);
            }
            return newEditModeValue;
        }

        protected override string GetEditModeDecrementedValue(IAttribute relatedAttribute, string oldEditModeValue)
        {
            // Mirror of GetEditModeIncrementedValue, using the base decrement.
            string newEditModeValue = oldEditModeValue;
            string realValue = AtsOptimumParameterManagerPort?.TransformDisplayedValueToRealValue(relatedAttribute, oldEditModeValue);
            if (realValue != null)
            {
                newEditModeValue = base.GetEditModeDecrementedValue(relatedAttribute, realValue) ?? realValue;
                newEditModeValue = AtsOptimumParameterManagerPort?.TransformRealValueToDisplayedValue(relatedAttribute, newEditModeValue);
            }
            return newEditModeValue;
        }

        protected override string GetDisplayModeValueFromRawValue(IAttribute relatedAttribute, string rawValue)
        {
            // Enumerated attributes are first turned into their displayed text through a temporary
            // attribute of the same data type, so the live attribute is not changed.
            var enumAttribute = relatedAttribute as IEnumerableAttribute;
            if (enumAttribute != null)
            {
                var dataTypeOfAttribute = enumAttribute.DataType as DataType;
                if (dataTypeOfAttribute != null)
                {
                    // The temporary attribute starts from the live value and the type's range. If
                    // setting rawValue fails below, the live value's text is what gets displayed.
                    var temporaryAttribute = dataTypeOfAttribute.InstantiateAttribute("temp", false,
                        relatedAttribute.AsString());
                    temporaryAttribute.UpdateRange(dataTypeOfAttribute.GetRange());
                    bool result;
                    double val;
                    // A numeric raw value is set as a code; anything else is treated as displayed
                    // text.
                    result = double.TryParse(rawValue, out val);
                    // Exceptions from either setter are swallowed, leaving the temporary attribute
                    // at its starting value.
                    try
                    {
                        if (result)
                            temporaryAttribute.ChangeFrom(this, rawValue, true);
                        else
                            temporaryAttribute.ChangeFromDisplayedString(this, rawValue, true);
                    }
                    catch (Exception)
                    {
                        // ignored
                    }

                    rawValue = temporaryAttribute.AsDisplayedValue();
                }
            }

            // The port converts the result, and a non-empty value gets the unit label appended as
            // in GetDisplayModeValueOfAttribute. Here, though, there is no applicability check for
            // mixed attributes.
            string displayValue = AtsOptimumParameterManagerPort?.TransformRealValueToDisplayedValue(relatedAttribute, rawValue);
            if (!string.IsNullOrEmpty(displayValue))
            {
                var deviceParameter = relatedAttribute.Parent as DeviceParameter;
                if ((deviceParameter != null) && (!string.IsNullOrEmpty(deviceParameter.UnitLabel)))
                {
                    displayValue = displayValue + " " + deviceParameter.UnitLabel;
                }
            }

            return displayValue;
        }

        protected override string GetEditModeValueFromRawValue(IAttribute relatedAttribute, string rawValue)
        {
            string editModeValue;
            if (AtsOptimumParameterManagerPort != null)
            {
                // Falls back to the base conversion only when the port is missing.
                editModeValue = AtsOptimumParameterManagerPort.TransformRealValueToDisplayedValue(relatedAttribute, rawValue);
            }
            else
            {
                editModeValue = base.GetEditModeValueFromRawValue(relatedAttribute, rawValue);
            }
            return editModeValue;
        }

        protected override bool IsValueInRangeOfAttribute(IAttribute relatedAttribute, string editModeValueToCheck)
        {
            bool inRange = false;
            // The edit text is converted to real before the range check. Without a port the
            // conversion yields null and the value is reported as out of range.
            editModeValueToCheck = AtsOptimumParameterManagerPort?.TransformDisplayedValueToRealValue(relatedAttribute, editModeValueToCheck);
            if (editModeValueToCheck != null)
            {
                inRange = base.IsValueInRangeOfAttribute(relatedAttribute, editModeValueToCheck);
            }
            return inRange;
        }

        protected override bool WriteEditModeValueToAttribute(object sender, IAttribute relatedAttribute, string newEditModeValue)
        {
            bool isSuccessWriteProcess = false;
            // Converted to real first, so both the safety check and the base write see the real
            // value.
            newEditModeValue = AtsOptimumParameterManagerPort?.
				TransformDisplayedValueToRealValue(relatedAttribute, newEditModeValue);
			// A cancelled safety dialog stops the write and returns false, as does a null
			// conversion.
			if (GetSafetyDialogResult(relatedAttribute, newEditModeValue))
			{
				if (newEditModeValue != null)
				{
					isSuccessWriteProcess = base.WriteEditModeValueToAttribute(sender, relatedAttribute, newEditModeValue);
				}
			}
			return isSuccessWriteProcess;
        }

        protected override void OnAttributeValueChanged(object sender, IAttribute relatedAttribute, bool persistedValueChanged)
        {
            if ((AtsOptimumParameterManagerPort != null) && (relatedAttribute != null))
            {
                // In direct mode, attributes from any of the four Ethernet and Profinet lists take
                // the persistence path below. Every other attribute only feeds the
                // process-parameter flag.
                if (dtmMode == DirectMode && ((AtsOptimumParameterManagerPort.GetEthernetBasicList != null &&
                     AtsOptimumParameterManagerPort.GetEthernetBasicList.Contains(relatedAttribute.Parent.Path)) ||
                    (AtsOptimumParameterManagerPort.GetEthernetDeviceParametersBasicList != null &&
                     AtsOptimumParameterManagerPort.GetEthernetDeviceParametersBasicList.Contains(
                         relatedAttribute.Parent.Path)) ||
                    (AtsOptimumParameterManagerPort.GetEthernetAdvanceList != null &&
                     AtsOptimumParameterManagerPort.GetEthernetAdvanceList.Contains(relatedAttribute.Parent.Path)) ||
                    (AtsOptimumParameterManagerPort.GetProfinetParametersList != null &&
                     AtsOptimumParameterManagerPort.GetProfinetParametersList.Contains(
                         relatedAttribute.Parent.Path))))
                {
                    IConfiguration isConfigurationParameterPersistableAttribute;
                    var parameter = relatedAttribute.Parent as IParameter;
                    // A persisted parameter is checked against its parent configuration. Otherwise
                    // the attribute's own parent is tried as a configuration, which gives null
                    // when that parent is a parameter.
                    if (parameter != null && parameter.Persisted)
                        isConfigurationParameterPersistableAttribute =
                            parameter.Parent as IConfiguration;
                    else
                        isConfigurationParameterPersistableAttribute =
                            relatedAttribute.Parent as IConfiguration;
                    {
                        // Only persistable attributes go further. A persisted-value change while
                        // notifications are delayed just records that one happened; a
                        // current-value change goes to ManageBlockedMode.
                        if (IsPersistable(relatedAttribute, isConfigurationParameterPersistableAttribute))
                        {
                            if (persistedValueChanged)
                            {
                                if (DelayNotificationsToContainer)
                                {
                                    valueChangedWhenNotificationDelayed = true;
                                }
                            }
                            else
                            {
                                ManageBlockedMode(relatedAttribute);
                            }
                        }
                    }
                }
                else if (ActionRequestHandler != null)
                {
                    // Uses the same board-dependent pattern as OnBeforeApplyActionRequest, but
                    // only changes to the Value attribute set the process-parameter flag, and this
                    // method does not clear it.
                    string path = relatedAttribute.Parent.Id;
                    Regex regex = null;
                    if (ActionRequestHandler.IsBoardUsed("EtherNet/IP - ModbusTCP"))
                    {
                        regex = new Regex("[P][1][0-9][0-9]");
                    }
                    else
                    {
                        regex = new Regex("[P][0][0-9][0-9]");
                    }

                    if (regex?.IsMatch(path ?? string.Empty) == true && relatedAttribute.Id == "Value")
                    {
                        ActionRequestHandler.ProcessParameterModAttr?.ChangeFrom(this, "true", true);
                    }
                }
            }
            // The base handler runs for every change, whichever branch was taken.
            base.OnAttributeValueChanged(sender, relatedAttribute, persistedValueChanged);
        }
        protected override void OnAttributeValueChanged(ICustomParameter customParameter, string attributeId)
        {

            // The base handler runs first, then the new value is copied to linked parameters.
            base.OnAttributeValueChanged(customParameter, attributeId);
            //Update linked parameter value

            var parameters = atsOptimumParameterManagerPort?.GetModel("DeviceParameters")?.GetLinkedParametersWithCustomAttribute();
            // No model or no links means there is nothing to propagate.
            if (parameters == null)
            {
                return;
            }

            // Each entry pairs a target parameter with pairs of attribute id and source parameter.
            // When the changed parameter and attribute match a pair, the target gets the same
            // attribute value; targets that are not DeviceParameters are skipped.
            foreach (var keyValuePair in parameters)
            {
                foreach (var keyValues in keyValuePair.Value)

                {
                    string attributeIdPersist = keyValues.Key;
                    Parameter deviceParameter = keyValues.Value;
                    if (customParameter.Id.Equals(deviceParameter.Id) &&
                        attributeId.Equals(attributeIdPersist))
                    {
                        var linkedDeviceParameter = keyValuePair.Key as DeviceParameter;
                        if (linkedDeviceParameter != null)
                        {
                            linkedDeviceParameter.SetAttributeValue(attributeId, customParameter.GetAttributeValue(attributeId));
                        }
                    }
                }
            }
        }

        public override object[] GetListOfModifiedParametersInfo()
        {
            // Attributes with these ids are left out of the modified-parameters summary.
            List<string> attributesForLogging = new List<string>
                {
                    "CustomProfile",
                    "100/101Generic",
                    "100/101ATS490",
                    "InputSize",
                    "OutputSize"
                };

            List<IAttribute> listOfModifiedAttributes = GetListOfModifiedParameters();

            List<ModifiedParametersInfo> listOfModifiedParameters = new List<ModifiedParametersInfo>();
            bool isModifiedParametersExists = false;
            // The flag becomes true whenever the list is non-null, even when it is empty or every
            // entry was filtered out.
            if (listOfModifiedAttributes != null)
            {
                foreach (IAttribute modifiedData in listOfModifiedAttributes)
                {
                    if (!attributesForLogging.Contains(modifiedData.Id))
                    {
                        IElement modifiedDataParent = modifiedData.Parent;
                        // DeviceParameter is tested first, so those parents use the
                        // device-specific description. Other Parameter parents use the generic
                        // one, and anything else is skipped.
                        if (modifiedDataParent is DeviceParameter)
                        {
                            listOfModifiedParameters.Add(GetModifiedDeviceParameterInfo(modifiedData));
                        }
                        else if (modifiedDataParent is Parameter)
                        {
                            listOfModifiedParameters.Add(GetModifiedParameterInfo(modifiedData));
                        }
                    }
                }
                isModifiedParametersExists = true;
            }

            // Callers receive a two-element array: the flag first, then the list of
            // ModifiedParametersInfo, which may hold nulls when no port is available.
            return new object[] { isModifiedParametersExists, listOfModifiedParameters };
        }
    }
}
