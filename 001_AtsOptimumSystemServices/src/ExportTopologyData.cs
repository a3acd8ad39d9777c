/*
 * Extends the embedded-board export with a row for the option board in slot OB1, in both the
 * structure table and the communication table. SetIdentificationParameter caches the OB1
 * identification parameter from the current topology. The two Populate overrides each append one
 * row after the base has filled its own data, reading values from that cached parameter. Each
 * override swallows exceptions, so a failure ends that step quietly.
 */
using System;
using CommonDtmServices.ExportTopology;
using ArchitectureLayer.Services;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Parameters;
using DD.SysDev.Architecture;

namespace AtsOptimumSystemServices
{
    public class ExportTopologyData : ExportTopologyEmbeddedBoard
    {
        #region Private fields
        private readonly SystemDeviceBrick _systemDeviceBrick;
        private const string OptionCard = "Option Card";
        /// <summary>
        /// Points at the System_Current branch rather than a temporary one, so exported values come
        /// from the current topology.
        /// </summary>
        private readonly string _pathCurrentOb1Identification = "MDL#Topology|CFG#System_Current|CFG#Drive_Current|CFG#OB1_Current|PRM#OB1_Identification|";
        /// <summary>
        /// Stays null until SetIdentificationParameter succeeds; until then every attribute read
        /// returns null instead of throwing.
        /// </summary>
        private IParameter _ob1IdentificationParameter;
        private const string Ob1ReferencePath = "OB1_Reference";
        private const string Ob1NamePath = "OB1_Name";
        private const string Ob1VersionPath = "OB1_Version";
        private const string Ob1Checksum = "OB1_Checksum";
        private const string Ob1SerialNumber = "OB1_SerialNumber";
        private const string Ob1FieldbusAddress = "OB1_FieldbusAddress";
        private const string Ob1Fieldbus = "OB1_Fieldbus";

        #endregion

        #region Constructors

        public ExportTopologyData(IServiceOwner serviceOwner) : base(serviceOwner)
        {
            _systemDeviceBrick = serviceOwner as SystemDeviceBrick;
        }

        #endregion

        #region Protected method

        protected override void PopulateTopologyCommunicationData()
        {
            try
            {
                // Fill internal data.
                base.PopulateTopologyCommunicationData();
                if (CommunicationTableData != null)
                {                    
                    // Appended after the base rows, so the option board row comes last in the
                    // communication table.
                    CommunicationTableData.CommunicationData.Add(GetOptionBoardCommunicationData());
                }
            }
            catch (Exception)
            {
            }
        }

        protected override void PopulateTopologyData()
        {
            try
            {
                // Fill internal data.
                base.PopulateTopologyData();
                PopulateOptionBoardDetails();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Must run before the Populate overrides for OB1 values to appear; if the brick is null or
        /// the element is not an IParameter, the field stays null.
        /// </summary>
        protected override void SetIdentificationParameter()
        {
            try
            {
                base.SetIdentificationParameter();
                _ob1IdentificationParameter = _systemDeviceBrick.ParametersManager.GetElement(_pathCurrentOb1Identification) as IParameter;
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Private method

        private void PopulateOptionBoardDetails()
        {
            if (StructureTableData != null)
            {
                StructureTableData.StructureData.Add(GetOptionBoardStructureData());
            }
        }

        /// <summary>
        /// Returns null when the parameter is missing, the attribute is missing, or the attribute
        /// is not an IExtendedAttribute.
        /// </summary>
        private string GetOptionBoardAttributeValue(string attributeName)
        {
            var attribute = _ob1IdentificationParameter?.GetAttribute(attributeName) as IExtendedAttribute;
            return attribute?.AsString();
        }

        private StructureTableDataModel GetOptionBoardStructureData()
        {
            return new StructureTableDataModel
            {
                Material = GetOptionBoardAttributeValue(Ob1NamePath),
                Reference = GetOptionBoardAttributeValue(Ob1ReferencePath),
                Version = GetFirmwareVersionToDisplay(GetOptionBoardAttributeValue(Ob1VersionPath), true),
                SerialNumber = GetOptionBoardAttributeValue(Ob1SerialNumber),
                CheckSum = GetChecksumValueToDisplay(GetOptionBoardAttributeValue(Ob1Checksum))
            };
        }

        private CommunicationTableDataModel GetOptionBoardCommunicationData()
        {
            // When the fieldbus value is null or empty, the board name is used as the Fieldbus
            // column instead.
            var fieldBusValue = GetOptionBoardAttributeValue(Ob1Fieldbus);
            return new CommunicationTableDataModel
            {
                Fieldbus = !string.IsNullOrEmpty(fieldBusValue) ? fieldBusValue : GetOptionBoardAttributeValue(Ob1NamePath),
                Material = OptionCard,
                Address = GetOptionBoardAttributeValue(Ob1FieldbusAddress)
            };
        }

        #endregion
    }
}
