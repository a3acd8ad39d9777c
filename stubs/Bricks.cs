// Stand-in for the host framework's device bricks: the system device brick that owns the plug-in's
// services, and the drive brick (the host's drive module, not rebuilt) that answers the device
// services the plug-in calls from the stand-in drive and the drive parameter model.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using DD.FM.Architecture;
using DD.ProtMgr.Architecture;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;

namespace DD.SysDev.Architecture
{
    public interface IDeviceBrick : IServiceOwner, IArchitectureElement
    {
        IParametersManagerPort ParametersManager { get; }
        IProtocolsManagerPort ProtocolsManager { get; }
        IDeviceBrick ParentDevice { get; }
        IDictionary<string, IDeviceBrick> SubDevices { get; }
        bool SynchronousServiceExists(string serviceId);
        bool InitSynchronousDeviceService(string serviceId, params object[] arguments);
        object[] ExecuteSynchronousDeviceService(string serviceId, params object[] arguments);
        void EndSynchronousDeviceService(string serviceId, params object[] arguments);
    }

    public class DeviceBrick : IDeviceBrick
    {
        private readonly Dictionary<string, Func<object[], object[]>> _deviceServices = new Dictionary<string, Func<object[], object[]>>();

        public DeviceBrick(Kernel kernel, IParametersManagerPort parametersManager, IProtocolsManagerPort protocolsManager)
        {
            Kernel = kernel;
            ParametersManager = parametersManager;
            ProtocolsManager = protocolsManager;
        }

        public Kernel Kernel { get; }
        public IParametersManagerPort ParametersManager { get; }
        public IParametersManagerPort ExtraDataParametersManager { get; set; }
        public IParametersManagerPort extraDataParametersManager => ExtraDataParametersManager;
        public IProtocolsManagerPort ProtocolsManager { get; }
        public IProtocolsManagerPort protocolsManager => ProtocolsManager;
        public FunctionsManagerBrick FunctionManager { get; set; }
        public FunctionsManagerBrick functionManager => FunctionManager;
        public bool NotifyFDTEnabled { get; set; } = true;
        public IDeviceBrick ParentDevice { get; set; }
        public IDictionary<string, IDeviceBrick> SubDevices { get; } = new Dictionary<string, IDeviceBrick>();

        /// <summary>The device service calls, in order, as "Init id", "Execute id" and "End id".</summary>
        public List<string> ServiceCalls { get; } = new List<string>();

        public void AddDeviceService(string serviceId, Func<object[], object[]> service) => _deviceServices[serviceId] = service;

        public object GetElement(string path) => ParametersManager?.GetElement(path);

        public bool SynchronousServiceExists(string serviceId) => _deviceServices.ContainsKey(serviceId);

        public bool InitSynchronousDeviceService(string serviceId, params object[] arguments)
        {
            ServiceCalls.Add("Init " + serviceId);
            return SynchronousServiceExists(serviceId);
        }

        public object[] ExecuteSynchronousDeviceService(string serviceId, params object[] arguments)
        {
            ServiceCalls.Add("Execute " + serviceId);
            return _deviceServices.TryGetValue(serviceId, out var service) ? service(arguments ?? new object[0]) : null;
        }

        public void EndSynchronousDeviceService(string serviceId, params object[] arguments) => ServiceCalls.Add("End " + serviceId);
    }

    /// <summary>The system device: owner of the services, parent of the drive brick DEV#Drive.</summary>
    public class SystemDeviceBrick : DeviceBrick
    {
        public SystemDeviceBrick(Kernel kernel, IParametersManagerPort topology, IProtocolsManagerPort protocolsManager)
            : base(kernel, topology, protocolsManager)
        {
        }

        public IProtocolsManagerPort ProtocolManager => ProtocolsManager;
        public bool ModeChangingBetweenStandardAndExpert { get; set; }
        /// <summary>Connected to the drive: the environment's Synchronized state is YES.</summary>
        public bool IsInSynchroMode =>
            ExtraDataParametersManager?.GetAttribute("MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#Synchronized|ATB#value")?.AsString() == "YES";
        public bool TopologyCreated { get; set; } = true;

        /// <summary>True when the host is the FDT frame that shows no messages of its own.</summary>
        public bool PS3FDT { get; set; }

        /// <summary>PrepareForEditTopology and ApplyTopology calls, in order.</summary>
        public List<string> TopologyActions { get; } = new List<string>();

