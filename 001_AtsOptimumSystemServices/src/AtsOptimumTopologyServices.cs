using System;
using System.Collections.Generic;
using System.Text;
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using DD.SysDev.System;
using DriveTransportServices;
using ParametersManager.Valorizations.Parameters;
using ParametersManager.Valorizations.Attributes;
using AtsOptimumDtmModel.TopologyDataModel;

namespace AtsOptimumSystemServices
{
    public class AtsOptimumTopologyServices : TopologyService
    {
        #region Fields

        private readonly SystemDeviceBrick _systemDevice;
        /// <summary>
        /// Device keys used in the load and unload dictionaries; they must match the keys the base
        /// service uses.
        /// </summary>
        private readonly string _driveOB1Path = "DEV#Drive$DEV#OB1";
        private readonly string _driveServicesPath = "DEV#Drive$DEV#Services";
        private readonly string _ServiceModulePath = "data\\AtsOptimumDtm.ServiceModule";
        private readonly string _DeviceModuleToLoadPath = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|CFG#OB1_Temp|ATB#DeviceModuleToLoad";

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AtsOptimumTopologyServices"/> class.
        /// </summary>
        /// <param name="serviceOwner">The service owner.</param>
        public AtsOptimumTopologyServices(IServiceOwner serviceOwner) :
            base(serviceOwner)
        {
            _systemDevice = serviceOwner as SystemDeviceBrick;
        }

        #endregion

        #region BeforeTopologyUpdate

        /// <summary>
        /// Unload the the dedicated device dll which is compatible to unlock the communication if previous reset of Drive was not successful.
        /// </summary>
        /// <param name="devicesToBeUnloaded"></param>
        /// <param name="devicesToBeLoaded"></param>
        protected override void BeforeTopologyUpdate(Dictionary<String, String> devicesToBeUnloaded,
            Dictionary<string, string> devicesToBeLoaded)
        {
            try 
            {
                // Reloading is forced only during a standard/expert switch, so OB1 and Services
                // are unloaded and then reloaded with the same modules.
                if (_systemDevice != null && _systemDevice.ModeChangingBetweenStandardAndExpert)
                {
                    string moduleName = string.Empty;
                    IAttribute moduleToLoadAttribute =
                        _systemDevice.ParametersManager.GetAttribute(_DeviceModuleToLoadPath);
                    if (moduleToLoadAttribute != null)
                    {
                        moduleName = GetModuleName(moduleToLoadAttribute.AsString());
                    }

                    if (devicesToBeUnloaded != null)
                    {
                        // Existing entries are never overwritten, so a module already chosen by
                        // the base logic wins; an empty module name is not added.
                        if (!string.IsNullOrEmpty(moduleName) && !devicesToBeUnloaded.ContainsKey(_driveOB1Path))
                        {
                            devicesToBeUnloaded.Add(_driveOB1Path, moduleName);
                        }
                        if (!devicesToBeUnloaded.ContainsKey(_driveServicesPath))
                        {
                            devicesToBeUnloaded.Add(_driveServicesPath, _ServiceModulePath);
                        }
                    }
                    if (devicesToBeLoaded != null)
                    {
                        if (!string.IsNullOrEmpty(moduleName) && !devicesToBeLoaded.ContainsKey(_driveOB1Path))
                        {
                            devicesToBeLoaded.Add(_driveOB1Path, moduleName);
                        }
                        if (!devicesToBeLoaded.ContainsKey(_driveServicesPath))
                        {
                            devicesToBeLoaded.Add(_driveServicesPath, _ServiceModulePath);
                        }
                    }
                }

                // Called inside the try, so a base failure is swallowed and the update continues
                // silently.
                base.BeforeTopologyUpdate(devicesToBeUnloaded, devicesToBeLoaded);
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Check for letter only dung because if there is null vallue for ModuleToLoad attribute it has default
        /// extra characters, so in that case we should not update OB for empty value, as there is nothing to unload.
        /// </summary>
        /// <param name="attributeValue"></param>
        /// <returns></returns>
        private string GetModuleName(string attributeValue)
        {
            // Removes only the '{' and '}' characters; everything else is kept. For example, "{X}"
            // becomes "X" and "{}" becomes an empty string. A null value throws, and the caller's
            // catch handles it.
            var moduleNameStringBuilder = new StringBuilder();
            var chars = attributeValue;
            foreach (char c in chars)
            {
                switch (c)
                {
                    case '{':
                        continue;
                    case '}':
                        continue;
                }
                moduleNameStringBuilder.Append(c);
            }
            return moduleNameStringBuilder.ToString();
        }

        #endregion
    }
}
