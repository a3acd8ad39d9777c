/*
 * Builds the rows of a printable topology report for the device and supplies the brand and drive
 * logo paths shown with it. Each read of TopologyDescriptors runs PopulateTopologyDescriptorsList,
 * which reloads the drive and optional option-board identification parameters from the topology
 * configuration. It then appends four sections in order: characteristics, structure, communication
 * and configurations. The section builders share the list and the two identification fields set by
 * that step, so they only work after it. Most labels come from resources, but two prefer long
 * labels read from the device parameter model, whose port is looked up lazily and cached.
 */
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using DD.SysDev.System;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Parameters;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace AtsOptimumSystemServices.DataToPrint
{
    /// <summary>
    /// Overrides the GetDataTable PopUp Printing service to get the HardwareReportData
    /// </summary>
    ///
    internal class PrintTopologyService : GetTopologyTableToPrint
    {
        /// <summary>
        /// Background colour of top-level section header rows.
        /// </summary>
        private const string _COLOR_LIGHTGRAY = "#C0C0C0";
        /// <summary>
        /// Background colour of sub-block header rows inside a section.
        /// </summary>
        private const string _COLOR_LIGHTLIGHTGRAY = "#F0F0F0";

        /// <summary>
        /// Returned unchanged by BrandImagePath.
        /// </summary>
        private const string _BRAND_IMAGE_PATH = @"ATS490\BrandLogoForPrinting.gif";
        /// <summary>
        /// Prefix removed from the logo bitmap path read from extra data before it is used as the
        /// drive image path.
        /// </summary>
        private const string _BITMAP_FOlDER_PATH = @"Bitmaps\";

        /// <summary>
        /// Full id of the extra-data parameter model, used both for the drive logo path and for the
        /// device name.
        /// </summary>
        private const string _EXTRADATA_PM_FULL_ID = "AtsOptimum#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel";
        private const string _DEVICE_LOGO_BITMAPPATH_ATTRIBUTE = "MDL#LocalizableDatas|CFG#DeviceView.IdentificationPanel|ATB#identificationPanel.deviceLogo.bitmapPath";

        /// <summary>
        /// Filled by GetDeviceParametersManagerPort. It stays null until a matching brick is found,
        /// so the search repeats on each call until then.
        /// </summary>
        private IParametersManagerPort _deviceParametersManagerPort;

        /// <summary>
        /// Set during population. It is null when the OB1_Current configuration or its
        /// identification parameter is absent, and then every option-card row is skipped.
        /// </summary>
        private IParameter _optionBoard1Identification;
        /// <summary>
        /// Set during population. When Drive_Identification is missing it is null, and the
        /// characteristics, structure and communication sections are all skipped.
        /// </summary>
        private IParameter _driveIdentification;

        /// <summary>
        /// Replaced with a new list on every read of TopologyDescriptors, and null after a failed
        /// build.
        /// </summary>
        private List<TopologyDescriptor> _topologyDescriptorsList;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="serviceOwner"></param>
        public PrintTopologyService(DD.SysDev.Architecture.IDeviceBrick serviceOwner) : base(serviceOwner)
        {
        }

        /// <summary>
        /// Return the list of TopologyDescriptor.
        /// </summary>
        protected override IList<TopologyDescriptor> TopologyDescriptors
        {
            // The list is rebuilt on every read. Any exception during population is swallowed and
            // no list is returned, so no partial report is printed. For example, a missing drive
            // attribute makes AsString throw on a null reference.
            get
            {
                try
                {
                    PopulateTopologyDescriptorsList();
                }
                catch (Exception)
                {
                    // ERROR => no PrintData
                    _topologyDescriptorsList = null;
                }

                return _topologyDescriptorsList;
            }
        }

        protected override string BrandImagePath
        {
            get { return _BRAND_IMAGE_PATH; }
        }

        /// <summary>
        /// Starts from the base class's path and replaces it with the logo bitmap path from the
        /// extra-data model when both the model and the attribute are found. Every occurrence of
        /// the folder prefix is removed, so a displayed value of Bitmaps\Logo.gif becomes Logo.gif.
        /// Any exception during the lookup keeps the base path.
        /// </summary>
        protected override string DriveImagePath
        {
            get
            {
                string driveImagePath = base.DriveImagePath;
                try
                {
                    // Find ExtraDataParameterModel
                    ParametersManagerBrick systemExtraDataBrick =
                            kernel.ElementsProvider.GetElement<ParametersManagerBrick>(
                                _EXTRADATA_PM_FULL_ID);

                    if (systemExtraDataBrick != null)
                    {
                        IAttribute driveLogoBitmapPath = systemExtraDataBrick.parameterManagerPort.GetAttribute(_DEVICE_LOGO_BITMAPPATH_ATTRIBUTE);
                        if (driveLogoBitmapPath != null)
                        {
                            driveImagePath = driveLogoBitmapPath.AsDisplayedValue().Replace(_BITMAP_FOlDER_PATH, string.Empty);
                        }
                    }

                }
                catch (Exception)
                {
                    // Do nothing.
                }

                return driveImagePath;
            }
        }
        /// <summary>
        /// Always assigns a fresh list first. When the topology config or its Drive_Current
        /// sub-configuration is missing, the result is therefore an empty list rather than null or
        /// the rows from an earlier read.
        /// </summary>
        private void PopulateTopologyDescriptorsList()
        {
            _topologyDescriptorsList = new List<TopologyDescriptor>();
            if (m_topologyConfig != null)
            {
                var driveCurrentConfiguration = m_topologyConfig.GetSubConfiguration("Drive_Current");
                if (driveCurrentConfiguration != null)
                {
                    _driveIdentification = driveCurrentConfiguration.GetParameter("Drive_Identification");
                    // Cleared before the lookup so an option board found on an earlier read does
                    // not carry over into a report for a device that no longer has one.
                    _optionBoard1Identification = null;

                    var optionBoard1CurrentConfiguration = driveCurrentConfiguration.GetSubConfiguration("OB1_Current");
                    if (optionBoard1CurrentConfiguration != null)
                    {
                        var param = optionBoard1CurrentConfiguration.GetParameter("OB1_Identification");
                        if (param != null)
                        {
                            _optionBoard1Identification = param;
                        }
                    }
                    // This call order is the order in which the rows appear in the printed table,
                    // since each builder appends to the shared list.
                    AddCharacteristicsDataToPrint();

                    AddStructureTableDataToPrint();

                    AddCommunicationTableDataToPrint();

                    // Unlike the other three builders, this one has no drive identification guard.
                    // A Drive_Current without Drive_Identification therefore yields a list holding
                    // only the configurations rows.
                    AddConfigurationsDataToPrint();
                }
            }
        }

        /// <summary>
        /// Returns an empty string when the extra-data model or its DeviceName attribute is
        /// missing. Otherwise the name is cut at the first NUL character, so "Pump A\0\0\0" becomes
        /// "Pump A", and a name without NUL is returned whole.
        /// </summary>
        private string GetDeviceName()
        {
            string name = string.Empty;
            // Find ExtraDataParameterModel
            ParametersManagerBrick parameterManager = kernel.ElementsProvider.GetElement<ParametersManagerBrick>(_EXTRADATA_PM_FULL_ID);

            IAttribute attribute = parameterManager?.parameterManagerPort.GetAttribute("MDL#Environment|CFG#ProjectInformation|ATB#DeviceName");
            if (attribute != null)
            {
                name = attribute.AsString();

                if (name.Contains("\0"))
                {
                    var nameSplitted = name.Split('\0');
                    if (nameSplitted.Length > 0)
                        name = nameSplitted[0];
                }
            }
            return name;
        }

        /// <summary>
        /// Starts from the resource label and replaces it with the long label of the NCD parameter
        /// when the device port is found and the attribute is a StringAttribute. Any other
        /// attribute type keeps the resource text.
        /// </summary>
        private string GetNominalCurrentLabel()
        {
            string label = Properties.Resources.Print_Nominal_Current;
            var attr = GetDeviceParametersManagerPort()?.GetAttribute("MDL#DeviceParameters|CFG#RAM|PRM#NCD|ATB#LongLabel") as StringAttribute;
            if (attr != null)
            {
                label = attr.Value;
            }
            return label;
        }

        /// <summary>
        /// Same fallback as the nominal current label, read from the long label of the SCAL
        /// parameter.
        /// </summary>
        private string GetSupplyVoltageLabel()
        {
            string label = Properties.Resources.Print_Supply_Voltage;
            var attr = GetDeviceParametersManagerPort()?.GetAttribute("MDL#DeviceParameters|CFG#RAM|PRM#SCAL|ATB#LongLabel") as StringAttribute;
            if (attr != null)
            {
                label = attr.Value;
            }
            return label;
        }

        /// <summary>
        /// Scans all parameter manager bricks and takes the first whose PMId equals the drive
        /// device model id, caching its port. Returns null when the kernel, the provider or a match
        /// is missing. Because null is not cached, the scan runs again on later calls.
        /// </summary>
        private IParametersManagerPort GetDeviceParametersManagerPort()
        {
            if (_deviceParametersManagerPort == null)
            {
                // Find  ConfigurationParameter model
                var parameterManagerBricks = kernel?.ElementsProvider?.GetElements<ParametersManagerBrick>();
                if (parameterManagerBricks != null)
                {
                    foreach (ParametersManagerBrick parameterManagerBrick in parameterManagerBricks)
                    {
                        if (parameterManagerBrick.parameterManagerPort.PMId.Equals("AtsOptimum#DEV#Drive#DeviceModule.CD.ParameterModel"))
                        {
                            _deviceParametersManagerPort = parameterManagerBrick.parameterManagerPort;
                            break;
                        }
                    }
                }
            }

            return _deviceParametersManagerPort;
        }

        /// <summary>
        /// Adds a header row followed by five label/value rows. Each value is read by casting the
        /// named attribute to IAttribute and calling AsString, so a missing attribute throws, and
        /// the TopologyDescriptors getter then discards the whole report.
        /// </summary>
        private void AddCharacteristicsDataToPrint()
        {
            if (_driveIdentification != null)
            {
                // Header rows carry the section title, an empty value and the light gray
                // background, while data rows use the two-argument constructor.
                _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_CharacteristicsHeader, string.Empty, _COLOR_LIGHTGRAY));
                _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_Reference,
                                                                     (_driveIdentification.GetAttribute("Drive_Reference") as IAttribute).AsString()));
                _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_Hardware_Type,
                                                                     (_driveIdentification.GetAttribute("Drive_HardwareType") as IAttribute).AsString()));
                // The supply voltage and nominal current rows use labels from the device model
                // when available, and the other rows use fixed resource labels.
                _topologyDescriptorsList?.Add(new TopologyDescriptor(GetSupplyVoltageLabel(),
                                                                     (_driveIdentification.GetAttribute("Drive_Supply Voltage") as IAttribute).AsString()));
                _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_Nominal_Power,
                                                                     (_driveIdentification.GetAttribute("Drive_Nominal Power") as IAttribute).AsString()));
                _topologyDescriptorsList?.Add(new TopologyDescriptor(GetNominalCurrentLabel(),
                                                                     (_driveIdentification.GetAttribute("Drive_Nominal Current") as IAttribute).AsString()));

            }
        }

        /// <summary>
        /// Builds the structure section. The soft starter and internal card blocks come first, then
        /// the display terminal block read from internal card 7, then an option card block when an
        /// option board was identified.
        /// </summary>
        private void AddStructureTableDataToPrint()
        {
            if (_driveIdentification != null)
            {
                _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_StructureHeader, string.Empty, _COLOR_LIGHTGRAY));

                AddSoftStarterInternalCardInfo();

                _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_DisplayTerminalHeader, string.Empty, _COLOR_LIGHTLIGHTGRAY));
                _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_Reference,
                                                                     (_driveIdentification.GetAttribute("Drive_Internal Card 7 Info.Reference") as IAttribute).AsString()));
                _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_Version,
                                                                     (_driveIdentification.GetAttribute("Drive_Internal Card 7 Info.Version") as IAttribute).AsString()));
                _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_Serial_Number,
                                                                     (_driveIdentification.GetAttribute("Drive_Internal Card 7 Info.SerialNumber") as IAttribute).AsString()));
                _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_Checksum,
                                                                     (_driveIdentification.GetAttribute("Drive_Internal Card 7 Info.Checksum") as IAttribute).AsString()));

                // The option card block starts with a sub-header whose value is the card's name,
                // followed by its reference, version, serial number and checksum.
                if (_optionBoard1Identification != null)
                {
                    _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_OptionCard,
                                                                        (_optionBoard1Identification.GetAttribute("OB1_Name") as IAttribute).AsString(), _COLOR_LIGHTLIGHTGRAY));
                    _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_Reference,
                                                                        (_optionBoard1Identification.GetAttribute("OB1_Reference") as IAttribute).AsString()));
                    _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_Version,
                                                                        (_optionBoard1Identification.GetAttribute("OB1_Version") as IAttribute).AsString()));
                    _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_Serial_Number,
                                                                        (_optionBoard1Identification.GetAttribute("OB1_SerialNumber") as IAttribute).AsString()));
                    _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_Checksum,
                                                                        (_optionBoard1Identification.GetAttribute("OB1_Checksum") as IAttribute).AsString()));
                }
            }
        }

        /// <summary>
        /// Adds the soft starter block, then four internal card blocks in this order: control board
        /// (card 1), power board (card 2), safety board (card 8) and embedded communication board
        /// (card 6). Each card block has reference, version, serial number and checksum rows.
        /// </summary>
        private void AddSoftStarterInternalCardInfo()
        {
            if (_driveIdentification != null)
            {
                // The soft starter sub-header uses a literal title and shows the drive reference
                // as its value.
                _topologyDescriptorsList?.Add(new TopologyDescriptor("Soft Starter", (_driveIdentification.GetAttribute("Drive_Reference") as IAttribute).AsString(), _COLOR_LIGHTLIGHTGRAY));
                _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_Serial_Number,
                                                                     (_driveIdentification.GetAttribute("Drive_Product serial number") as IAttribute).AsString()));
                _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_Version,
                                                                   (_driveIdentification.GetAttribute("Drive_Display Firmware Version") as IAttribute).AsString()));

                _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_ControlBoardHeader, string.Empty, _COLOR_LIGHTLIGHTGRAY));
                _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_Reference,
                                                                    (_driveIdentification.GetAttribute("Drive_Internal Card 1 Info.Reference") as IAttribute).AsString()));
                _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_Version,
                                                                    (_driveIdentification.GetAttribute("Drive_Internal Card 1 Info.Version") as IAttribute).AsString()));
                _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_Serial_Number,
                                                                    (_driveIdentification.GetAttribute("Drive_Internal Card 1 Info.SerialNumber") as IAttribute).AsString()));
                _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_Checksum,
                                                                    (_driveIdentification.GetAttribute("Drive_Internal Card 1 Info.Checksum") as IAttribute).AsString()));

                _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_PowerBoardHeader, string.Empty, _COLOR_LIGHTLIGHTGRAY));
                _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_Reference,
                                                                     (_driveIdentification.GetAttribute("Drive_Internal Card 2 Info.Reference") as IAttribute).AsString()));
                _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_Version,
                                                                    (_driveIdentification.GetAttribute("Drive_Internal Card 2 Info.Version") as IAttribute).AsString()));
                _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_Serial_Number,
                                                                    (_driveIdentification.GetAttribute("Drive_Internal Card 2 Info.SerialNumber") as IAttribute).AsString()));
                _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_Checksum,
                                                                    (_driveIdentification.GetAttribute("Drive_Internal Card 2 Info.Checksum") as IAttribute).AsString()));

                _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_SafetyBoardHeader, string.Empty, _COLOR_LIGHTLIGHTGRAY));
                _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_Reference,
                                                                     (_driveIdentification.GetAttribute("Drive_Internal Card 8 Info.Reference") as IAttribute).AsString()));
                _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_Version,
                                                                    (_driveIdentification.GetAttribute("Drive_Internal Card 8 Info.Version") as IAttribute).AsString()));
                _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_Serial_Number,
                                                                    (_driveIdentification.GetAttribute("Drive_Internal Card 8 Info.SerialNumber") as IAttribute).AsString()));
                _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_Checksum,
                                                                    (_driveIdentification.GetAttribute("Drive_Internal Card 8 Info.Checksum") as IAttribute).AsString()));

                _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_EmbeddedCommBoardHeader, string.Empty, _COLOR_LIGHTLIGHTGRAY));
                _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_Reference,
                                                                     (_driveIdentification.GetAttribute("Drive_Internal Card 6 Info.Reference") as IAttribute).AsString()));
                _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_Version,
                                                                    (_driveIdentification.GetAttribute("Drive_Internal Card 6 Info.Version") as IAttribute).AsString()));
                _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_Serial_Number,
                                                                    (_driveIdentification.GetAttribute("Drive_Internal Card 6 Info.SerialNumber") as IAttribute).AsString()));
                _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_Checksum,
                                                                    (_driveIdentification.GetAttribute("Drive_Internal Card 6 Info.Checksum") as IAttribute).AsString()));
            }
        }

        /// <summary>
        /// Builds the communication section: three fixed protocol blocks, each naming "Soft
        /// Starter" as the material and giving an address read from the drive, then an option card
        /// block when one is present. The HMI address comes from internal card 7, the same card
        /// used for the display terminal.
        /// </summary>
        private void AddCommunicationTableDataToPrint()
        {
            if (_driveIdentification != null)
            {
                _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_CommunicationHeader, string.Empty, _COLOR_LIGHTGRAY));

                _topologyDescriptorsList?.Add(new TopologyDescriptor("Modbus TCP/Ethernet IP", string.Empty, _COLOR_LIGHTLIGHTGRAY));
                _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_Material, "Soft Starter"));
                _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_Address,
                                                                     (_driveIdentification.GetAttribute("Drive_Embedded Card Fieldbus Address") as IAttribute).AsString()));

                _topologyDescriptorsList?.Add(new TopologyDescriptor("Modbus Serial", string.Empty, _COLOR_LIGHTLIGHTGRAY));
                _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_Material, "Soft Starter"));
                _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_Address,
                                                                    (_driveIdentification.GetAttribute("Drive_FieldbusAddress") as IAttribute).AsString()));

                _topologyDescriptorsList?.Add(new TopologyDescriptor("Modbus HMI", string.Empty, _COLOR_LIGHTLIGHTGRAY));
                _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_Material, "Soft Starter"));
                _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_Address,
                                                                    (_driveIdentification.GetAttribute("Drive_Internal Card 7 Info.Address") as IAttribute).AsString()));

                // The option card's address comes from the option board's own fieldbus address
                // attribute, not from the drive.
                if (_optionBoard1Identification != null)
                {
                    _topologyDescriptorsList?.Add(new TopologyDescriptor("Option Card",
                                                                         (_optionBoard1Identification.GetAttribute("OB1_Name") as IAttribute).AsString(), _COLOR_LIGHTLIGHTGRAY));
                    _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_Material,
                                                                    "Option Card"));
                    _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_Address,
                                                                        (_optionBoard1Identification.GetAttribute("OB1_FieldbusAddress") as IAttribute).AsString()));
                }
            }
        }

        /// <summary>
        /// Adds the configurations header, the software release and the device name. It does not
        /// depend on the identification fields.
        /// </summary>
        private void AddConfigurationsDataToPrint()
        {
            _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_ConfigurationsHeader, string.Empty, _COLOR_LIGHTGRAY));
            // The release shown is the version of the assembly containing this class, not a value
            // read from the device.
            _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_Software_Release, Assembly.GetExecutingAssembly().GetName().Version.ToString()));
            _topologyDescriptorsList?.Add(new TopologyDescriptor(Properties.Resources.Print_Device_Name, GetDeviceName()));
        }
    }
}
