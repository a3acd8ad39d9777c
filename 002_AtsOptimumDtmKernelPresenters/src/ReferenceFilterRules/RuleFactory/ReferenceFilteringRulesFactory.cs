/*
 * Builds the named rule sets that drive reference filtering and stores them in one RulesManager.
 * Each context name maps to an ordered list of rule objects. Every rule receives the same topology
 * model and firmware reference collection, so they all read and change shared state. The
 * constructor stores both inputs and then calls InitializeRules, so GetRulesManager returns a
 * manager whose six contexts are already registered. Each context creates its own rule instances,
 * so no rule object is shared between lists.
 */
using AtsOptimumDtmModel;
using AtsOptimumDtmModel.TopologyDataModel;
using RuleEngine;
using System.Collections.Generic;

namespace AtsOptimumDtmKernelPresenters.ReferenceFilterRules.RuleFactory
{
    public class ReferenceFilteringRulesFactory : IRuleEngineFactory
    {
        /// <summary>
        /// The shared topology data that every rule built here reads and changes.
        /// </summary>
        private readonly AtsOptimumDtmTopologyModel _currentTopologyModel;
        private readonly FirmwareReferenceInfoCollection _firmwareReferenceInfoCollection;
        private readonly RulesManager _rulesManager;

        public ReferenceFilteringRulesFactory(AtsOptimumDtmTopologyModel currentTopologyModel, FirmwareReferenceInfoCollection firmwareReferenceInfoCollection)
        {
            // The manager must exist before InitializeRules, because each Initialize method adds
            // to it.
            _rulesManager = new RulesManager();

            _firmwareReferenceInfoCollection = firmwareReferenceInfoCollection;

            // Both fields must be set before InitializeRules, since every rule is built from them;
            // calling it earlier would hand null to each rule.
            _currentTopologyModel = currentTopologyModel;

            InitializeRules();
        }

        public RulesManager GetRulesManager()
        {
            return _rulesManager;
        }

        /// <summary>
        /// The context names passed to AddRule are the keys the manager stores the rule lists
        /// under, so renaming one breaks any lookup by the old name.
        /// </summary>
        void InitializeRules()
        {
            InitializeResetRuleContext();

            InitializeRulesForFirmwareContext();

            InitializeRulesForReferenceContext();

            InitializeRulesForMaxCurrentContext();

            InitializeRuleForSearchReference();

            InitializeRuleForOptionBoard();
        }

        private void InitializeRuleForOptionBoard()
        {
            List<IRule> rules = new List<IRule>()
            {
                new Rules.OptionBoardRuleContext(_currentTopologyModel, _firmwareReferenceInfoCollection)
            };

            // The option board context holds only the option board rule.
            _rulesManager.AddRule(@"OptionBoardRuleContext", rules);
        }

        private void InitializeRuleForSearchReference()
        {
            // The search rule comes first, so the max current rule runs on the reference list the
            // search just narrowed.
            List<IRule> rules = new List<IRule>()
            {               
                new Rules.SearchReferenceRuleContext(_currentTopologyModel, _firmwareReferenceInfoCollection),
                new Rules.MaxCurrentRuleContext(_currentTopologyModel,_firmwareReferenceInfoCollection)
            };

            _rulesManager.AddRule(@"SearchReferenceRuleContext", rules);
        }

        /// <summary>
        /// Intialize rules which are hit on reset
        /// </summary>
        void InitializeResetRuleContext()
        {
            // The reset rule is first so the firmware, reference info, max current and option
            // board rules rebuild from cleared lists and empty selections.
            List<IRule> rules = new List<IRule>()
            {
                new Rules.ResetFilterRuleContext(_currentTopologyModel, _firmwareReferenceInfoCollection),
                new Rules.FirmWareVersionRuleContext(_currentTopologyModel,_firmwareReferenceInfoCollection),
                new Rules.ReferenceInfoRuleContext(_currentTopologyModel, _firmwareReferenceInfoCollection),
                new Rules.MaxCurrentRuleContext(_currentTopologyModel,_firmwareReferenceInfoCollection),
                new Rules.OptionBoardRuleContext(_currentTopologyModel, _firmwareReferenceInfoCollection)

            };

            _rulesManager.AddRule(@"ResetTopologyRuleContext", rules);
        }

        /// <summary>
        /// Intialize the rules which gets triggered for the version context
        /// </summary>
        void InitializeRulesForFirmwareContext()
        {
            // This is the reset list without the reset and firmware version rules, so the chosen
            // firmware is kept while the dependent lists are recomputed.
            List<IRule> rules = new List<IRule>()
            {
                new Rules.ReferenceInfoRuleContext(_currentTopologyModel, _firmwareReferenceInfoCollection),
                new Rules.MaxCurrentRuleContext(_currentTopologyModel,_firmwareReferenceInfoCollection),
                new Rules.OptionBoardRuleContext(_currentTopologyModel, _firmwareReferenceInfoCollection)
            };

            _rulesManager.AddRule(@"FirmwareVersionRuleContext", rules);
        }

        /// <summary>
        /// Intialize the rules which gets triggered for the reference context
        /// </summary>
        void InitializeRulesForReferenceContext()
        {
            // A reference change re-runs only the max current rule.
            List<IRule> rules = new List<IRule>()
            {
                new Rules.MaxCurrentRuleContext(_currentTopologyModel,_firmwareReferenceInfoCollection)
            };

            _rulesManager.AddRule(@"ReferenceRuleContext",  rules);
        }

        /// <summary>
        /// Intialize the rules gets triggered for the max current context
        /// </summary>
        void InitializeRulesForMaxCurrentContext()
        {
            // A max current change re-runs only the reference info rule, the opposite direction
            // from the reference context.
            List<IRule> rules = new List<IRule>()
            {
                new Rules.ReferenceInfoRuleContext(_currentTopologyModel, _firmwareReferenceInfoCollection)
            };

            _rulesManager.AddRule(@"MaxCurrentRuleContext",  rules);
        }
    }
}
