/*
 * Reads and writes drive identification attributes in the system device's Topology parameter
 * model, mostly under the temp drive identification path. ParseCompatData turns a raw compat block
 * into 16-bit words. UpdateTopologyData writes the first seventeen of those words to the
 * attributes in _compatAttributes and then sets fixed family and standard-mode values.
 * UpdateOptionBoardFieldbus then maps the option board code stored in the O1CT attribute to a
 * fieldbus name and writes it to the temp and current option-board paths. Each public method
 * swallows exceptions, so a failure part way leaves earlier writes in place.
 */
using AtsOptimumDtmModel.TopologyDataModel;
using AtsOptimumSystemServices.Properties;
using ParametersManager.Architecture;
using System;
using System.Collections.Generic;
using System.Linq;
using DD.SysDev.Architecture;

namespace AtsOptimumSystemServices.ServiceHelper
{
    public class ImportDataHandler
    {
        /// <summary>
        /// Held as IDeviceBrick even though the constructor takes a SystemDeviceBrick; only
        /// ParametersManager is used.
        /// </summary>
        private readonly IDeviceBrick _systemDeviceBrick;
        private const string TempOb1FieldbusPath = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|CFG#OB1_Temp|PRM#OB1_Identification|ATB#OB1_Fieldbus";
        private const string CurrentOb1FieldbusPath = "MDL#Topology|CFG#System_Current|CFG#Drive_Current|CFG#OB1_Current|PRM#OB1_Identification|ATB#OB1_Fieldbus";
        /// <summary>
        /// The legacy paths lack the System_Temp or System_Current level that the new paths above
        /// include.
        /// </summary>
        private const string TempOb1FieldbusPathLegacy = "MDL#Topology|CFG#Drive_Temp|CFG#OB1_Temp|PRM#OB1_Identification|ATB#OB1_Fieldbus";
        private const string CurrentOb1FieldbusPathLegacy = "MDL#Topology|CFG#Drive_Current|CFG#OB1_Current|PRM#OB1_Identification|ATB#OB1_Fieldbus";

        /// <summary>
        /// Order matters: UpdateTopologyData writes parsed word i to entry i, so O1CT at index 15
        /// receives word 15.
        /// </summary>
        private readonly string[] _compatAttributes = {
                                                          "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_PN0",
                                                          "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_PN1",
                                                          "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_SPN",
                                                          "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_SFE1",
                                                          "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_SFE2",
                                                          "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_SFE3",
                                                          "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_SFE4",
                                                          "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_VGP",
                                                          "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_VFDC",
                                                          "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_C1CT",
                                                          "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_CTVU",
                                                          "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_NCD",
                                                          "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_SCAL",
                                                          "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_PWVU",
                                                          "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_PWT",
                                                          "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_O1CT",
                                                          "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_O1CG"
                                                       };
        public ImportDataHandler(SystemDeviceBrick systemDeviceBrick)
        {
            _systemDeviceBrick = systemDeviceBrick;
        }

