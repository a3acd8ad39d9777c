/*
 * Checks the services used around a connection: exporting and applying control parameters, the
 * state before connected mode, drive presence polling, whether an operation is allowed for a given
 * drive status, run and command authorization, and locating the drive. Each test builds its own
 * hosts through TestSystem, changes drive settings through CreateWith or model values through Set,
 * runs services by id and checks results, model values, panels, notifications and the system
 * brick's recorded topology actions.
 */
using System.Linq;
using ArchitectureLayer.Services;
using AtsOptimumSystemServices.Common;
using CommonDtmServices;
using CommonDtmShared.HandlerUtilities;
using GUILibraryInterfaces.DialogBox;
using Xunit;

namespace AtsOptimum.Tests
{
    public class ConnectionTests
    {
        private const string Temp = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#";
        private const string States = "MDL#Environment|CFG#States|CFG#ApplicativeStates|";
        private const string Synchronized = States + "PRM#Synchronized|ATB#value";
        /// <summary>
        /// The attributes here use single quotes, but the stored output checked later uses double
        /// quotes, which shows the service rewrites the XML instead of copying its text.
        /// </summary>
        private const string EthernetGroup = "<ParameterGroup id='EthernetParameters' lockedForChanges='true'><Parameter id='EtherNetMode' value='ModbusTcp'/><Parameter id='DeviceName' value='Conveyor 7'/></ParameterGroup>";

        [Fact]
        public void GetControlParametersGivesTheDeviceNameCutTo16Characters()
        {
            var host = TestSystem.Create();
            // This tag is 21 characters; the first 16, "Pump station nor", become the DeviceName.
            host.Set("MDL#Environment|CFG#ProjectInformation|ATB#DtmTag", "Pump station north 01");

            var xml = (string)host.Run("GetControlParameters")[0];

            Assert.Contains("<Parameter id='DeviceName' lockedForChanges='true' value='Pump station nor'/>", xml);
            // When no topology has been set, no TopologyParameters group is added.
            Assert.DoesNotContain("TopologyParameters", xml);
            // IsControlInterfacePlus is true here, and false below once a
            // GetCurrentControlParameters service is registered.
            Assert.True(host.Kernel.IsControlInterfacePlus);
        }

        [Fact]
        public void GetControlParametersAddsTheProjectTopologyToTheStoredOrCurrentParameters()
        {
            // One host returns stored control parameters. The other has a
            // GetCurrentControlParameters service, whose result is used instead, as its <Current
            // /> prefix shows.
            var stored = ProjectWithTopology();
            stored.Set(States + "ATB#ControlParameters", "<CetControlParameters>" + EthernetGroup + "</CetControlParameters>");
            var current = ProjectWithTopology();
            current.Kernel.ServicesManager.Register("GetCurrentControlParameters", new CurrentControlParameters(current.SystemBrick));

            var storedXml = (string)stored.Run("GetControlParameters")[0];
            var currentXml = (string)current.Run("GetControlParameters")[0];

            Assert.StartsWith("<CetControlParameters><ParameterGroup id=\"EthernetParameters\"", storedXml);
            // The topology group is appended last. Its values come from the Temp identification
            // and the option board name that ProjectWithTopology set.
            Assert.EndsWith("<ParameterGroup id=\"TopologyParameters\" lockedForChanges=\"true\"><Parameter id=\"Drive_Reference\" lockedForChanges=\"true\" value=\"ATS490D22Y\" />"
                + "<Parameter id=\"Drive_FirmwareVersion\" lockedForChanges=\"true\" value=\"V1.2IEXX\" /><Parameter id=\"OptionBoard1\" lockedForChanges=\"true\" value=\"EtherNet/IP - ModbusTCP\" />"
                + "<Parameter id=\"IsStandardMode\" lockedForChanges=\"true\" value=\"NO\" /></ParameterGroup></CetControlParameters>", storedXml);
            Assert.StartsWith("<CetControlParameters><Current />", currentXml);
            Assert.Contains("TopologyParameters", currentXml);
            Assert.False(current.Kernel.IsControlInterfacePlus);
        }

