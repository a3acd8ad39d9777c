using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AtsOptimumDtmModel;
using AtsOptimumDtmModel.TopologyDataModel;

namespace AtsOptimumDtmKernelPresenters.ReferenceFilterRules.Rules
{
    /// <summary>
    /// Offers the rated currents, lowest first, of the current firmware's references, or only the
    /// chosen reference's. A reference the current firmware does not hold is dropped and narrows
    /// nothing; a chosen rated current that is no longer offered is cleared.
    /// </summary>
    public class MaxCurrentRuleContext : BaseRule
    {
        public MaxCurrentRuleContext(AtsOptimumDtmTopologyModel currentTopology, FirmwareReferenceInfoCollection firmwareReferenceCollection)
            : base(currentTopology, firmwareReferenceCollection)
        {
        }

        public override void Execute()
        {
            try
            {
                List<ReferenceInfo> references = GetListOfReferencesForCurrentFirmware().ToList();
                string currentReference = CurrentTopologyData.CurrentReference;

                if (references.Any(reference => reference.Reference == currentReference))
                {
                    references = references.Where(reference => reference.Reference == currentReference).ToList();
                }
                else
                {
                    CurrentTopologyData.CurrentReference = string.Empty;
                }

                CurrentTopologyData.AvailableMaxCurrent.Clear();
                CurrentTopologyData.AvailableMaxCurrent.AddRange(references.Select(reference => reference.MaxCurrent).Distinct()
                    .OrderBy(maxCurrent => decimal.Parse(maxCurrent, CultureInfo.InvariantCulture)));

                if (!CurrentTopologyData.AvailableMaxCurrent.Contains(CurrentTopologyData.CurrentMaxCurrent))
                {
                    CurrentTopologyData.CurrentMaxCurrent = string.Empty;
                }
            }
            catch (Exception) { }
        }
    }
}