        public ushort[] ParseCompatData(byte[] compatData)
        {
            // Always 25 words, but the loop below fills at most indexes 0 to 23, so index 24 stays
            // zero.
            var result = new ushort[25];
            try
            {
                const int compatDataCrcLength = 12;
                const int cmpatDataStartIndex = 8;
                // Drops the first 8 bytes and the last 4; for a 60-byte input, bytes 8 to 55 are
                // kept, giving 48 bytes or 24 words. A null input or one shorter than 12 bytes
                // throws, and the exception is swallowed, leaving all words zero.
                var cleanData = new byte[compatData.Length - compatDataCrcLength];
                Array.Copy(compatData, cmpatDataStartIndex, cleanData, 0, cleanData.Length);
                var newData = new byte[2];
                // With an odd payload length, the integer division ignores the final byte.
                for (var i = 0; i < cleanData.Length/2; i++)
                {
                    if (i == 24)
                    {
                        break;
                    }
                    // The bytes are swapped before conversion, so on a little-endian machine each
                    // pair is read high byte first: 0x01, 0x02 gives 0x0102, which is 258.
                    newData[0] = cleanData[(i*2) + 1];
                    newData[1] = cleanData[(i*2)];
                    result[i] = BitConverter.ToUInt16(newData, 0);
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        public string GetAttributeValue(string attributeId)
        {
            var result = string.Empty;
            try
            {
                // Returns empty only when an exception is thrown; a missing brick, manager or
                // attribute yields null through the null-conditional chain.
                result = _systemDeviceBrick?.ParametersManager?.GetAttribute("MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_" + attributeId)?.AsString();
            }
            catch (Exception)
            {
            }
            return result;
        }

        public void SetIdentificationAttributeValue(object value)
        {
            try
            {
                if (_systemDeviceBrick != null)
                {
                    // A value that is not a dictionary of ReferenceInfo writes nothing. Each entry
                    // overwrites the same three attributes, so with several entries the last one
                    // enumerated remains.
                    var model = value as IDictionary<string, ReferenceInfo>;
                    if (model != null)
                    {
                        foreach (var referenceInfo in model.Values.ToList())
                        {
                            _systemDeviceBrick.ParametersManager?.GetAttribute("MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Reference")?.ChangeFrom(this, referenceInfo.Reference, true);
                            _systemDeviceBrick.ParametersManager?.GetAttribute("MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Displayed Reference")?.ChangeFrom(this, referenceInfo.Reference, true);
                            _systemDeviceBrick.ParametersManager?.GetAttribute("MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Nominal Current")?.ChangeFrom(this, referenceInfo.MaxCurrent, true);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public void SetAttributeValue(string attributeId, object value)
        {
            try
            {
                if (_systemDeviceBrick != null)
                {
                    // The id is appended to the "ATB#Drive_" prefix, so "Reference" addresses the
                    // Drive_Reference attribute.
                    _systemDeviceBrick.ParametersManager?.GetAttribute("MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_" + attributeId)?.ChangeFrom(this, value, true);
                }
            }
            catch (Exception)
            {
            }
        }

        public void UpdateTopologyData(ushort[] identificationValues)
        {
            try
            {
                // An array shorter than seventeen entries throws part way; the exception is
                // swallowed after the earlier attributes are written, and UpdateFamilyInfo is
                // skipped.
                for (var i = 0; i < _compatAttributes.Length; i++)
                {
                    // Each word is stored as its decimal string, for example 258 becomes "258".
                    _systemDeviceBrick?.ParametersManager?.GetAttribute(_compatAttributes[i])?.ChangeFromString(this, identificationValues[i].ToString(), true);
                }

                UpdateFamilyInfo();
            }
            catch (Exception)
            {
            }
        }

        public void UpdateOptionBoardFieldbus()
        {
            try
            {
                // Reads the code that UpdateTopologyData writes from word 15, so this gives the
                // new name only after that write.
                var oBoard1 = _systemDeviceBrick?.ParametersManager?.GetAttribute("MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_O1CT"); //NOSONAR
                if (oBoard1 == null)
                    return;

                // A value that is not a number, or an unlisted code, leaves the name empty, and
                // the empty name is still written to all four paths.
                var oBoard1Value = string.Empty;
                if (ushort.TryParse(oBoard1.AsString(), out var ob1Identification))
                {
                    switch (ob1Identification)
                    {
                        case 17: //NOSONAR
                        case 130:
                        case 131:
                            oBoard1Value = Resources.CanOpen;
                            break;
                        case 15: //NOSONAR
                            oBoard1Value = Resources.Profibus;
                            break;
                        case 135: //Modbus Tcp and EtherIp
                            // Code 135 yields both names joined by a slash.
                            oBoard1Value = Resources.EthernetIp + "/" + Resources.ModbusTcp;
                            break;
                        case 40:
                            oBoard1Value = Resources.Profinet;
                            break;
                        default:
                            oBoard1Value = string.Empty;
                            break;
                    }
                }

                // Always write to new path
                _systemDeviceBrick?.ParametersManager?.GetAttribute(TempOb1FieldbusPath)?.ChangeFrom(this, oBoard1Value, true); //NOSONAR
                // The same name goes to both the temp and the current option-board attribute.
                _systemDeviceBrick?.ParametersManager?.GetAttribute(CurrentOb1FieldbusPath)?.ChangeFrom(this, oBoard1Value, true); //NOSONAR

                // Backward compat: also write to legacy path if it exists
                _systemDeviceBrick?.ParametersManager?.GetAttribute(TempOb1FieldbusPathLegacy)?.ChangeFrom(this, oBoard1Value, true); //NOSONAR
                // A legacy attribute that does not exist resolves to null, and the
                // null-conditional call skips the write.
                _systemDeviceBrick?.ParametersManager?.GetAttribute(CurrentOb1FieldbusPathLegacy)?.ChangeFrom(this, oBoard1Value, true); //NOSONAR
            }
            catch (Exception)
            {
            }
        }

        private void UpdateFamilyInfo()
        {
            // Both values are fixed: the family string and "NO" for standard mode, whatever the
            // parsed words were.
            _systemDeviceBrick?.ParametersManager?.GetAttribute("MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Family")?.ChangeFromString(this, "ATS490 series", true);
            _systemDeviceBrick?.ParametersManager?.GetAttribute("MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_IsStandardMode")?.ChangeFromString(this, "NO", true);
        }

    }
}