        [Fact]
        public void SetControlParametersAppliesANewTopologyAndTheEthernetParameters()
        {
            var host = ProjectWithTopology();
            host.Set(States + "PRM#FdtToolIdentification|ATB#Name", "SoMachine");

            // An empty string means the parameters were applied.
            Assert.Equal(string.Empty, host.Run("SetControlParameters", ControlParameters("true", "V2.1IEXX"))[0]);

            // The system brick records the topology actions in order: it prepares the edit first,
            // then applies the topology.
            Assert.Equal("PrepareForEditTopology(True)", host.SystemBrick.TopologyActions[0]);
            Assert.StartsWith("ApplyTopology(True)", host.SystemBrick.TopologyActions[1]);
            // The standard mode goes from NO to YES, so the mode changes between standard and
            // expert.
            Assert.True(host.SystemBrick.ModeChangingBetweenStandardAndExpert);
            Assert.Equal("ATS490C14Y", host.Value(Temp + "Drive_Reference"));
            Assert.Equal("V2.1IEXX", host.Value(Temp + "Drive_Firmware Version"));
            Assert.Equal("YES", host.Value(Temp + "Drive_IsStandardMode"));
            Assert.Equal("Profinet", host.Value("MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|CFG#OB1_Temp|PRM#OB1_Identification|ATB#OB1_Name"));
            // AllowTopologyModification is the opposite of lockedForChanges: 'true' here gives
            // "False", and 'false' in the next test leaves "True".
            Assert.Equal("False", host.Value(States + "ATB#AllowTopologyModification"));
            Assert.Equal("59629A41-285F-11DB-A98B-0800200C9A66", host.Value(States + "ATB#CurrentCommProtocol"));
            Assert.Equal("True", host.Value(States + "ATB#ProcessParameterModified"));
            Assert.Equal("Event: OnParameterChanged <OnParameterChanged/>", host.Kernel.ServicesManager.Notifications.Single());
            Assert.Equal("Conveyor 7", host.Value("MDL#Environment|CFG#ProjectInformation|ATB#DeviceName"));
            Assert.True(host.Kernel.IsControlInterfacePlus);
        }

        [Fact]
        public void SetControlParametersChangesOnlyWhatDiffers()
        {
            var host = ProjectWithTopology();
            // The replacements make every topology value equal to the project's. The same XML is
            // stored as the last control parameters, so nothing differs when it is set again.
            var sameTopology = ControlParameters("false", "V1.2IEXX").Replace("ATS490C14Y", "ATS490D22Y").Replace("Profinet", "EtherNet/IP - ModbusTCP").Replace("'YES'", "'NO'");
            host.Set(States + "ATB#ControlParameters", sameTopology);
            host.Set(States + "ATB#ProcessParameterModified", false);
            // The stored parameters are unclosed XML. SetControlParameters still returns an empty
            // string but sends a critical notification.
            var malformed = TestSystem.Create();
            malformed.Set(States + "ATB#ControlParameters", "<CetControlParameters>");

            host.Run("SetControlParameters", sameTopology);
            Assert.Equal(string.Empty, malformed.Run("SetControlParameters", sameTopology)[0]);

            // With nothing different, no topology action runs, no event is raised and no state
            // attribute changes.
            Assert.Empty(host.SystemBrick.TopologyActions);
            Assert.Empty(host.Kernel.ServicesManager.Notifications);
            Assert.Equal("False", host.Value(States + "ATB#ProcessParameterModified"));
            Assert.Equal("True", host.Value(States + "ATB#AllowTopologyModification"));
            Assert.Equal(string.Empty, host.Value(States + "ATB#CurrentCommProtocol"));
            Assert.StartsWith("Critical: Error occured while setting control parameters data.", malformed.Kernel.ServicesManager.Notifications.Single());
        }

        [Fact]
        public void BeforeConnectedModeKeepsOnlyWhetherTheDriveAnswered()
        {
            var host = TestSystem.Create();
            var lost = TestSystem.CreateWith("timeout = yes");

            // Only whether the drive answered is returned, as a single element.
            Assert.Equal(new object[] { true }, host.Run("BeforeConnectedMode"));
            Assert.Equal(new object[] { false }, lost.Run("BeforeConnectedMode"));
        }

