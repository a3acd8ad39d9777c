// Stand-in for the host framework's parameters manager services (skeleton; see issue 7).
using System;
using System.Collections.Generic;
using ArchitectureLayer.Services;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;

namespace ParametersManager.Services
{
    public abstract class ParametersManagerServices : Service
    {
        protected string dtmMode = string.Empty;
        protected bool valueChangedWhenNotificationDelayed;

        protected ParametersManagerServices(IServiceOwner serviceOwner) : base("ParametersManagerServices", serviceOwner)
        {
        }

        protected bool DelayNotificationsToContainer { get; set; }

        protected List<IAttribute> GetListOfModifiedParameters() => new List<IAttribute>();
        protected List<ICustomParameter> GetListOfModifiedCustomParameters() => new List<ICustomParameter>();
        protected bool IsPersistable(IAttribute attribute, IConfiguration configuration) => true;
        protected void ManageBlockedMode(IAttribute attribute) { }

        protected virtual string GetDisplayModeValueOfAttribute(IAttribute attribute) => attribute.AsDisplayedValue();
        protected virtual string GetDisplayModeValueOfAttribute(ICustomParameter parameter, string attributeId) => parameter.GetAttributeValue(attributeId);
        protected virtual string GetRawValueOfAttribute(ICustomParameter parameter, string attributeId) => parameter.GetAttributeValue(attributeId);
        protected virtual string GetRawValueFromDisplayModeValue(IAttribute attribute, string value) => value;
        protected virtual string GetRawValueFromDisplayModeValue(ICustomParameter parameter, string attributeId, string value) => value;
        protected virtual string GetRawValueFromEditModeValue(IAttribute attribute, string value) => value;
        protected virtual string GetRawValueFromEditModeValue(ICustomParameter parameter, string attributeId, string value) => value;
        protected virtual string GetPercentageModeValueOfAttribute(IAttribute attribute) => string.Empty;
        protected virtual string GetPercentageModeValueOfAttribute(ICustomParameter parameter, string attributeId) => string.Empty;
        protected virtual string GetEditModeValueOfAttribute(IAttribute attribute) => attribute.AsString();
        protected virtual string GetEditModeValueOfAttribute(ICustomParameter parameter, string attributeId) => parameter.GetAttributeValue(attributeId);
        protected virtual string GetEditModeIncrementedValue(IAttribute attribute, string value) => value;
        protected virtual string GetEditModeDecrementedValue(IAttribute attribute, string value) => value;
        protected virtual string GetEditModeValueFromRawValue(IAttribute attribute, string value) => value;
        protected virtual string GetDisplayModeValueFromRawValue(IAttribute attribute, string value) => value;
        protected virtual bool IsValueInRangeOfAttribute(IAttribute attribute, string value) => true;
        protected virtual bool WriteEditModeValueToAttribute(object sender, IAttribute attribute, string value) => attribute.ChangeFrom(sender, value, true);
        protected virtual void OnAttributeValueChanged(object sender, IAttribute attribute, bool persistedValueChanged) { }
        protected virtual void OnAttributeValueChanged(ICustomParameter parameter, string attributeId) { }
        protected virtual bool OnCancelActionRequest() => true;
        protected virtual bool OnAfterApplyActionRequest() => true;
        protected virtual bool OnBeforeApplyActionRequest() => true;
        protected virtual bool OnApplyActionRequest() => true;
        public virtual object[] GetListOfModifiedParametersInfo() => new object[0];

        public override object[] Execute(params object[] arguments) => new object[0];
    }
}

namespace CommonParametersManager
{
    public interface IDtmParametersManagerPort : IParametersManagerPort
    {
        bool Released { get; }
        IModel GetModel(string modelName);
        string GetRawValueOfAttribute(ICustomParameter parameter, string attributeId);
        string TransformRealValueToDisplayedValue(IAttribute attribute, string value);
        string TransformDisplayedValueToRealValue(IAttribute attribute, string value);
        string TransformDisplayedValueToRealValue(ICustomParameter parameter, string attributeId, string value);
        string GetPercentageModeValueOfAttribute(ICustomParameter parameter, string attributeId);
        string GetEditModeValueOfAttribute(ICustomParameter parameter, string attributeId);
        List<string> GetEthernetBasicList { get; }
        List<string> GetEthernetAdvanceList { get; }
        List<string> GetProfinetParametersList { get; }
        List<string> GetEthernetDeviceParametersBasicList { get; }
        bool IsMutableParameter(IAttribute attribute);
        bool IsSavedProject();
    }

