// Stand-in for the host framework's system-device service bases. Each public Execute does the host's
// part and calls the hooks the plug-in overrides, in the order their names and comments imply.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ArchitectureLayer.Services;
using DD.ProtMgr.Architecture;
using DD.SysDev.Architecture;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Configurations;

namespace DD.SysDev.System
{
    /// <summary>Decode, execute, encode.</summary>
    public abstract class InputService : Service
    {
        protected InputService(string serviceId, DeviceBrick serviceOwner) : base(serviceId, serviceOwner)
        {
        }

        protected abstract object[] DecodeParameters(object[] parameters);

        protected abstract object[] ExecuteService(object[] parameters);

        protected abstract object[] EncodeResult(object[] parameters);

        public override object[] Execute(params object[] arguments) => EncodeResult(ExecuteService(DecodeParameters(arguments)));
    }

    /// <summary>The host tells whether the drive matches the project's topology (first argument true).</summary>
    public abstract class UpdateTopologyFromPhysical : Service
    {
        protected IParametersManagerPort parametersManager;
        protected IProtocolsManagerPort protocolsManager;

        protected UpdateTopologyFromPhysical(string serviceId, IDeviceBrick serviceOwner) : base(serviceId, serviceOwner)
        {
            parametersManager = serviceOwner?.ParametersManager;
            protocolsManager = serviceOwner?.ProtocolsManager;
        }

        protected bool IsTopologyMatch { get; private set; }

        public abstract bool UpdateTopologyData(object[] updateTopoArguments);

        public override object[] Execute(params object[] arguments)
        {
            IsTopologyMatch = arguments.Length > 0 && arguments[0] is bool match && match;
            return new object[] { UpdateTopologyData(arguments) };
        }
    }

    /// <summary>Runs DoOneStep every GetCheckInterval() milliseconds until Stop or the given number of steps (1 by default).</summary>
    public abstract class CheckForDrivePresenceService : Service
    {
        protected SystemDeviceBrick m_systemDevice;
        private bool _stopped;

        protected CheckForDrivePresenceService(IServiceOwner serviceOwner) : base("CheckForDrivePresence", serviceOwner)
        {
            m_systemDevice = serviceOwner as SystemDeviceBrick;
        }

        public virtual int GetCheckInterval() => 1000;

        public virtual string GetDriveIdentifier() => kernel?.DomainId;

        protected virtual void DoOneStep()
        {
        }

        protected void Stop() => _stopped = true;

        /// <returns>{ drive identifier, steps run, stopped }</returns>
        public override object[] Execute(params object[] arguments)
        {
            var maxSteps = arguments.Length > 0 ? global::System.Convert.ToInt32(arguments[0]) : 1;
            var steps = 0;
            _stopped = false;
            while (!_stopped && steps < maxSteps)
            {
                Thread.Sleep(GetCheckInterval());
                DoOneStep();
                steps++;
            }
            return new object[] { GetDriveIdentifier(), steps, _stopped };
        }
    }

    public class TopologyDescriptor
    {
        public TopologyDescriptor(string label, string value, string color = null)
        {
            Label = label;
            Value = value;
            Color = color;
        }

        public string Label { get; }
        public string Value { get; }
        public string Color { get; }

        public override string ToString() => Label + " = " + Value + (Color == null ? string.Empty : " [" + Color + "]");
    }

    /// <summary>The printout of the topology: m_topologyConfig is the System_Current configuration.</summary>
    public abstract class GetTopologyTableToPrint : Service
    {
        protected IConfiguration m_topologyConfig;

        protected GetTopologyTableToPrint(IDeviceBrick serviceOwner) : base("GetTopologyTableToPrint", serviceOwner)
        {
        }

        protected abstract IList<TopologyDescriptor> TopologyDescriptors { get; }

        protected abstract string BrandImagePath { get; }

        protected virtual string DriveImagePath => string.Empty;

        /// <returns>{ rows, brand image path, drive image path }</returns>
        public override object[] Execute(params object[] arguments)
        {
            m_topologyConfig = (owner as IDeviceBrick)?.ParametersManager?.GetElement("MDL#Topology|CFG#System_Current") as IConfiguration;
            return new object[] { TopologyDescriptors, BrandImagePath, DriveImagePath };
        }
    }

