// Stand-in for the host framework's rule engine and "My Device" presenter bases: the rules manager
// runs a named rule chain, and the presenter bases do the host's part of the My Device panel (they
// read the identification attributes of the Current topology of the system device handed over by
// the panel container, and call the hooks the plug-in overrides).
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DD.SysDev.Architecture;

namespace RuleEngine
{
    public interface IRule
    {
        void Execute();
    }

    public interface IRuleEngineFactory
    {
        RulesManager GetRulesManager();
    }

    /// <summary>Keeps the named rule chains; the host's panel runs one by name when the user changes a choice.</summary>
    public class RulesManager
    {
        public Dictionary<string, List<IRule>> Rules { get; } = new Dictionary<string, List<IRule>>();

        public void AddRule(string contextName, List<IRule> rules) => Rules[contextName] = rules;

        /// <summary>Runs the rules of the chain in list order.</summary>
        public void ExecuteRules(string contextName) => Rules[contextName].ForEach(rule => rule.Execute());
    }
}

namespace CommonDtmShared.MyDevice
{
    /// <summary>A row of the My Device information table.</summary>
    public class DeviceInformationStructureModel
    {
        public enum Alignment
        {
            Left,
            Center
        }

        public string Material { get; set; }
        public string Slot { get; set; }
        public bool CanBeHidden { get; set; }
        public Image HelpLinkOpen { get; set; }
        public Image HelpLinkUpload { get; set; }
        public Alignment DataAlignment { get; set; }
        public string Reference { get; set; }
        public string Version { get; set; }
        public string SerialNumber { get; set; }
    }

    /// <summary>An entry of the My Device communication table.</summary>
    public class DeviceCommunicationStructureModel
    {
        public string Name { get; set; }
        public string Protocol { get; set; }
        public string Address { get; set; }
    }
}

namespace CommonDtmPresenter.MyDevice.InformationTopology
{
    using CommonDtmShared.MyDevice;

    /// <summary>Reads the Current topology of the system device the panel container hands over.</summary>
    public abstract class MyDeviceBusinessPresenter
    {
        private const string DrivePath = "MDL#Topology|CFG#System_Current|CFG#Drive_Current|PRM#Drive_Identification|ATB#";
        private const string Ob1Path = "MDL#Topology|CFG#System_Current|CFG#Drive_Current|CFG#OB1_Current|PRM#OB1_Identification|ATB#";

        public SystemDeviceBrick SystemDevice { get; set; }

        protected string Drive(string attribute) => SystemDevice?.ParametersManager.GetAttribute(DrivePath + attribute)?.AsString();

        protected string OptionBoard(string attribute) => SystemDevice?.ParametersManager.GetAttribute(Ob1Path + attribute)?.AsString();
    }

    public abstract class HelpDocumentBusinessPresenter
    {
        protected Dictionary<string, string> _fieldbusReferenceAndHelpFileReferenceDict;

        protected abstract bool InitializeHelpFile();

        /// <summary>The option board references that have a help document; none when InitializeHelpFile fails.</summary>
        public List<string> GetHelpReferences()
        {
            return InitializeHelpFile() && _fieldbusReferenceAndHelpFileReferenceDict != null
                ? _fieldbusReferenceAndHelpFileReferenceDict.Keys.ToList()
                : new List<string>();
        }
    }

    public abstract class MyDeviceEmbeddedBoardCommunicationBusinessPresenter : MyDeviceBusinessPresenter
    {
        protected abstract int IndexEmb { get; }
        protected abstract int IndexModbusFieldbus { get; }
        protected abstract int IndexModbusHMI { get; }
        protected abstract int IndexOb1 { get; }

        /// <summary>The embedded, Modbus fieldbus, Modbus HMI and option board entries, each at the index the subclass gives.</summary>
        public DeviceCommunicationStructureModel[] GetCommunication()
        {
            var entries = new DeviceCommunicationStructureModel[new[] { IndexEmb, IndexModbusFieldbus, IndexModbusHMI, IndexOb1 }.Max() + 1];
            entries[IndexEmb] = new DeviceCommunicationStructureModel
            {
                Name = "Embedded",
                Protocol = Drive("Drive_Embedded Card Fieldbus"),
                Address = Drive("Drive_Embedded Card Fieldbus Address")
            };
            entries[IndexModbusFieldbus] = new DeviceCommunicationStructureModel { Name = "Modbus fieldbus", Address = Drive("Drive_FieldbusAddress") };
            entries[IndexModbusHMI] = new DeviceCommunicationStructureModel { Name = "Modbus HMI", Address = Drive("Drive_Internal Card 7 Info.Address") };
            entries[IndexOb1] = new DeviceCommunicationStructureModel
            {
                Name = "Option board 1",
                Protocol = OptionBoard("OB1_Fieldbus"),
                Address = OptionBoard("OB1_FieldbusAddress")
            };
            return entries;
        }
    }

    public abstract class MyDeviceInformationEmbeddedCommBusinessPresenter : MyDeviceBusinessPresenter
    {
        private readonly List<DeviceInformationStructureModel> _rows = new List<DeviceInformationStructureModel>();

        protected abstract int RowEmbeddedBoard { get; }
        protected abstract int RowDisplayTerminal { get; }
        protected abstract int RowOb1 { get; }
        protected abstract int RowSafetyBoard { get; }

        /// <summary>
        /// The rows of the table: InitializeDeviceInformation adds them, then each is filled from the
        /// identification attributes, the subclass's boards at the rows it gives.
        /// </summary>
        public List<DeviceInformationStructureModel> GetDeviceInformation()
        {
            _rows.Clear();
            InitializeDeviceInformation();
            Fill(_rows[0], Drive("Drive_Reference"), Drive("Drive_Firmware Version"), Drive("Drive_Product serial number"));
            FillCard(_rows[1], 1);
            FillCard(_rows[2], 2);
            FillCard(_rows[RowSafetyBoard], 8);
            FillCard(_rows[RowEmbeddedBoard], 6);
            FillCard(_rows[RowDisplayTerminal], 7);
            _rows[RowOb1].Material = OptionBoard("OB1_Name");
            Fill(_rows[RowOb1], OptionBoard("OB1_Reference"), OptionBoard("OB1_Version"), OptionBoard("OB1_SerialNumber"));
            return _rows;
        }

        /// <summary>The base rows 0 to 2: the soft starter, its control board and its power board.</summary>
        protected virtual void InitializeDeviceInformation()
        {
            AddDeviceInformation(new DeviceInformationStructureModel { Material = "Soft Starter" });
            AddDeviceInformation(new DeviceInformationStructureModel { Material = "Control Board" });
            AddDeviceInformation(new DeviceInformationStructureModel { Material = "Power Board" });
        }

        protected void AddDeviceInformation(DeviceInformationStructureModel information)
        {
            _rows.Add(information);
        }

        private void FillCard(DeviceInformationStructureModel row, int card)
        {
            var prefix = "Drive_Internal Card " + card + " Info.";
            Fill(row, Drive(prefix + "Reference"), Drive(prefix + "Version"), Drive(prefix + "SerialNumber"));
        }

        private static void Fill(DeviceInformationStructureModel row, string reference, string version, string serialNumber)
        {
            row.Reference = reference;
            row.Version = version;
            row.SerialNumber = serialNumber;
        }
    }
}
