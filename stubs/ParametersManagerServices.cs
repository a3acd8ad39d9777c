// Stand-in for the host framework's parameters manager services: the entry points the host calls to
// show and edit the drive parameters (display, edit, increment, decrement, write, apply, cancel, the
// list of modified parameters), each calling the hooks the plug-in overrides, and the item of that list.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ArchitectureLayer.Services;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Parameters;

namespace ParametersManager.Services
{
    /// <summary>
    /// The parameters manager services of the drive parameter model. Execute runs the host's steps in
    /// order, each a word and its arguments, and returns one result a step:
    /// <c>display PATH</c>, <c>edit PATH</c>, <c>increment PATH VALUE</c>, <c>decrement PATH VALUE</c>,
    /// <c>write PATH VALUE</c> (false when refused), <c>apply</c>, <c>cancel</c>, <c>modified</c> and
    /// <c>mode MODE</c> (the host's mode, DIRECT_MODE or another). PATH is an attribute of the drive
    /// parameter model, such as MDL#DeviceParameters|CFG#RAM|PRM#P010|ATB#Value.
    /// </summary>
    public abstract class ParametersManagerServices : Service
    {
        private const string DriveParameterModel = "#DEV#Drive#DeviceModule.CD.ParameterModel";

        protected string dtmMode = string.Empty;
        protected bool valueChangedWhenNotificationDelayed;

        protected ParametersManagerServices(IServiceOwner serviceOwner) : base("ParametersManagerServices", serviceOwner)
        {
        }

        /// <summary>The stand-in host passes every notification on at once.</summary>
        protected bool DelayNotificationsToContainer => false;

        private ParametersManagerBrick DriveParameters =>
            kernel.ElementsProvider.GetElement<ParametersManagerBrick>(kernel.DomainId + DriveParameterModel);

        public override object[] Execute(params object[] arguments)
        {
            var steps = new Queue<string>(arguments.Select(a => Convert.ToString(a, CultureInfo.InvariantCulture)));
            var results = new List<object>();
            while (steps.Count > 0)
            {
                var step = steps.Dequeue();
                switch (step)
                {
                    case "display":
                        results.Add(GetDisplayModeValueOfAttribute(Attribute(steps.Dequeue())));
                        break;
                    case "edit":
                        results.Add(GetEditModeValueOfAttribute(Attribute(steps.Dequeue())));
                        break;
                    case "increment":
                        results.Add(GetEditModeIncrementedValue(Attribute(steps.Dequeue()), steps.Dequeue()));
                        break;
                    case "decrement":
                        results.Add(GetEditModeDecrementedValue(Attribute(steps.Dequeue()), steps.Dequeue()));
                        break;
                    case "write":
                        results.Add(Write(Attribute(steps.Dequeue()), steps.Dequeue()));
                        break;
                    case "apply":
                        results.Add(OnBeforeApplyActionRequest() && OnApplyActionRequest() && OnAfterApplyActionRequest());
                        break;
                    case "cancel":
                        results.Add(OnCancelActionRequest());
                        break;
                    case "modified":
                        results.Add(GetListOfModifiedParametersInfo());
                        break;
                    case "mode":
                        dtmMode = steps.Dequeue();
                        results.Add(dtmMode);
                        break;
                    default:
                        throw new ArgumentException("Unknown step " + step);
                }
            }
            return results.ToArray();
        }

        /// <summary>The attributes of the drive parameter model whose value differs from the persisted one.</summary>
        protected List<IAttribute> GetListOfModifiedParameters() =>
            DriveParameters.Models.SelectMany(m => m.AllAttributes()).Where(a => a.Kind == "ATB" && a.Modified).Cast<IAttribute>().ToList();

        protected List<ICustomParameter> GetListOfModifiedCustomParameters() =>
            GetListOfModifiedParameters().Select(a => a.Parent).OfType<ICustomParameter>().Distinct().ToList();

        /// <summary>An attribute is persisted with its configuration unless its parameter is not persisted.</summary>
        protected bool IsPersistable(IAttribute attribute, IConfiguration configuration) =>
            configuration != null && (attribute.Parent as IParameter)?.Persisted != false;

        /// <summary>The stand-in host blocks no edits.</summary>
        protected void ManageBlockedMode(IAttribute attribute)
        {
        }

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

