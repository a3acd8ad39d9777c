/*
 * Unlike the other filter rules, this one does not narrow by the chosen firmware version: it
 * replaces the model's version choices with the catalogue's whole list, so a chosen version never
 * hides the others.
 */
using System;
using AtsOptimumDtmModel;
using AtsOptimumDtmModel.TopologyDataModel;

namespace AtsOptimumDtmKernelPresenters.ReferenceFilterRules.Rules
{
    /// <summary>
    /// Offers every firmware version of the catalogue, oldest first.
    /// </summary>
    public class FirmWareVersionRuleContext : BaseRule
    {
        public FirmWareVersionRuleContext(AtsOptimumDtmTopologyModel currentTopology, FirmwareReferenceInfoCollection firmwareReferenceCollection)
            : base(currentTopology, firmwareReferenceCollection)
        {
        }

        public override void Execute()
        {
            try
            {
                // Clearing first keeps repeated runs from piling up duplicate versions.
                CurrentTopologyData.AvailableFirmwareVersions.Clear();
                CurrentTopologyData.AvailableFirmwareVersions.AddRange(FirmwareReferenceCollection.FirmwareVersions);
            }
            catch (Exception) { }
        }
    }
}