    /// <summary>
    /// Before a topology update the host unloads and reloads each device module whose Temp
    /// DeviceModuleToLoad differs from the Current one, then lets the plug-in add to both lists.
    /// </summary>
    public abstract class TopologyService : Service
    {
        private static readonly Dictionary<string, string> DeviceLevels = new Dictionary<string, string>
        {
            { "DEV#Drive", "CFG#Drive_{0}" },
            { "DEV#Drive$DEV#OB1", "CFG#Drive_{0}|CFG#OB1_{0}" },
            { "DEV#Drive$DEV#Services", "CFG#Drive_{0}|CFG#Services_{0}" }
        };

        protected TopologyService(IServiceOwner serviceOwner) : base("TopologyService", serviceOwner)
        {
        }

        protected virtual void BeforeTopologyUpdate(Dictionary<string, string> devicesToBeUnloaded, Dictionary<string, string> devicesToBeLoaded)
        {
        }

        /// <returns>{ devices to unload, devices to load }</returns>
        public override object[] Execute(params object[] arguments)
        {
            var unload = new Dictionary<string, string>();
            var load = new Dictionary<string, string>();
            var topology = (owner as IDeviceBrick)?.ParametersManager;
            foreach (var level in DeviceLevels)
            {
                var temp = topology?.GetAttribute(ModulePath(level.Value, "Temp"))?.AsString();
                var current = topology?.GetAttribute(ModulePath(level.Value, "Current"))?.AsString();
                if (temp != current)
                {
                    unload[level.Key] = current;
                    load[level.Key] = temp;
                }
            }
            BeforeTopologyUpdate(unload, load);
            return new object[] { unload, load };
        }

        private static string ModulePath(string level, string state) =>
            "MDL#Topology|CFG#System_" + state + "|" + string.Format(level, state) + "|ATB#DeviceModuleToLoad";
    }

    public class TopologyParameter
    {
        public TopologyParameter(string attributePath, List<string> allowedValues)
        {
            AttributePath = attributePath;
            AllowedValues = allowedValues;
        }

        public string AttributePath { get; }
        public List<string> AllowedValues { get; }
    }

    public class TopologyConfiguration
    {
        public TopologyConfiguration(IEnumerable parameters)
        {
            Parameters = parameters.OfType<TopologyParameter>().ToList();
        }

        public List<TopologyParameter> Parameters { get; }
    }

    public class TopologyModule
    {
        public TopologyModule(string moduleName, string attributePath, TopologyConfiguration configuration)
        {
            ModuleName = moduleName;
            AttributePath = attributePath;
            Configuration = configuration;
        }

        public string ModuleName { get; }
        public string AttributePath { get; }
        public TopologyConfiguration Configuration { get; }
    }

    /// <summary>
    /// Asks the plug-in for its modules, then writes the first module whose every topology parameter
    /// holds one of its allowed values into that module's DeviceModuleToLoad attribute.
    /// </summary>
    public abstract class GetDevicesModulesToLoad : Service
    {
        protected List<TopologyModule> topologyModulesList = new List<TopologyModule>();
        protected SystemDeviceBrick systemDevice;

        protected GetDevicesModulesToLoad(IDeviceBrick serviceOwner) : base("GetDevicesModulesToLoad", serviceOwner)
        {
            systemDevice = serviceOwner as SystemDeviceBrick;
        }

        protected abstract void RegisterTopologyData();

        public virtual bool BeforeExecute() => true;

        /// <returns>the "attribute path = module" lines written</returns>
        public override object[] Execute(params object[] arguments)
        {
            topologyModulesList.Clear();
            RegisterTopologyData();
            var topology = systemDevice?.ParametersManager;
            var written = new List<object>();
            foreach (var slot in topologyModulesList.GroupBy(m => m.AttributePath))
            {
                var module = slot.FirstOrDefault(m => m.Configuration.Parameters.All(p =>
                    p.AllowedValues.Contains(topology?.GetAttribute(p.AttributePath)?.AsString())));
                if (module != null)
                {
                    topology?.GetAttribute(slot.Key)?.ChangeFrom(this, module.ModuleName, true);
                    written.Add(slot.Key + " = " + module.ModuleName);
                }
            }
            return written.ToArray();
        }
    }
}
