/*
 * Drives the reference filter rules over an AtsOptimumDtmTopologyModel. Each test sets inputs on
 * the model, runs one named rule context through the RulesManager, and checks the lists and
 * selections the rules leave on that same model. The constructor builds the rules on the catalogue
 * read from a TestSystem kernel and runs the reset context first, so every test starts from the
 * full catalogue. xUnit builds a new instance for each test, so no model state carries over
 * between tests. The last test builds its own small catalogue to check how search results are
 * ordered.
 */
using System.Collections.Generic;
using System.Linq;
using AtsOptimumDtmKernelPresenters.ReferenceFilterRules.RuleFactory;
using AtsOptimumDtmModel;
using AtsOptimumDtmModel.TopologyDataModel;
using RuleEngine;
using Xunit;

namespace AtsOptimum.Tests
{
    public class ReferenceFilterTests
    {
        /// <summary>
        /// Shared with the rules: tests write CurrentReference, CurrentFirmwareVersion,
        /// CurrentMaxCurrent and SearchedText here, while the rules write the Available lists and
        /// may clear the current values.
        /// </summary>
        private readonly AtsOptimumDtmTopologyModel _model = new AtsOptimumDtmTopologyModel();
        private readonly RulesManager _rules;

        /// <summary>As the topology panel does: the rules on the catalogue of the data folder, reset when it opens.</summary>
        public ReferenceFilterTests()
        {
            var catalogue = new ReadFirmwareReferenceConfiguration(TestSystem.Create().Kernel).Collection;
            _rules = new ReferenceFilteringRulesFactory(_model, catalogue).GetRulesManager();
            // Without this reset the Available lists are not filled; after it there are three
            // firmware versions and seven references.
            _rules.ExecuteRules("ResetTopologyRuleContext");
        }

        [Fact]
        public void AFirmwareChangeOffersTheChoicesOfThatFirmware()
        {
            Assert.Equal(new[] { "V1.1IEXX", "V1.2IEXX", "V2.1IEXX" }, _model.AvailableFirmwareVersions);
            Assert.Equal(7, _model.AvailableReferenceList.Count);

            // D17Y is not among the four references of V2.1IEXX, so the firmware change clears
            // CurrentReference to an empty string.
            _model.CurrentFirmwareVersion = "V2.1IEXX";
            _model.CurrentReference = "ATS490D17Y";
            _rules.ExecuteRules("FirmwareVersionRuleContext");

            Assert.Equal(new[] { "ATS490D22Y", "ATS490D38Y", "ATS490C14Y", "ATS490C17Y" }, _model.AvailableReferenceList);
            // The rated currents follow the reference order: D22Y gives 22, D38Y 38, C14Y 140 and
            // C17Y 170.
            Assert.Equal(new[] { "22", "38", "140", "170" }, _model.AvailableMaxCurrent);
            Assert.Equal(new[] { "None", "EtherNet/IP - ModbusTCP", "Profinet", "Profibus DPV1" }, _model.AvailableOptionBoards);
            Assert.Equal(string.Empty, _model.CurrentReference);
        }

        [Fact]
        public void AReferenceNarrowsTheRatedCurrentsAndARatedCurrentTheReferences()
        {
            _model.CurrentReference = "ATS490D22Y";
            _rules.ExecuteRules("ReferenceRuleContext");
            Assert.Equal(new[] { "22" }, _model.AvailableMaxCurrent);

            // Only C11Y is rated 110, so the earlier choice D22Y no longer fits and is cleared.
            _model.CurrentMaxCurrent = "110";
            _rules.ExecuteRules("MaxCurrentRuleContext");
            Assert.Equal(new[] { "ATS490C11Y" }, _model.AvailableReferenceList);
            Assert.Equal(string.Empty, _model.CurrentReference);
        }

