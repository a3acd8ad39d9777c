using System.Collections.Generic;
using AtsOptimumDtmModel;
using AtsOptimumDtmModel.TopologyDataModel;
using RuleEngine;

namespace AtsOptimumDtmKernelPresenters.ReferenceFilterRules.Rules
{
    /// <summary>
    /// Skeleton; see issue 8.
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

        protected IEnumerable<ReferenceInfo> GetListOfReferencesForCurrentFirmware()
        {
            return new List<ReferenceInfo>();
        }
    }
}