        public bool IsPS3FDT() => PS3FDT;

        public void PrepareForEditTopology(bool edit) => TopologyActions.Add("PrepareForEditTopology(" + edit + ")");

        /// <summary>The host picks the modules of the new topology, then the modules to unload and load.</summary>
        public void ApplyTopology(bool apply)
        {
            Kernel.ServicesManager.GetService("GetDevicesModulesToLoad")?.Execute();
            var modules = Kernel.ServicesManager.GetService("TopologyService")?.Execute();
            TopologyActions.Add("ApplyTopology(" + apply + ")" + (modules == null ? string.Empty : ": unload " + Modules(modules[0]) + "; load " + Modules(modules[1])));
        }

        private static string Modules(object devices) =>
            "{" + string.Join(", ", ((IDictionary<string, string>)devices).Select(device => device.Key + " = " + device.Value)) + "}";
    }

    /// <summary>Runs a connection step on the sub-device service of the same id.</summary>
    public abstract class SynchronousConnectService : SynchronousService
    {
        private readonly string _deviceServiceId;

        protected SynchronousConnectService(string serviceId, IServiceOwner serviceOwner, string deviceServiceId)
            : base(serviceId, serviceOwner)
        {
            _deviceServiceId = deviceServiceId;
        }

        protected object[] DoExecuteOnDevice(object[] arguments)
        {
            var device = (owner as IDeviceBrick)?.SubDevices.Values.FirstOrDefault(d => d.SynchronousServiceExists(_deviceServiceId));
            return device?.ExecuteSynchronousDeviceService(_deviceServiceId, arguments);
        }
    }

    /// <summary>
    /// The drive brick DEV#Drive. Its device services move the drive parameter model's values that
    /// carry an Address attribute to and from the stand-in drive.
    /// </summary>
    public class DriveBrick : DeviceBrick
    {
        public DriveBrick(Kernel kernel, ParametersManagerBrick driveParameters, ProtocolsManager protocolsManager)
            : base(kernel, driveParameters.parameterManagerPort, protocolsManager)
        {
            var drive = protocolsManager.Drive;
            AddDeviceService("DownloadDevice", args => new object[] { drive.Write(AddressedValues(driveParameters).ToDictionary(p => p.Key, p => Convert.ToUInt32(p.Value.AsObject()))) });
            AddDeviceService("UploadDevice", args => new object[] { Upload(driveParameters, drive) });
            AddDeviceService("BeforeConnectedMode", args => new object[] { !drive.Timeout, drive.Reference });
            AddDeviceService("AfterConnectedMode", args => new object[] { !drive.Timeout, drive.Reference });
            AddDeviceService("WaitForEPromReadyStatus", args => new object[] { drive.Flag("eprom.ready") });
            AddDeviceService("ExportDtmDataService", args => new object[]
            {
                Encoding.UTF8.GetBytes(string.Concat(driveParameters.Models.SelectMany(m => m.AllAttributes()).Select(a => a.Path + "=" + a.AsString() + "\n")))
            });
        }

        private static bool Upload(ParametersManagerBrick driveParameters, StandInDrive drive)
        {
            var values = AddressedValues(driveParameters).ToList();
            var read = drive.Read(values.Select(v => v.Key));
            if (read == null)
            {
                return false;
            }
            for (var i = 0; i < values.Count; i++)
            {
                values[i].Value.ChangeFrom(drive, read[i]);
                values[i].Value.ApplyChanges();
            }
            return true;
        }

        /// <summary>The Value attribute of each RAM parameter that has an Address, by that address.</summary>
        private static IEnumerable<KeyValuePair<int, IAttribute>> AddressedValues(ParametersManagerBrick driveParameters)
        {
            var ram = driveParameters.GetModel(ParameterModels.DeviceParameters)?.GetConfiguration(ConfigurationNames.RAM) as ParametersManager.Valorizations.Element;
            foreach (var parameter in ram?.Children.OfType<ParametersManager.Valorizations.Parameters.Parameter>() ?? Enumerable.Empty<ParametersManager.Valorizations.Parameters.Parameter>())
            {
                var address = parameter.GetAttribute("Address");
                var value = parameter.GetAttribute(ParameterAttributes.Value);
                if (address != null && value != null)
                {
                    yield return new KeyValuePair<int, IAttribute>(Convert.ToInt32(address.AsObject()), value);
                }
            }
        }
    }
}
