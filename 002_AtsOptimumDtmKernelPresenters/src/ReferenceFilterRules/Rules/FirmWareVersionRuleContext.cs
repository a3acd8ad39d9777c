using AtsOptimumDtmModel;
using AtsOptimumDtmModel.TopologyDataModel;

namespace AtsOptimumDtmKernelPresenters.ReferenceFilterRules.Rules
{
    /// <summary>
    /// Skeleton; see issue 8.
    /// </summary>
    public class FirmWareVersionRuleContext : BaseRule
    {
        public FirmWareVersionRuleContext(AtsOptimumDtmTopologyModel currentTopology, FirmwareReferenceInfoCollection firmwareReferenceCollection)
            : base(currentTopology, firmwareReferenceCollection)
        {
        }

        public override void Execute()
        {
        }
    }
}