        [Fact]
        public void TheDrivePresenceCheckStopsOnATimeout()
        {
            var host = TestSystem.CreateWith("timeout = yes");
            var watch = System.Diagnostics.Stopwatch.StartNew();

            // With the drive timing out, the first step stops the loop, so only one of the three
            // allowed steps runs and the stopped flag is true. The time window bounds the check
            // interval and the step together.
            Assert.Equal(new object[] { "AtsOptimum", 1, true }, host.Run("CheckForDrivePresence", 3));
            Assert.InRange(watch.ElapsedMilliseconds, 2000, 3900);
        }

        [Fact]
        public void CheckOperationAllowedFollowsTheDriveStatus()
        {
            var healthy = TestSystem.Create();
            // Status 4 refuses a download, while an operation named "Other" is still allowed.
            var running = TestSystem.CreateWith("param.3201 = 4");

            Assert.Equal(true, healthy.Run("CheckOperationAllowed", "Download")[0]);
            Assert.Equal(true, healthy.Run("CheckOperationAllowed", "Upload")[0]);
            Assert.Equal(true, healthy.Run("CheckOperationAllowed", "Connect")[0]);
            Assert.Equal(true, running.Run("CheckOperationAllowed", "Other")[0]);
            Assert.Equal(false, running.Run("CheckOperationAllowed", "Download")[0]);

            // The requested operation is recorded even when it is refused.
            Assert.Equal("Download", running.Value(States + "ATB#CurrentDtmOperation"));
            Assert.Equal("Critical: Transfer aborted : some device(s) are running !", running.Kernel.ServicesManager.Notifications.Single());
            Assert.Empty(healthy.Kernel.ServicesManager.Notifications);
        }

        [Fact]
        public void ADriveInFaultGoesOnOnlyWithTheUsersLeave()
        {
            // Each status value leads to a different dialog. Without a preset answer the operation
            // is refused, and an answer lets it go on.
            var notAnswered = TestSystem.CreateWith("param.3201 = 8");
            var reset = TestSystem.CreateWith("param.3201 = 8");
            var cff2 = TestSystem.CreateWith("param.3201 = 4096");
            reset.Functions.Answers["DriveInFaultAskToContinueDialogBox"] = DriveInFaultResultDialogBox.ResetToFactory;
            cff2.Functions.Answers["DriveInCFF2FaultAskToContinueDialogBox"] = DialogBoxResult.Ok;

            Assert.Equal(false, notAnswered.Run("CheckOperationAllowed", "Connect")[0]);
            Assert.Equal(true, reset.Run("CheckOperationAllowed", "Download")[0]);
            Assert.Equal(true, cff2.Run("CheckOperationAllowed", "Upload")[0]);
            Assert.Equal(false, TestSystem.CreateWith("param.3201 = 4096").Run("CheckOperationAllowed", "Upload")[0]);
        }

        [Fact]
        public void CheckOperationAllowedRefusesASecondSessionAndAStatusItCannotRead()
        {
            // Another session is refused with a critical notification.
            var second = TestSystem.CreateWith("param.3201 = 4104", "param.64000 = 2");
            var unreadable = TestSystem.Create();
            // Removing the status parameter makes reading the drive status fail.
            unreadable.Drive.Settings.Remove("param.3201");

            Assert.Equal(false, second.Run("CheckOperationAllowed", "Download")[0]);
            Assert.Equal(false, unreadable.Run("CheckOperationAllowed", "Connect")[0]);
            // The same service built on the drive brick instead of the system brick refuses the
            // upload.
            Assert.Equal(false, new CheckOperationAllowed(TestSystem.Create().DriveBrick).Execute("Upload")[0]);

            Assert.StartsWith("Critical: For safety reasons only one download session", second.Kernel.ServicesManager.Notifications.Single());
            Assert.Equal("Critical: Failure reading the drive status", unreadable.Kernel.ServicesManager.Notifications.Single());
        }

