// Stand-in for the host framework's DTM parameters manager port and its device parameter template:
// the port converts a parameter's real value to the value shown (real value x the parameter's Scale)
// and back, and gives the lists of the drive parameter model (the Ethernet lists).
using System;
using System.Collections.Generic;
using System.Globalization;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;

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

    /// <summary>
    /// The port of the drive parameter model. The lists are the Value attributes of the parameters
    /// of CFG#ParameterLists named as the properties without "Get" (null when the model has none).
    /// </summary>
    public class DtmParametersManagerPort : ParametersManagerPort, IDtmParametersManagerPort
    {
        public DtmParametersManagerPort(ParametersManagerBrick brick) : base(brick)
        {
        }

        /// <summary>The stand-in host never unloads the drive module, so the port stays.</summary>
        public bool Released => false;

        public List<string> GetEthernetBasicList => List("EthernetBasicList");
        public List<string> GetEthernetAdvanceList => List("EthernetAdvanceList");
        public List<string> GetProfinetParametersList => List("ProfinetParametersList");
        public List<string> GetEthernetDeviceParametersBasicList => List("EthernetDeviceParametersBasicList");

        public string GetRawValueOfAttribute(ICustomParameter parameter, string attributeId) => parameter.GetAttributeValue(attributeId);

        public string TransformRealValueToDisplayedValue(IAttribute attribute, string value) => ValueScale.ToDisplayed(attribute, value);

        public string TransformDisplayedValueToRealValue(IAttribute attribute, string value) => ValueScale.ToReal(attribute, value);

        public string TransformDisplayedValueToRealValue(ICustomParameter parameter, string attributeId, string value) =>
            ValueScale.ToReal((parameter as IParameter)?.GetAttribute(attributeId), value);

        /// <summary>The stand-in model gives no value a percentage reference.</summary>
        public string GetPercentageModeValueOfAttribute(ICustomParameter parameter, string attributeId) => string.Empty;

        public string GetEditModeValueOfAttribute(ICustomParameter parameter, string attributeId) =>
            ValueScale.ToDisplayed((parameter as IParameter)?.GetAttribute(attributeId), parameter.GetAttributeValue(attributeId));

        /// <summary>A parameter is mutable when its Mutable attribute says so.</summary>
        public bool IsMutableParameter(IAttribute attribute) =>
            (attribute?.Parent as IParameter)?.GetAttribute("Mutable")?.AsBoolean() == true;

        /// <summary>The stand-in host opens no project file, so no project is a saved one.</summary>
        public bool IsSavedProject() => false;

        private List<string> List(string name) =>
            GetAttribute("MDL#" + ParameterModels.DeviceParameters + "|CFG#ParameterLists|PRM#" + name + "|ATB#Value")?.AsObject() as List<string>;
    }

    /// <summary>The Scale attribute of a parameter applies to its Value: displayed value = real value x Scale.</summary>
    internal static class ValueScale
    {
        public static string ToDisplayed(IAttribute attribute, string real) =>
            Convert(attribute, real, (value, scale) => (value * scale).ToString(CultureInfo.InvariantCulture));

        /// <summary>The real value without trailing zeros, so that an integer attribute takes it.</summary>
        public static string ToReal(IAttribute attribute, string displayed) =>
            Convert(attribute, displayed, (value, scale) => (value / scale).ToString("G29", CultureInfo.InvariantCulture));

        private static string Convert(IAttribute attribute, string value, Func<decimal, decimal, string> convert)
        {
            var scaleText = attribute?.Id == "Value" ? (attribute.Parent as IParameter)?.GetAttribute("Scale")?.AsString() : null;
            if (!decimal.TryParse(scaleText, NumberStyles.Float, CultureInfo.InvariantCulture, out var scale) ||
                !decimal.TryParse(value?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
            {
                return value;
            }
            return convert(number, scale);
        }
    }
}

namespace CommonParameterTemplates
{
    using CommonParametersManager;

    /// <summary>A drive parameter: its Value, UnitLabel, Scale, Mnemo and LongLabel attributes.</summary>
    public class DeviceParameter : Parameter, ICustomParameter
    {
        public DeviceParameter(string id) : base(id)
        {
        }

        public string UnitLabel => GetAttribute("UnitLabel")?.AsString();

        /// <summary>The value as shown, scaled, without the unit.</summary>
        public string DisplayedValue
        {
            get
            {
                var value = GetAttribute("Value");
                return value == null ? null : ValueScale.ToDisplayed(value, value.AsDisplayedValue());
            }
        }

        public string GetAttributeValue(string attributeId) => GetAttribute(attributeId)?.AsString();

        public void SetAttributeValue(string attributeId, string value) => GetAttribute(attributeId)?.ChangeFrom(this, value, true);
    }
}
