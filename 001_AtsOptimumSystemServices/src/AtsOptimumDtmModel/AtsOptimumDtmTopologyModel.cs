using System.Collections.Generic;

namespace AtsOptimumDtmModel
{
    /// <summary>
    /// The topology selection the reference filter rules work on: the choices offered for the
    /// firmware version, the reference, the rated current and the option board, the firmware
    /// version, reference and rated current chosen, and the text typed in the reference search.
    /// An empty choice does not narrow the others.
    /// </summary>
    public class AtsOptimumDtmTopologyModel
    {
        public List<string> AvailableFirmwareVersions { get; } = new List<string>();
        public List<string> AvailableReferenceList { get; set; } = new List<string>();
        public List<string> AvailableMaxCurrent { get; } = new List<string>();
        public List<string> AvailableOptionBoards { get; } = new List<string>();
        public string CurrentFirmwareVersion { get; set; }
        public string CurrentReference { get; set; }
        public string CurrentMaxCurrent { get; set; }
        public string SearchedText { get; set; }
    }
}