        /// <summary>The value one step up, at most the maximum; null when the value is not a number.</summary>
        protected virtual string GetEditModeIncrementedValue(IAttribute attribute, string value) => Step(attribute, value, 1);

        /// <summary>The value one step down, at least the minimum; null when the value is not a number.</summary>
        protected virtual string GetEditModeDecrementedValue(IAttribute attribute, string value) => Step(attribute, value, -1);

        protected virtual string GetEditModeValueFromRawValue(IAttribute attribute, string value) => value;
        protected virtual string GetDisplayModeValueFromRawValue(IAttribute attribute, string value) => value;

        /// <summary>
        /// An enumeration takes one of its codes or labels; a number lies within the minimum and maximum
        /// and fits the attribute's type; a word fits only an attribute that holds text.
        /// </summary>
        protected virtual bool IsValueInRangeOfAttribute(IAttribute attribute, string value)
        {
            var range = attribute.Range;
            if (range != null && range.Labels.Count > 0)
            {
                return range.Labels.ContainsKey(value) || range.Labels.ContainsValue(value);
            }
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
            {
                return (attribute as ValueAttribute)?.ValueType == typeof(string);
            }
            return (range == null || ((range.Min == null || number >= range.Min) && (range.Max == null || number <= range.Max)))
                && Storable(attribute, value);
        }

        /// <summary>Whether the attribute's type holds the value, as the conversion on writing needs.</summary>
        private static bool Storable(IAttribute attribute, string value)
        {
            var type = (attribute as ValueAttribute)?.ValueType;
            try
            {
                return type == null || !type.IsPrimitive || Convert.ChangeType(value, type, CultureInfo.InvariantCulture) != null;
            }
            catch (Exception exception) when (exception is FormatException || exception is OverflowException)
            {
                return false;
            }
        }

        /// <summary>An enumeration takes a code or a label.</summary>
        protected virtual bool WriteEditModeValueToAttribute(object sender, IAttribute attribute, string value) =>
            attribute.ChangeFromDisplayedString(sender, value, true);

        protected virtual void OnAttributeValueChanged(object sender, IAttribute attribute, bool persistedValueChanged)
        {
        }

        protected virtual void OnAttributeValueChanged(ICustomParameter parameter, string attributeId)
        {
        }

        /// <summary>Discards the changes: every modified attribute takes its persisted value again.</summary>
        protected virtual bool OnCancelActionRequest()
        {
            GetListOfModifiedParameters().ForEach(attribute => attribute.CancelChanges());
            return true;
        }

        protected virtual bool OnAfterApplyActionRequest() => true;

        protected virtual bool OnBeforeApplyActionRequest() => true;

        /// <summary>Persists every modified attribute.</summary>
        protected virtual bool OnApplyActionRequest()
        {
            GetListOfModifiedParameters().ForEach(attribute => attribute.ApplyChanges());
            return true;
        }

        public virtual object[] GetListOfModifiedParametersInfo() => new object[0];

        /// <summary>A value out of range is refused; a written change is reported to OnAttributeValueChanged.</summary>
        private bool Write(IAttribute attribute, string value)
        {
            if (!IsValueInRangeOfAttribute(attribute, value) || !WriteEditModeValueToAttribute(this, attribute, value))
            {
                return false;
            }
            OnAttributeValueChanged(this, attribute, false);
            return true;
        }

        private IAttribute Attribute(string path) =>
            DriveParameters.parameterManagerPort.GetAttribute(path) ?? throw new ArgumentException("No attribute " + path);

        private static string Step(IAttribute attribute, string value, int direction)
        {
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
            {
                return null;
            }
            var range = attribute.Range;
            var stepped = number + direction * (range?.Step ?? 1);
            if (range?.Max != null)
            {
                stepped = Math.Min(stepped, range.Max.Value);
            }
            if (range?.Min != null)
            {
                stepped = Math.Max(stepped, range.Min.Value);
            }
            return stepped.ToString(CultureInfo.InvariantCulture);
        }
    }
}

namespace GUILibraryInterfaces.DataObjects.Common
{
    /// <summary>A line of the host's list of modified parameters.</summary>
    public class ModifiedParametersInfo
    {
        public string Code { get; set; }
        public string LongLabel { get; set; }
        public string CurrentValue { get; set; }
        public string PersistedValue { get; set; }

        public override string ToString() => Code + " (" + LongLabel + "): " + PersistedValue + " -> " + CurrentValue;
    }
}
