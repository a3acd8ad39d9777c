/*
 * Rebuilds the model's option board choices from the boards of each firmware version
 * GetCurrentFirmwareVersions yields: the chosen one, or every one when none is chosen.
 */
using System;
using System.Linq;
using AtsOptimumDtmModel;
using AtsOptimumDtmModel.TopologyDataModel;

namespace AtsOptimumDtmKernelPresenters.ReferenceFilterRules.Rules
{
    /// <summary>
    /// Offers the option boards the current firmware supports.
    /// </summary>
    public class OptionBoardRuleContext : BaseRule
    {
        public OptionBoardRuleContext(AtsOptimumDtmTopologyModel currentTopology, FirmwareReferenceInfoCollection firmwareReferenceCollection)
            : base(currentTopology, firmwareReferenceCollection)
        {
        }

        public override void Execute()
        {
            try
            {
                CurrentTopologyData.AvailableOptionBoards.Clear();
                // Distinct keeps a board listed under several versions once; a chosen version
                // missing from the catalogue yields no boards.
                CurrentTopologyData.AvailableOptionBoards.AddRange(GetCurrentFirmwareVersions()
                    .SelectMany(version => FirmwareReferenceCollection.OptionBoards[version]).Distinct());
            }
            catch (Exception) { }
        }
    }
}
