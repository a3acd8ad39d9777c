using System.Collections.Generic;
using System.Linq;
using AtsOptimumDtmModel;
using AtsOptimumDtmModel.TopologyDataModel;
using RuleEngine;

namespace AtsOptimumDtmKernelPresenters.ReferenceFilterRules.Rules
{
    /// <summary>
    /// A rule of the reference filter: it narrows one choice of the topology model from the
    /// catalogue and the other choices made. No firmware version chosen means every version of the
    /// catalogue.
    /// </summary>
    public abstract class BaseRule : IRule
    {
        protected BaseRule(AtsOptimumDtmTopologyModel currentTopology, FirmwareReferenceInfoCollection firmwareReferenceCollection)
        {
            CurrentTopologyData = currentTopology;
            FirmwareReferenceCollection = firmwareReferenceCollection;
        }

        protected AtsOptimumDtmTopologyModel CurrentTopologyData { get; }
        protected FirmwareReferenceInfoCollection FirmwareReferenceCollection { get; }

        public abstract void Execute();

        /// <summary>
        /// The chosen firmware version, or every version of the catalogue, oldest first, when none
        /// is chosen; a version the catalogue does not hold gives none.
        /// </summary>
        protected IEnumerable<string> GetCurrentFirmwareVersions()
        {
            string firmwareVersion = CurrentTopologyData.CurrentFirmwareVersion;
            return FirmwareReferenceCollection.FirmwareVersions
                .Where(version => string.IsNullOrEmpty(firmwareVersion) || version == firmwareVersion);
        }

        /// <summary>
        /// The catalogue references of the current firmware versions; a reference of several
        /// versions comes once for each.
        /// </summary>
        protected IEnumerable<ReferenceInfo> GetListOfReferencesForCurrentFirmware()
        {
            return GetCurrentFirmwareVersions().SelectMany(version => FirmwareReferenceCollection.References[version].Values);
        }
    }
}