    public class DtmParametersManagerPort : ParametersManagerPort, IDtmParametersManagerPort
    {
        public DtmParametersManagerPort(ParametersManagerBrick brick) : base(brick)
        {
        }

        public bool Released => false;
        public string GetRawValueOfAttribute(ICustomParameter parameter, string attributeId) => parameter.GetAttributeValue(attributeId);
        public string TransformRealValueToDisplayedValue(IAttribute attribute, string value) => value;
        public string TransformDisplayedValueToRealValue(IAttribute attribute, string value) => value;
        public string TransformDisplayedValueToRealValue(ICustomParameter parameter, string attributeId, string value) => value;
        public string GetPercentageModeValueOfAttribute(ICustomParameter parameter, string attributeId) => string.Empty;
        public string GetEditModeValueOfAttribute(ICustomParameter parameter, string attributeId) => parameter.GetAttributeValue(attributeId);
        public List<string> GetEthernetBasicList => new List<string>();
        public List<string> GetEthernetAdvanceList => new List<string>();
        public List<string> GetProfinetParametersList => new List<string>();
        public List<string> GetEthernetDeviceParametersBasicList => new List<string>();
        public bool IsMutableParameter(IAttribute attribute) => false;
        public bool IsSavedProject() => false;
    }
}

namespace CommonParameterTemplates
{
    public class DeviceParameter : Parameter, ICustomParameter
    {
        public DeviceParameter(string id) : base(id)
        {
        }

        public string UnitLabel => GetAttribute("UnitLabel")?.AsString();
        public string DisplayedValue => GetAttribute("Value")?.AsDisplayedValue();
        public string GetAttributeValue(string attributeId) => GetAttribute(attributeId)?.AsString();
        public void SetAttributeValue(string attributeId, string value) => GetAttribute(attributeId)?.ChangeFrom(this, value, true);
    }
}

namespace GUIDeviceLibrary.SafetyPopup
{
    public class SafetyMessages
    {
        public enum CategoryType
        {
            DANGER,
            WARNING,
            CAUTION,
            NOTICE
        }

        public class SafetyCategory
        {
            public string StatementOfConsequence { get; set; }
            public string Title { get; set; }
            public CategoryType Type { get; set; }
        }

        public class SafetyParameterValue
        {
            public string ParameterValue { get; set; }
            public string StatementOfAvoidance { get; set; }
            public string StatementOfHazard { get; set; }
        }

        public class SafetyParameter
        {
            public List<SafetyParameterValue> ListOfSafetyParameterValue { get; } = new List<SafetyParameterValue>();
            public SafetyCategory Category { get; set; }
        }

        public Dictionary<string, SafetyParameter> SafetyParameters { get; } = new Dictionary<string, SafetyParameter>();

        public void FillSafetyDictionaries(IModel model)
        {
        }
    }
}

namespace GUILibraryInterfaces.DataObjects.Common
{
    public class ModifiedParametersInfo
    {
        public string Code { get; set; }
        public string LongLabel { get; set; }
        public string CurrentValue { get; set; }
        public string PersistedValue { get; set; }
    }
}

namespace CommonDtmShared.DeviceConfigurationCountersImpl
{
    using DD.SysDev.Architecture;

    public class DeviceConfigStateParameters : Parameter
    {
        public DeviceConfigStateParameters(string id) : base(id)
        {
        }

        public void ResetToDefaultValue()
        {
        }
    }

    public static class DeviceConfigStateCounterUtility
    {
        public enum StateOperation
        {
            Write,
            DownLoad
        }

        public static void UpdateEthernetSignature(DeviceConfigStateParameters parameters, string signature, StateOperation operation) { }
        public static void UpdateOptionEthernetSignature(DeviceConfigStateParameters parameters, string signature, StateOperation operation) { }
        public static void UpdateDeviceConfigCounters(DeviceBrick device, StateOperation operation) { }
    }
}
