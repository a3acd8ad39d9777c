using System;
using System.Collections.Generic;
using System.Linq;
using AtsOptimumDtmModel;
using AtsOptimumDtmModel.TopologyDataModel;

namespace AtsOptimumDtmKernelPresenters.ReferenceFilterRules.Rules
{
    /// <summary>
    /// Offers the references of the current firmware that have the chosen rated current. A rated
    /// current that none of them has is dropped and narrows nothing; a chosen reference that is no
    /// longer offered is cleared.
    /// </summary>
    public class ReferenceInfoRuleContext : BaseRule
    {
        public ReferenceInfoRuleContext(AtsOptimumDtmTopologyModel currentTopology, FirmwareReferenceInfoCollection firmwareReferenceCollection)
            : base(currentTopology, firmwareReferenceCollection)
        {
        }

        public override void Execute()
        {
            try
            {
                List<ReferenceInfo> references = GetListOfReferencesForCurrentFirmware().ToList();
                string maxCurrent = CurrentTopologyData.CurrentMaxCurrent;

                if (references.Any(reference => reference.MaxCurrent == maxCurrent))
                {
                    references = references.Where(reference => reference.MaxCurrent == maxCurrent).ToList();
                }
                else
                {
                    CurrentTopologyData.CurrentMaxCurrent = string.Empty;
                }

                CurrentTopologyData.AvailableReferenceList = references.Select(reference => reference.Reference).Distinct().ToList();

                if (!CurrentTopologyData.AvailableReferenceList.Contains(CurrentTopologyData.CurrentReference))
                {
                    CurrentTopologyData.CurrentReference = string.Empty;
                }
            }
            catch (Exception) { }
        }
    }
}
