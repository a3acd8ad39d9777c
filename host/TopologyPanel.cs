using System.Collections.Generic;
using System.Linq;
using AtsOptimumDtmKernelPresenters.ReferenceFilterRules.RuleFactory;
using AtsOptimumDtmModel;
using AtsOptimumDtmModel.TopologyDataModel;
using RuleEngine;
using Stubs;

namespace AtsOptimumHost
{
    /// <summary>
    /// --filter: runs a reference filter chain as the host's topology panel does. The panel creates
    /// the rules on a topology model and the catalogue, runs the reset chain when it opens, takes the
    /// user's choices (firmware=, reference=, current=, search=) and runs the named chain; the result
    /// is the model after it.
    /// </summary>
    internal static class TopologyPanel
    {
        private const string ResetChain = "ResetTopologyRuleContext";

        public static object Filter(StandInHost host, string[] arguments)
        {
            var model = new AtsOptimumDtmTopologyModel();
            var catalogue = new ReadFirmwareReferenceConfiguration(host.Kernel).Collection;
            RulesManager rules = new ReferenceFilteringRulesFactory(model, catalogue).GetRulesManager();
            if (arguments.Length == 0 || !rules.Rules.ContainsKey(arguments[0]))
            {
                return "Chains: " + string.Join(", ", rules.Rules.Keys);
            }

            rules.ExecuteRules(ResetChain);
            foreach (var choice in arguments.Skip(1).Select(argument => argument.Split(new[] { '=' }, 2)))
            {
                var value = choice.Length > 1 ? choice[1] : string.Empty;
                switch (choice[0])
                {
                    case "firmware":
                        model.CurrentFirmwareVersion = value;
                        break;
                    case "reference":
                        model.CurrentReference = value;
                        break;
                    case "current":
                        model.CurrentMaxCurrent = value;
                        break;
                    case "search":
                        model.SearchedText = value;
                        break;
                    default:
                        return "Unknown choice " + choice[0] + "; choices: firmware, reference, current, search";
                }
            }
            rules.ExecuteRules(arguments[0]);

            return new List<string>
            {
                "Firmware versions: " + string.Join(", ", model.AvailableFirmwareVersions),
                "References: " + string.Join(", ", model.AvailableReferenceList),
                "Rated currents: " + string.Join(", ", model.AvailableMaxCurrent),
                "Option boards: " + string.Join(", ", model.AvailableOptionBoards),
                "Firmware version = " + model.CurrentFirmwareVersion,
                "Reference = " + model.CurrentReference,
                "Rated current = " + model.CurrentMaxCurrent
            };
        }
    }
}
