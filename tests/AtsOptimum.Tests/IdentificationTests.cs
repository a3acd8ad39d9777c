using Xunit;

namespace AtsOptimum.Tests
{
    public class IdentificationTests
    {
        private const string Temp = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#";
        private const string TempOb1 = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|CFG#OB1_Temp|PRM#OB1_Identification|ATB#";

        [Fact]
        public void UpdateTopologyFromPhysicalWritesTheDriveIntoTheProjectTopology()
        {
            var host = TestSystem.Create();

            var result = host.Run("UpdateTopologyFromPhysical");

            Assert.Equal(true, result[0]);
            Assert.Equal("ATS490D22Y", host.Value(Temp + "Drive_Reference"));
            Assert.Equal("22", host.Value(Temp + "Drive_Nominal Current"));
            Assert.Equal("V1.2IEXX", host.Value(Temp + "Drive_Firmware Version"));
            Assert.Equal("CB12345678", host.Value(Temp + "Drive_Internal Card 1 Info.SerialNumber"));
            Assert.Equal("135", host.Value(Temp + "Drive_O1CT"));
            Assert.Equal("192.168.1.20", host.Value(TempOb1 + "OB1_FieldbusAddress"));
            Assert.Equal("Pump station 1", host.Value("MDL#Environment|CFG#ProjectInformation|ATB#DeviceName"));
        }
    }
}
