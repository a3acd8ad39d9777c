/*
 * Narrows the available references to those for the current firmware that begin with the search
 * text. The results are kept without duplicates, ordered by ReferenceCompare, and written back to
 * the shared topology data. The current reference is then set, cleared or left alone depending on
 * how many matches there are. An empty search text changes nothing, and any exception ends the
 * rule silently with whatever it had already written.
 */
using AtsOptimumDtmModel;
using AtsOptimumDtmModel.TopologyDataModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace AtsOptimumDtmKernelPresenters.ReferenceFilterRules.Rules
{
    public class SearchReferenceRuleContext : BaseRule
    {
        public SearchReferenceRuleContext(AtsOptimumDtmTopologyModel currentTopology, FirmwareReferenceInfoCollection firmwareReferenceCollection)
            : base(currentTopology, firmwareReferenceCollection)
        {

        }


        public override void Execute()
        {
            try
            {
                // The text is uppercased with the invariant culture, so a lowercase search still
                // matches uppercase references; a reference stored in lowercase would not match.
                string searchedValue = CurrentTopologyData.SearchedText.ToUpper(CultureInfo.InvariantCulture);

                List<string> referenceList = new List<string>();

                // The candidates come from the base rule's firmware-based lookup, not from the
                // whole collection.
                IEnumerable<ReferenceInfo> firmwareReferenceList = GetListOfReferencesForCurrentFirmware();

                if (!string.IsNullOrEmpty(searchedValue))
                {
                    foreach (ReferenceInfo reference in firmwareReferenceList)
                    {
                        // StartsWith(string) compares using the current culture. The Contains
                        // check keeps a reference that appears several times to one entry.
                        if (reference.Reference.StartsWith(searchedValue) && !referenceList.Contains(reference.Reference))
                        {
                            referenceList.Add(reference.Reference);
                        }

                    }

                    referenceList.Sort(new ReferenceCompare(StringComparer.InvariantCulture));

                    // The property gets a new list object rather than having the old one changed
                    // in place.
                    CurrentTopologyData.AvailableReferenceList = referenceList;

                    // For example, with references AB1 and AB12, searching AB1 gives two matches
                    // and leaves CurrentReference unchanged. Searching AB12 gives one match equal
                    // to the text, so it is selected. Searching AB gives no exact match, so with
                    // one result it would be cleared.
                    if (CurrentTopologyData.AvailableReferenceList.Count == 1)
                    {
                        if (CurrentTopologyData.AvailableReferenceList[0].Equals(searchedValue))
                        {
                            CurrentTopologyData.CurrentReference = CurrentTopologyData.AvailableReferenceList[0];
                        }
                        else
                        {
                            CurrentTopologyData.CurrentReference = string.Empty;
                        }
                    }

                    // With no matches, the max current is cleared along with the reference.
                    if (CurrentTopologyData.AvailableReferenceList.Count < 1)
                    {
                        CurrentTopologyData.CurrentReference = string.Empty;
                        CurrentTopologyData.CurrentMaxCurrent = string.Empty;
                    }
                }
            }
            catch (Exception) { }
        }



        /// <summary>
        /// Orders references by their "ATS490" plus one letter prefix, putting the family ending in
        /// "D" first and the other families in prefix order, then falls back to plain comparison
        /// within the same family.
        /// </summary>
        class ReferenceCompare : IComparer<string>
        {
            /// <summary>
            /// This comparer decides order within a family and between prefixes that do not end in
            /// D.
            /// </summary>
            private readonly IComparer<string> _baseComparer;

            public ReferenceCompare(IComparer<string> baseComparer)
            {
                try
                {

                    _baseComparer = baseComparer;
                }
                catch (Exception) { }
            }
            /// <summary>
            /// For example, a string containing ATS490D against one containing ATS490C returns -1,
            /// so the D family comes first. A string with no such prefix has an empty match value,
            /// so it sorts before any prefixed string unless that prefix ends in D.
            /// </summary>
            public int Compare(string str1, string str2)
            {
                int result = 0;
                try
                {
                    if (str1 != null && str2 != null)
                    {
                        Match compareValue1 = Regex.Match(str1, "ATS490[a-zA-Z]");
                        Match compareValue2 = Regex.Match(str2, "ATS490[a-zA-Z]");
                        // When neither prefix ends in "D" but the prefixes differ, the prefixes
                        // decide, so the families keep one order whatever the input order.
                        if (_baseComparer.Compare(compareValue1.Value, compareValue2.Value) != 0)
                        {
                            // EndsWith("D") is case-sensitive, so a prefix ending in lowercase d
                            // gets no priority.
                            if (compareValue1.ToString().EndsWith("D"))
                            {
                                result = -1;
                            }
                            else
                            {
                                if (compareValue2.ToString().EndsWith("D"))
                                {
                                    result = 1;
                                }
                                else
                                {
                                    result = _baseComparer.Compare(compareValue1.Value, compareValue2.Value);
                                }
                            }
                        }
                        else
                        {
                            // Equal prefixes, including two strings that both lack one, fall back
                            // to comparing the whole strings.
                            result = _baseComparer.Compare(str1, str2);
                        }
                    }
                }
                catch (NullReferenceException)
                {
                }
                catch (Exception)
                {

                }

                // A null argument or an exception gives 0, so those strings count as equal.
                return result;
            }

        }
    }
}
