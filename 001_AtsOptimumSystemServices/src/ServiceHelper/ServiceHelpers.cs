/*
 * Control parameters and their groups, identified by string ids and flagged when the UI may not
 * change them.
 */
using System.Collections.Generic;

namespace AtsOptimumSystemServices.ServiceHelper
{
    public class ControlParameterGroup : System.IEquatable<ControlParameterGroup>
    {
        public string Id { get; set; }
        public bool LockedForUiChanges { get; set; }

        public List<ControlParameter> ControlParameters { get; set; }


        /// <summary>
        /// Equality uses only Id, compared ordinally; this instance's Id must not be null.
        /// </summary>
        public bool Equals(ControlParameterGroup other)
        {
            return other != null && Id.Equals(other.Id);
        }
    }

    public class ControlParameter : System.IEquatable<ControlParameter>
    {
        public string Id { get; set; }
        public string Value { get; set; }
        public bool LockedForUiChanges { get; set; }

        public bool Equals(ControlParameter other)
        {
            return other != null && Id.Equals(other.Id);
        }
    }
}
