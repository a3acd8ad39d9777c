// Stand-in for the host program's loading of the plug-in: it builds the system (kernel, models,
// system device brick, drive brick on the stand-in drive, function manager) on the plug-in folder
// and a drive file, then creates the registered services with the system device brick as owner.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using CommonParametersManager;
using DD.FM.Architecture;
using DD.ProtMgr.Architecture;
using DD.SysDev.Architecture;
using ParametersManager.Architecture;

namespace Stubs
{
    public class StandInHost
    {
        public const string DomainId = "AtsOptimum";

        /// <param name="plugInFolder">The folder that holds data\ (the models and AtsOptimumDtm.ServiceModule) and the bin files.</param>
        /// <param name="driveFile">The stand-in drive.</param>
        public StandInHost(string plugInFolder, string driveFile)
        {
            Kernel = new Kernel(DomainId, plugInFolder);
            var models = Path.Combine(plugInFolder, "data", "Models");
            Topology = Register("#SystemDeviceModule#SystemDeviceModule.CD.ParameterModel", Path.Combine(models, "Topology.xml"));
            Environment = Register("#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel", Path.Combine(models, "Environment.xml"));
            DriveParameters = Register("#DEV#Drive#DeviceModule.CD.ParameterModel", Path.Combine(models, "DeviceParameters.xml"));
            DriveParameters.parameterManagerPort = new DtmParametersManagerPort(DriveParameters);

            Drive = new StandInDrive(driveFile);
            var protocolsManager = new ProtocolsManager(Drive);
            Functions = new FunctionsManagerBrick();
            Kernel.ElementsProvider.Register(DomainId + "#FunctionModule#FunctionModule.DD.UserFunctions", Functions);

            SystemBrick = new SystemDeviceBrick(Kernel, Topology.parameterManagerPort, protocolsManager)
            {
                ExtraDataParametersManager = Environment.parameterManagerPort,
                FunctionManager = Functions
            };
            DriveBrick = new DriveBrick(Kernel, DriveParameters, protocolsManager)
            {
                ExtraDataParametersManager = Environment.parameterManagerPort,
                FunctionManager = Functions,
                ParentDevice = SystemBrick
            };
            SystemBrick.SubDevices["DEV#Drive"] = DriveBrick;
            Kernel.ElementsProvider.Register(DomainId + "#SystemDeviceModule", SystemBrick);
            Kernel.ElementsProvider.Register(DomainId + "#DEV#Drive#DeviceModule.DD.Device", DriveBrick);

            foreach (var line in File.ReadAllLines(Path.Combine(plugInFolder, "data", "AtsOptimumDtm.ServiceModule")))
            {
                var entry = line.Split('#')[0].Split(new[] { '=' }, 2);
                if (entry.Length == 2)
                {
                    Kernel.ServicesManager.Register(entry[0].Trim(), CreateService(Type.GetType(entry[1].Trim(), true)));
                }
            }
        }

        public Kernel Kernel { get; }
        public ParametersManagerBrick Topology { get; }
        public ParametersManagerBrick Environment { get; }
        public ParametersManagerBrick DriveParameters { get; }
        public StandInDrive Drive { get; }
        public FunctionsManagerBrick Functions { get; }
        public SystemDeviceBrick SystemBrick { get; }
        public DriveBrick DriveBrick { get; }

        public object[] Run(string serviceId, params object[] arguments) => Kernel.ServicesManager.Execute(serviceId, arguments);

        /// <summary>Every attribute of every model, path = value.</summary>
        public Dictionary<string, string> Snapshot() =>
            new[] { Topology, Environment, DriveParameters }.SelectMany(brick => brick.Models).SelectMany(model => model.AllAttributes())
                .ToDictionary(attribute => attribute.Path, attribute => attribute.AsString());

        /// <summary>The service's constructor takes the owner (internal classes included, as a host does).</summary>
        private Service CreateService(Type type)
        {
            var constructor = type.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .Single(c => c.GetParameters().Length == 1 && c.GetParameters()[0].ParameterType.IsInstanceOfType(SystemBrick));
            return (Service)constructor.Invoke(new object[] { SystemBrick });
        }

        private ParametersManagerBrick Register(string elementId, string modelFile)
        {
            var brick = new ParametersManagerBrick(DomainId + elementId, ModelFile.Load(modelFile));
            Kernel.ElementsProvider.Register(DomainId + elementId, brick);
            return brick;
        }
    }
}