        [Fact]
        public void RunIsAuthorizedUnlessTheDriveIsNotReady()
        {
            const string label = "MDL#Environment|CFG#ATVCommandState|PRM#State_CurrentStatusLabel|ATB#command.label";
            var ready = TestSystem.Create();
            var notReady = TestSystem.Create();
            ready.Set(label, "RDY");
            notReady.Set(label, "nst");

            // Only the "RDY" label authorizes a run; another label or none gives false.
            Assert.Equal(true, ready.Run("RunAuthorizationService")[0]);
            Assert.Equal(false, notReady.Run("RunAuthorizationService")[0]);
            Assert.Equal(false, TestSystem.Create().Run("RunAuthorizationService")[0]);
        }

        [Fact]
        public void CommandsAreRefusedWhileAntiJamOrJogIsActive()
        {
            var jog = Connected("PRM#State_JogActive|ATB#command.state");
            var antiJam = Connected("PRM#State_AntiJamSequenceRunning|ATB#command.state");
            var idle = Connected(null);

            // Commands are refused while either state is true, and also when the host is not
            // synchronized, as on the last line.
            Assert.Equal(ServiceResult.NotAuthorized, jog.Run("ServiceAuthorization", "Run")[0]);
            Assert.Equal(ServiceResult.NotAuthorized, antiJam.Run("ServiceAuthorization", "Run")[0]);
            Assert.Equal(ServiceResult.Authorized, idle.Run("ServiceAuthorization", "Run")[0]);
            Assert.Equal(ServiceResult.NotAuthorized, TestSystem.Create().Run("ServiceAuthorization", "Run")[0]);

            // The jog host shows exactly one panel for its refusal.
            Assert.Contains("The command is NotAuthorized", jog.Functions.Shown.Single());
        }

        [Fact]
        public void LocatingTheDriveReportsItsAnswer()
        {
            Assert.Equal(true, TestSystem.Create().Run("DataVisualizationService")[0]);
            // "localize = no" makes the drive refuse to be located, and the service returns false.
            Assert.Equal(false, TestSystem.CreateWith("localize = no").Run("DataVisualizationService")[0]);
        }

        private static Stubs.StandInHost Connected(string activeState)
        {
            var host = TestSystem.Create();
            host.Set(Synchronized, "YES");
            if (activeState != null)
            {
                // The state attribute path is built from the ATVCommandState configuration and the
                // given parameter.
                host.Set("MDL#Environment|CFG#ATVCommandState|" + activeState, true);
            }
            return host;
        }

        private static Stubs.StandInHost ProjectWithTopology()
        {
            var host = TestSystem.Create();
            // These Temp identification values are what GetControlParameters puts into the
            // topology group.
            host.Set(Temp + "Drive_Reference", "ATS490D22Y");
            host.Set(Temp + "Drive_Firmware Version", "V1.2IEXX");
            host.Set(Temp + "Drive_IsStandardMode", "NO");
            host.Set("MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|CFG#OB1_Temp|PRM#OB1_Identification|ATB#OB1_Name", "EtherNet/IP - ModbusTCP");
            return host;
        }

        /// <summary>
        /// Builds a topology group whose lockedForChanges and firmware vary, followed by the
        /// Ethernet group. Its topology values differ from those ProjectWithTopology sets.
        /// </summary>
        private static string ControlParameters(string locked, string firmware) =>
            "<CetControlParameters><ParameterGroup id='TopologyParameters' lockedForChanges='" + locked + "'><Parameter id='Drive_Reference' value='ATS490C14Y'/>"
            + "<Parameter id='Drive_FirmwareVersion' value='" + firmware + "'/><Parameter id='OptionBoard1' value='Profinet'/><Parameter id='IsStandardMode' value='YES'/>"
            + "</ParameterGroup>" + EthernetGroup + "</CetControlParameters>";

        /// <summary>A GetCurrentControlParameters service another module of the host registers.</summary>
        private class CurrentControlParameters : SynchronousService
        {
            public CurrentControlParameters(IServiceOwner owner) : base("GetCurrentControlParameters", owner)
            {
            }

            /// <summary>
            /// Returns fixed XML with a &lt;Current /&gt; element, so a test can tell this source
            /// apart from the stored parameters.
            /// </summary>
            protected override object[] DoExecute(params object[] arguments) => new object[] { "<CetControlParameters><Current /></CetControlParameters>" };
        }
    }
}
