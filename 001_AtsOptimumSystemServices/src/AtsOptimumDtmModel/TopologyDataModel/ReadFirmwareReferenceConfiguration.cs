using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ArchitectureLayer.Architecture;

namespace AtsOptimumDtmModel.TopologyDataModel
{
    /// <summary>
    /// A drive reference of the catalogue and its rated current.
    /// </summary>
    public class ReferenceInfo
    {
        public string Reference { get; set; }
        public string MaxCurrent { get; set; }
    }

    /// <summary>
    /// The catalogue: for each supported firmware version, oldest first, its references by name and
    /// the option boards it supports.
    /// </summary>
    public class FirmwareReferenceInfoCollection
    {
        public List<string> FirmwareVersions { get; } = new List<string>();
        public Dictionary<string, Dictionary<string, ReferenceInfo>> References { get; } = new Dictionary<string, Dictionary<string, ReferenceInfo>>();
        public Dictionary<string, List<string>> OptionBoards { get; } = new Dictionary<string, List<string>>();
    }

    /// <summary>
    /// Reads the catalogue from data\TopologyFiles\ReferenceFilterConfiguration: Firmware elements
    /// (version) holding Reference (id, maxCurrent) and OptionBoard (name) elements.
    /// </summary>
    public class ReadFirmwareReferenceConfiguration
    {
        private const string ConfigurationFile = "data\\TopologyFiles\\ReferenceFilterConfiguration";

        public ReadFirmwareReferenceConfiguration(Kernel kernel)
        {
            Collection = new FirmwareReferenceInfoCollection();
            foreach (var firmware in XDocument.Load(kernel.GetFullAbsoluteDataPath(null, ConfigurationFile)).Root.Elements("Firmware"))
            {
                var version = (string)firmware.Attribute("version");
                Collection.FirmwareVersions.Add(version);
                Collection.References[version] = firmware.Elements("Reference").ToDictionary(
                    reference => (string)reference.Attribute("id"),
                    reference => new ReferenceInfo { Reference = (string)reference.Attribute("id"), MaxCurrent = (string)reference.Attribute("maxCurrent") });
                Collection.OptionBoards[version] = firmware.Elements("OptionBoard").Select(board => (string)board.Attribute("name")).ToList();
            }
        }

        public FirmwareReferenceInfoCollection Collection { get; }

        /// <summary>
        /// A new list on each call, oldest version first.
        /// </summary>
        public List<string> GetSupportedFirmwareVersions()
        {
            return new List<string>(Collection.FirmwareVersions);
        }

        public bool ValidateReference(string reference)
        {
            return Collection.References.Values.Any(references => references.ContainsKey(reference));
        }

        /// <summary>
        /// The rated current of a catalogue reference; null for a reference the catalogue does not
        /// hold, an empty or null one included.
        /// </summary>
        public string GetMaxCurrentForReference(string reference)
        {
            return reference == null ? null : Collection.References.Values.FirstOrDefault(candidates => candidates.ContainsKey(reference))?[reference].MaxCurrent;
        }
    }
}
