// Stand-in for the host framework's device configuration counters: the state of the drive's
// configuration (the signatures of the Ethernet files sent and the counts of writes and downloads)
// kept in the drive parameter model, CFG#DeviceConfigStateManagement|PRM#DeviceConfigState. The
// state is kept at once: it never waits for an apply as a user's change does.
using System;
using System.Linq;
using DD.SysDev.Architecture;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Parameters;

namespace CommonDtmShared.DeviceConfigurationCountersImpl
{
    /// <summary>The attributes EthernetSignature, OptionEthernetSignature, WriteCounter and DownloadCounter.</summary>
    public class DeviceConfigStateParameters : Parameter
    {
        public DeviceConfigStateParameters(string id) : base(id)
        {
        }

        /// <summary>No signature and no count.</summary>
        public void ResetToDefaultValue()
        {
            foreach (var attribute in Children.OfType<ValueAttribute>())
            {
                Keep(attribute, attribute.ValueType == typeof(string) ? string.Empty : Activator.CreateInstance(attribute.ValueType));
            }
        }

        /// <summary>Counts one operation: Write in WriteCounter, DownLoad in DownloadCounter.</summary>
        internal void Count(DeviceConfigStateCounterUtility.StateOperation operation)
        {
            var counter = GetAttribute(operation == DeviceConfigStateCounterUtility.StateOperation.Write ? "WriteCounter" : "DownloadCounter");
            if (counter != null)
            {
                Keep(counter, Convert.ToInt32(counter.AsObject()) + 1);
            }
        }

        internal void Keep(IAttribute attribute, object value)
        {
            attribute.ChangeFrom(this, value, true);
            attribute.ApplyChanges();
        }
    }

    public static class DeviceConfigStateCounterUtility
    {
        public enum StateOperation
        {
            Write,
            DownLoad
        }

        /// <summary>Records the signature of the embedded Ethernet file and counts the operation.</summary>
        public static void UpdateEthernetSignature(DeviceConfigStateParameters parameters, string signature, StateOperation operation) =>
            UpdateSignature(parameters, "EthernetSignature", signature, operation);

        /// <summary>Records the signature of the option board's Ethernet file and counts the operation.</summary>
        public static void UpdateOptionEthernetSignature(DeviceConfigStateParameters parameters, string signature, StateOperation operation) =>
            UpdateSignature(parameters, "OptionEthernetSignature", signature, operation);

        /// <summary>Counts the operation in the configuration state of the device's parameter model.</summary>
        public static void UpdateDeviceConfigCounters(DeviceBrick device, StateOperation operation) =>
            (device?.ParametersManager?.GetElement("MDL#" + ParameterModels.DeviceParameters + "|CFG#" + ConfigurationNames.DeviceConfigStateManagement +
                                                   "|PRM#" + ParameterNames.DeviceConfigStatePrm) as DeviceConfigStateParameters)?.Count(operation);

        private static void UpdateSignature(DeviceConfigStateParameters parameters, string attributeId, string signature, StateOperation operation)
        {
            parameters.Keep(parameters.GetAttribute(attributeId), signature);
            parameters.Count(operation);
        }
    }
}