        [Fact]
        public void ASearchSelectsOnlyASingleExactMatch()
        {
            // Case is ignored: the text equals ATS490D38Y once upper-cased, so this single exact
            // match becomes the current reference and its 38 the only rating.
            _model.SearchedText = "atS490d38y";
            _rules.ExecuteRules("SearchReferenceRuleContext");
            Assert.Equal("ATS490D38Y", _model.CurrentReference);
            Assert.Equal(new[] { "38" }, _model.AvailableMaxCurrent);

            _model.CurrentFirmwareVersion = "V2.1IEXX";
            // Under V2.1IEXX only D38Y starts with ATS490D3. A single partial match is listed but
            // not selected, and the ratings stay those of the whole firmware.
            _model.SearchedText = "ATS490D3";
            _rules.ExecuteRules("SearchReferenceRuleContext");
            Assert.Equal(new[] { "ATS490D38Y" }, _model.AvailableReferenceList);
            Assert.Equal(string.Empty, _model.CurrentReference);
            Assert.Equal(new[] { "22", "38", "140", "170" }, _model.AvailableMaxCurrent);
        }

        [Fact]
        public void ASearchWithoutMatchClearsReferenceAndRatedCurrentAndAnEmptyOneChangesNothing()
        {
            _model.CurrentReference = "ATS490D22Y";
            _model.CurrentMaxCurrent = "22";
            // An empty search text leaves the list, the reference and the rating as they were.
            _model.SearchedText = string.Empty;
            _rules.ExecuteRules("SearchReferenceRuleContext");
            Assert.Equal(7, _model.AvailableReferenceList.Count);
            Assert.Equal("ATS490D22Y", _model.CurrentReference);
            Assert.Equal("22", _model.CurrentMaxCurrent);

            // No reference contains ATS490X, so the list empties and both selections are cleared.
            _model.SearchedText = "ATS490X";
            _rules.ExecuteRules("SearchReferenceRuleContext");
            Assert.Empty(_model.AvailableReferenceList);
            Assert.Equal(string.Empty, _model.CurrentReference);
            Assert.Equal(string.Empty, _model.CurrentMaxCurrent);
        }

        [Fact]
        public void SearchResultsListTheDFamilyFirst()
        {
            _model.SearchedText = "ATS490";
            _rules.ExecuteRules("SearchReferenceRuleContext");

            // The D family comes first, then the C family in ascending order.
            Assert.Equal(new[] { "ATS490D17Y", "ATS490D22Y", "ATS490D32Y", "ATS490D38Y", "ATS490C11Y", "ATS490C14Y", "ATS490C17Y" },
                _model.AvailableReferenceList);

            // The other families follow in the order of their prefix, whatever the catalogue's order.
            var catalogue = new FirmwareReferenceInfoCollection();
            catalogue.FirmwareVersions.Add("V1.1IEXX");
            // Five references are given out of prefix order, all rated "1" and keyed by their own
            // name; the option-board list for the same firmware is empty.
            catalogue.References["V1.1IEXX"] = new[] { "ATS490M20Y", "ATS490C14Y", "ATS490M10Y", "ATS490D22Y", "ATS490C11Y" }
                .ToDictionary(reference => reference, reference => new ReferenceInfo { Reference = reference, MaxCurrent = "1" });
            catalogue.OptionBoards["V1.1IEXX"] = new List<string>();
            var model = new AtsOptimumDtmTopologyModel();
            // A separate model and rules manager work on this catalogue and are reset before the
            // search, as in the constructor.
            var rules = new ReferenceFilteringRulesFactory(model, catalogue).GetRulesManager();
            rules.ExecuteRules("ResetTopologyRuleContext");
            model.SearchedText = "ATS490";
            rules.ExecuteRules("SearchReferenceRuleContext");

            // D22Y leads, then the C family before the M family, with C11Y before C14Y and M10Y
            // before M20Y.
            Assert.Equal(new[] { "ATS490D22Y", "ATS490C11Y", "ATS490C14Y", "ATS490M10Y", "ATS490M20Y" }, model.AvailableReferenceList);
        }
    }
}
