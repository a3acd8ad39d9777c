/*
 * Maps drive topology identification values to the module names to load, and sets two
 * temporary-topology attributes before the base class runs. RegisterTopologyData adds entries to
 * the inherited topologyModulesList in three groups. The first group is three drive modules keyed
 * on the drive's VGP and standard-mode values. The second is seven option board modules for slot
 * OB1, keyed on a card type value, and the third is one service module keyed on the Services
 * ServiceModuleLoaded value. Each entry pairs a module name, the DeviceModuleToLoad attribute path
 * it targets, and a list of TopologyParameter path/value pairs built by the private helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using ArchitectureLayer.Services;
using ParametersManager.Valorizations.Attributes;
using DD.SysDev.Architecture;
using DD.SysDev.System;

namespace AtsOptimumSystemServices
{
    public class AtsOptimumGetDeviceModuleToLoad : GetDevicesModulesToLoad
    {
        #region constants

        private const string DriveV0Version = "0";
        private const string DriveV1Version = "1";
        private const string DriveV2Version = "2";

        /// <summary>
        /// Same path that StandardModePath yields when formatted with Drive:
        /// ...CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_IsStandardMode.
        /// </summary>
        private const string IsStandardModePath = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_IsStandardMode";
        /// <summary>
        /// Formatted with Drive it becomes
        /// ...CFG#System_Temp|CFG#Drive_Temp|ATB#DeviceModuleToLoad, the target shared by all three
        /// drive entries.
        /// </summary>
        private const string DrivePath = "MDL#Topology|CFG#System_Temp|CFG#{0}_Temp|ATB#DeviceModuleToLoad";
        /// <summary>
        /// With (Drive, Services) this gives
        /// ...CFG#Drive_Temp|CFG#Services_Temp|ATB#DeviceModuleToLoad;
        /// OptionBoardModuleToLoadAttbPath is the same template.
        /// </summary>
        private const string ServiceToLoadAttributePath = "MDL#Topology|CFG#System_Temp|CFG#{0}_Temp|CFG#{1}_Temp|ATB#DeviceModuleToLoad";
        private const string Drive_StandardMode = "YES";
        private const string PATH_TMP_OB_IDENTIFICATION = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|CFG#{0}_Temp|PRM#{0}_Identification|";
        /// <summary>
        /// Formatted with Services this yields exactly the ServiceModuleLoaded path that
        /// BeforeExecute writes "YES" into, which is also the value the service module entry is
        /// registered with.
        /// </summary>
        private const string SERVICE_SELECTED_ITEM_PATH = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|CFG#{0}_Temp|PRM#{0}_Identification|ATB#{0}_ServiceModuleLoaded";
        private const string Services = "Services";
        private const string AtsOptimumDtm_ServiceModule = "AtsOptimumDtm.ServiceModule";
        private const string Drive = "Drive";
        private const string TempIdentificationPath = "MDL#Topology|CFG#System_Temp|CFG#{0}_Temp|PRM#{0}_Identification|";
        private const string StandardModePath = "MDL#Topology|CFG#System_Temp|CFG#{0}_Temp|PRM#{0}_Identification|ATB#{0}_IsStandardMode";
        private const string VgpItemPath = "MDL#Topology|CFG#System_Temp|CFG#{0}_Temp|PRM#{0}_Identification|ATB#{0}_VGP";

        private const string SwitchMode = "MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#SwitchMode";
        /// <summary>
        /// Serves as the standard-mode value "NO" for every drive entry and as the value
        /// BeforeExecute writes into an empty standard-mode attribute.
        /// </summary>
        private const string ExportMode = "NO";

        #region Options boards related data.

        private const string OptionBoardId = "OB{0}";
        private const string OptionBoardModuleToLoadAttbPath = "MDL#Topology|CFG#System_Temp|CFG#{0}_Temp|CFG#{1}_Temp|ATB#DeviceModuleToLoad";
        /// <summary>
        /// Only {0} is present, so OptionBoard's call with (Drive, "OB1") yields
        /// ...PRM#Drive_Identification|ATB#Drive_O1CT; the card type is read from the drive's
        /// identification, not from an OB1 node.
        /// </summary>
        private const string OptionBoardCardTypeAttbPath = "MDL#Topology|CFG#System_Temp|CFG#{0}_Temp|PRM#{0}_Identification|ATB#{0}_O1CT";
        private const string Mlfa11AttributePath = "MDL#Topology|CFG#System_Temp|CFG#{0}_Temp|PRM#{0}_Identification|ATB#{0}_MLFA1";
        private const string SupportsCALAttributePath = "MDL#Topology|CFG#System_Temp|CFG#{0}_Temp|PRM#{0}_Identification|ATB#{0}_SupportsCAL";
        /// <summary>
        /// Single slot: "OB1" is the only option board id built from this, via OptionBoardId.
        /// </summary>
        private const string OptionBoardSlotId = "1";

        #endregion

        #endregion

        #region Constructor

        public AtsOptimumGetDeviceModuleToLoad(IDeviceBrick serviceOwner)
            : base(serviceOwner)
        {
        }

        #endregion Constructor

        #region Public methods

        /// <summary>
        /// BeforeExecute is called last, after all three groups of entries are in the list.
        /// </summary>
        protected override void RegisterTopologyData()
        {
            RegisterDriveTopologyData();
            RegisterOptionBoardTopologyData();
            RegisterServicesTopologyData();

            BeforeExecute();
        }

        #endregion Public methods

        #region Private methods

        private void RegisterDriveTopologyData()
        {
            string drivePath = string.Format(CultureInfo.InvariantCulture, DrivePath, Drive);
            // All three drive entries target the same attribute and differ only in the VGP value:
            // Drive.V1 for "0", Drive.V2 for "1", Drive.V3 for "2", each with standard mode "NO".
            topologyModulesList.Add(new TopologyModule("Drive.V1",
                drivePath, new TopologyConfiguration(DriveV1())));
            topologyModulesList.Add(new TopologyModule("Drive.V2",
                drivePath, new TopologyConfiguration(DriveV2())));
            topologyModulesList.Add(new TopologyModule("Drive.V3",
               drivePath, new TopologyConfiguration(DriveV3())));
        }

        private void RegisterOptionBoardTopologyData()
        {
            string optionBoardId = string.Format(CultureInfo.InvariantCulture, OptionBoardId,
                OptionBoardSlotId);
            string optionBoardPath = string.Format(CultureInfo.InvariantCulture,
                OptionBoardModuleToLoadAttbPath, Drive, optionBoardId);

            // DriveV0Version is reused here as the card type value "0" for the None.v1 entry.
            topologyModulesList.Add(new TopologyModule("None.v1",
                optionBoardPath, new TopologyConfiguration(OptionBoard(OptionBoardSlotId, DriveV0Version))));
            // Only the EtherNet entry adds a SupportsCAL condition, with the two-value list {"",
            // "NO"}; passing null for mlfa1 keeps the MLFA1 condition out.
            topologyModulesList.Add(new TopologyModule("AtsOptimumDtm.OB.EtherNet.V1",
                optionBoardPath, new TopologyConfiguration(OptionBoard(OptionBoardSlotId, "135", null, new List<string> { "", ExportMode }))));
            topologyModulesList.Add(new TopologyModule("AtsOptimumDtm.OB.CANopen",
                optionBoardPath, new TopologyConfiguration(OptionBoard(OptionBoardSlotId, "130"))));
            topologyModulesList.Add(new TopologyModule("AtsOptimumDtm.OB.CANopenSubD9",
                optionBoardPath, new TopologyConfiguration(OptionBoard(OptionBoardSlotId, "17"))));
            topologyModulesList.Add(new TopologyModule("AtsOptimumDtm.OB.CANopenOpenTerminal",
                optionBoardPath, new TopologyConfiguration(OptionBoard(OptionBoardSlotId, "131"))));            
            topologyModulesList.Add(new TopologyModule("AtsOptimumDtm.OB.ProfibusDPV.V1",
                optionBoardPath, new TopologyConfiguration(OptionBoard(OptionBoardSlotId, "15"))));
            topologyModulesList.Add(new TopologyModule("AtsOptimumDtm.OB.Profinet",
                optionBoardPath, new TopologyConfiguration(OptionBoard(OptionBoardSlotId, "40"))));
        }

        private void RegisterServicesTopologyData()
        {
            // The format has no placeholders, so this returns "Services" unchanged.
            string services = string.Format(CultureInfo.InvariantCulture, Services);
            string serviceModulePath = string.Format(CultureInfo.InvariantCulture,
                ServiceToLoadAttributePath, Drive, services);
            topologyModulesList.Add(new TopologyModule(AtsOptimumDtm_ServiceModule,
                serviceModulePath, new TopologyConfiguration(DriveServiceModule())));
        }

        private IEnumerable DriveServiceModule()
        {
            return DriveService(new List<string>(1)
            {
                Drive_StandardMode
            });
        }

        /// <summary>
        /// Returns one TopologyParameter pairing the Services ServiceModuleLoaded path with the
        /// given value list.
        /// </summary>
        private IEnumerable DriveService(List<string> nameList)
        {
            var parameters = new List<TopologyParameter>();
            string pathSelectedItem = string.Format(SERVICE_SELECTED_ITEM_PATH, Services);
            parameters.Add(new TopologyParameter(pathSelectedItem, nameList));
            return parameters;
        }

        private IEnumerable DriveV1()
        {
            return DriveVxx(DriveV0Version, ExportMode);
        }

        private IEnumerable DriveV2()
        {
            return DriveVxx(DriveV1Version, ExportMode);
        }

        private IEnumerable DriveV3()
        {
            return DriveVxx(DriveV2Version, ExportMode);
        }

        /// <summary>
        /// Builds the two drive conditions, VGP equal to driveVersion and IsStandardMode equal to
        /// mode; for example DriveV2 gives VGP "1" and standard mode "NO".
        /// </summary>
        private IEnumerable DriveVxx(string driveVersion, string mode)
        {
            var parameters = new List<TopologyParameter>();

            string vgpPath = string.Format(VgpItemPath, Drive);
            string standardModePath = string.Format(StandardModePath, Drive);

            parameters.Add(new TopologyParameter(vgpPath, new List<string>() { driveVersion }));
            parameters.Add(new TopologyParameter(standardModePath, new List<string>() { mode }));

            return parameters;
        }

        /// <summary>
        /// Always yields the card type condition first; MLFA1 is added only for a non-empty mlfa1,
        /// and SupportsCAL for any non-null list, so even an empty list is added.
        /// </summary>
        private IEnumerable OptionBoard(string slotId, string cardTypeId, string mlfa1 = null,
            List<string> supportsCAL = null)
        {
            var tp = new List<string>(1)
            {
                cardTypeId
            };
            var parameters = new List<TopologyParameter>();

            // With slotId "1" this is "OB1"; it is passed to Format below, but the card type
            // template has no {1} to receive it.
            string tmpOBId = string.Format(CultureInfo.InvariantCulture, OptionBoardId,
                        slotId);
            string path = string.Format(CultureInfo.InvariantCulture, OptionBoardCardTypeAttbPath,
                        Drive, tmpOBId);
            
            parameters.Add(new TopologyParameter(path, tp));

            if (!String.IsNullOrEmpty(mlfa1))
            {
                string mlfa1Path = string.Format(CultureInfo.InvariantCulture,
                    Mlfa11AttributePath, Drive);
                parameters.Add(new TopologyParameter(mlfa1Path, new List<string>(1) { mlfa1 }));
            }

            if (supportsCAL != null)
            {
                string supportsCALPath = string.Format(CultureInfo.InvariantCulture,
                    SupportsCALAttributePath, Drive);
                parameters.Add(new TopologyParameter(supportsCALPath, supportsCAL));
            }

            return parameters;
        }

        /// <summary>
        /// Accessible only within service in order to change value of OB based on the active state of tool.
        /// </summary>
        /// <returns>Returns true if operation was success else false.</returns>
        public override bool BeforeExecute()
        {
            // Any exception while reading or writing attributes is swallowed, so
            // base.BeforeExecute still runs and its result is returned.
            try
            {
                if (systemDevice != null)
                {
                    // SwitchMode is read from the extra-data manager, while the standard-mode
                    // attribute comes from the main parameters manager.
                    IAttribute switchModeAttribute = systemDevice.ExtraDataParametersManager.GetAttribute(SwitchMode);
                    IAttribute isStandardModeAttribute = this.systemDevice.ParametersManager.GetAttribute(IsStandardModePath);
                    // Written before the mode check and independent of it; the null-conditional
                    // skips the write when the attribute does not exist.
                    systemDevice.ParametersManager.GetAttribute("MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|CFG#Services_Temp|PRM#Services_Identification|ATB#Services_ServiceModuleLoaded")?.ChangeFrom(this, Drive_StandardMode, true);

                    if (switchModeAttribute != null && isStandardModeAttribute != null)
                    {
                        string isStandardModeValue = isStandardModeAttribute.AsString();
                        // Only an empty current value is replaced with "NO"; a null or already set
                        // value is left unchanged.
                        if (isStandardModeValue != null && isStandardModeValue == string.Empty)
                        {
                            if (switchModeAttribute.AsString() == "EXPERT_ONLY")
                            {
                                isStandardModeAttribute.ChangeFrom(this, ExportMode, true);
                            }
                            else
                            {
                                isStandardModeAttribute.ChangeFrom(this, ExportMode, true);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return base.BeforeExecute();
        }           

        #endregion
    }
}
