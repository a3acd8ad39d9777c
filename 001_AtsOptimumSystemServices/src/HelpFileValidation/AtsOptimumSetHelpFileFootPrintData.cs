/*
 * Supplies the two footprint hash tables that the inherited help-file footprint service works
 * with, one for the programming manual and one for the online help. Each table maps the same six
 * string keys to a brace-wrapped text list of 32 comma-separated byte values. The constructor
 * points the two overridden get-only properties at the public static tables. From construction
 * onward, the values are exposed through those properties rather than passed in by the caller.
 */
using System;
using System.Collections.Generic;
using ArchitectureLayer.Architecture;
using CommonDtmServices.HelpValidation;

namespace AtsOptimumSystemServices.HelpFileValidation
{
    /// <summary>
    /// Impliments Set Help File FootPrint Data Service
    /// </summary>
    public class AtsOptimumSetHelpFileFootPrintData : SetHelpFileFootPrintDataService
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AtsOptimumSetHelpFileFootPrintData"/> class
        /// </summary>
        /// <param name="serviceOwner">The service owner.</param>
        public AtsOptimumSetHelpFileFootPrintData(IArchitectureElement serviceOwner)
            : base(serviceOwner)
        {
            // If an assignment here throws, the exception is absorbed, and any property not yet
            // assigned keeps its default of null.
            try
            {
                // The property receives the static dictionary itself, not a copy. An entry later
                // added to or removed from ProgrammingManualHashKeys is therefore also seen
                // through this property on every existing instance.
                this.ProgrammingManualHashKeyList = AtsOptimumSetHelpFileFootPrintData.ProgrammingManualHashKeys;
                // The online help table is shared in the same way. Its six values appear again, as
                // byte arrays and in the same key order, as the first six entries of
                // PossibleChmHashKeys in the validate service. The programming manual values
                // follow there as entries seven to twelve.
                this.OnlineHelpHashKeyList = AtsOptimumSetHelpFileFootPrintData.OnlineHelpHashKeys;
            }
            catch (Exception)
            {
                // Absorb exception
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the programming manual footprint Hash keys list
        /// </summary>
        protected override Dictionary<string, string> ProgrammingManualHashKeyList { get; }

        /// <summary>
        /// Gets the online help footprint Hash keys list
        /// </summary>
        protected override Dictionary<string, string> OnlineHelpHashKeyList { get; }
        #endregion

        #region Static Field

        /// <summary>
        /// Gets the online help footprint Hash keys list
        /// </summary>
        public static Dictionary<string, string> OnlineHelpHashKeys = new Dictionary<string, string>
                                           {
                                               { "1033", "{193,14,201,153,222,20,86,84,48,160,24,50,127,88,202,52,231,128,108,150,172,184,188,107,65,193,247,143,170,169,92,71}" },
                                               { "1031", "{69,222,139,175,62,32,227,27,34,172,53,121,61,184,170,237,86,139,1,187,150,0,134,38,150,99,210,93,144,175,78,162}" },
                                               { "1034", "{210,213,232,229,19,5,100,117,132,22,139,165,215,100,42,64,65,63,99,128,190,50,70,236,211,143,255,8,163,70,240,183}" },
                                               { "1036", "{184,245,26,123,40,126,51,50,108,218,162,217,208,144,74,5,39,78,101,128,104,181,149,64,5,243,49,213,65,182,229,35}" },
                                               { "1040", "{164,63,133,68,35,221,181,197,230,205,28,84,0,135,110,165,103,202,184,34,134,5,164,83,158,124,2,131,117,32,179,66}" },
                                               { "2052", "{101,211,106,196,181,194,156,89,152,223,50,14,197,245,203,66,179,192,215,70,74,25,5,178,129,197,231,190,210,17,91,64}" },
                                           };

        /// <summary>
        /// Gets the programming manual footprint Hash keys list
        /// </summary>
        public static Dictionary<string, string> ProgrammingManualHashKeys = new Dictionary<string, string>
                                           {
                                               { "1033", "{165,236,95,31,5,6,113,171,245,194,61,33,64,120,194,241,128,68,60,21,51,182,96,121,33,139,137,84,152,220,221,144}" },
                                               { "1031", "{49,12,102,97,188,207,65,73,246,7,216,11,163,242,246,29,179,231,70,70,148,253,135,197,124,81,86,198,93,237,145,137}" },
                                               { "1034", "{171,60,94,90,56,254,24,66,77,5,116,23,219,30,129,252,150,115,96,236,210,210,160,70,221,208,59,87,106,119,57,172}" },
                                               { "1036", "{254,28,65,34,174,2,61,84,87,215,3,93,32,246,182,169,70,177,171,94,226,193,14,42,186,94,44,2,98,94,122,173}" },
                                               { "1040", "{166,206,197,71,23,183,243,231,29,105,229,66,125,148,138,174,78,131,14,59,118,198,60,220,72,94,45,112,34,38,131,5}" },
                                               { "2052", "{13,254,80,248,51,205,191,131,45,64,111,24,170,178,63,60,12,101,2,100,75,187,14,186,6,144,195,230,93,40,110,93}" },
                                           };
        #endregion
    }
}
