using System.Collections.Generic;

namespace AtsOptimumDtmModel
{
    /// <summary>
    /// The topology selection the reference filter rules work on (skeleton; see issue 8).
    /// </summary>
    public class AtsOptimumDtmTopologyModel
    {
        public List<string> AvailableFirmwareVersions { get; set; } = new List<string>();
        public List<string> AvailableReferenceList { get; set; } = new List<string>();
        public List<string> AvailableMaxCurrent { get; set; } = new List<string>();
        public List<string> AvailableOptionBoards { get; set; } = new List<string>();
        public string CurrentFirmwareVersion { get; set; }
        public string CurrentReference { get; set; }
        public string CurrentMaxCurrent { get; set; }
        public string SearchedText { get; set; }
    }
}
