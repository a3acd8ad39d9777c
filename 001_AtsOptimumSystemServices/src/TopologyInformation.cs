/*
 * Holds one topology snapshot, with reference, firmware, slot A and standard mode, and compares
 * two snapshots field by field.
 */
using System;

namespace AtsOptimumSystemServices
{
    [Serializable]
    public class TopologyInformation
    {
        #region Public

        public string Reference { get; set; }
        public string FirmwareVersion { get; set; }
        public string FWToUpdate { get; set; }
        public string SlotA { get; set; }
        public string SlotAName { get; set; }
        public UInt16 MLFAValue { get; set; }

        private bool? _standardMode;

        public bool? IsStandardMode
        {
            get { return _standardMode; }
            set { _standardMode = value; }
        }

        #endregion

        #region Operation

        /// <summary>
        /// Requires Reference, FirmwareVersion and SlotAName to be non-null and equal, and
        /// IsStandardMode to be equal, where both null counts as equal; FWToUpdate, SlotA and
        /// MLFAValue are ignored. A null field on this side fails even if the other side is also
        /// null.
        /// </summary>
        public bool IsExactMatch(TopologyInformation referenceTopologyInfo)
        {
            var success = true;
            if (Reference == null || !Reference.Equals(referenceTopologyInfo.Reference))
            {
                success = false;
            }
            else if (FirmwareVersion == null || !FirmwareVersion.Equals(referenceTopologyInfo.FirmwareVersion))
            {
                success = false;
            }
            else if (SlotAName == null || !SlotAName.Equals(referenceTopologyInfo.SlotAName))
            {
                success = false;
            }
            else if (!IsStandardMode.Equals(referenceTopologyInfo.IsStandardMode))
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Null or a different runtime type gives false and the same reference gives true;
        /// otherwise IsExactMatch decides, and any exception it throws yields false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var isEqual = false;
            try
            {
                // If parameter is null return false.
                if (obj == null)
                {
                    isEqual = false;
                }
                // If parameter is the same object reference, then the underlying objects are equal.
                else if (ReferenceEquals(this, obj))
                {
                    isEqual = true;
                }
                // If parameter is not of the same type, then we cannot compare.
                else if (obj.GetType() != GetType())
                {
                    isEqual = false;
                }
                else
                {
                    isEqual = IsExactMatch((TopologyInformation)obj);
                }
            }
            catch (Exception)
            {
            }

            return isEqual;
        }

        #endregion

    }
}
