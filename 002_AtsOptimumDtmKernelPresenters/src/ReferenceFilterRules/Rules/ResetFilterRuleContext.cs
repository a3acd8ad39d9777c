/*
 * Clears the filtering state in the shared topology data. It empties the available firmware, max
 * current and reference lists, skipping any that are null, and sets the three current selections
 * to empty strings. Any exception is swallowed, so a failure partway leaves the earlier steps
 * applied.
 */
using AtsOptimumDtmModel;
using AtsOptimumDtmModel.TopologyDataModel;
using System;

namespace AtsOptimumDtmKernelPresenters.ReferenceFilterRules.Rules
{
    public class ResetFilterRuleContext : BaseRule
    {
        public ResetFilterRuleContext(AtsOptimumDtmTopologyModel currentTopology, FirmwareReferenceInfoCollection firmWareReferenceCollection)
            : base(currentTopology, firmWareReferenceCollection)
        {

        }


        public override void Execute()
        {
            try
            {
                // The lists are cleared in place rather than replaced, so any holder of the same
                // list object also sees it empty.
                CurrentTopologyData.AvailableFirmwareVersions?.Clear();

                CurrentTopologyData.AvailableMaxCurrent?.Clear();

                CurrentTopologyData.AvailableReferenceList?.Clear();

                CurrentTopologyData.CurrentFirmwareVersion = string.Empty;

                CurrentTopologyData.CurrentMaxCurrent = string.Empty;

                CurrentTopologyData.CurrentReference = string.Empty;

            }
            catch (Exception) { }
        }

    }
}
