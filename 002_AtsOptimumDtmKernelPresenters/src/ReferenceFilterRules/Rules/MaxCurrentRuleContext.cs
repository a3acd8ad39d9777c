using AtsOptimumDtmModel;
using AtsOptimumDtmModel.TopologyDataModel;

namespace AtsOptimumDtmKernelPresenters.ReferenceFilterRules.Rules
{
    /// <summary>
    /// Skeleton; see issue 8.
    /// </summary>
    public class MaxCurrentRuleContext : BaseRule
    {
        public MaxCurrentRuleContext(AtsOptimumDtmTopologyModel currentTopology, FirmwareReferenceInfoCollection firmwareReferenceCollection)
            : base(currentTopology, firmwareReferenceCollection)
        {
        }

        public override void Execute()
        {
        }
    }
}
