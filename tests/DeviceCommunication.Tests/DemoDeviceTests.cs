/*
 * Each test builds a simulated device from the static description controller (range "MIB", model
 * MIB1500), writes commands through DeviceCommunicationService and checks the values its queries
 * return. Setup runs in a fixed order: Initialize, then SetDeviceModelByModelId, then the service,
 * then SetPowerSeriesModel with the model just selected. Replies arrive through the service's
 * events into two lists, and some tests set simulator parameters directly through
 * service.communication.
 */
using DeviceCommunication.DeviceConfigurationService;
using DeviceCommunication.Notification;
using Xunit;

namespace DeviceCommunication.Tests;

/// <summary>
/// The demo device as the program starts it: a simulated service with the selected model's
/// command table, answering what is written to it.
/// </summary>
public class DemoDeviceTests
{
    /// <summary>
    /// Holds each reply as "type command data" joined by spaces, so a read of meas1:volt? answering
    /// 48 is stored as "Read meas1:volt? 48".
    /// </summary>
    private readonly List<string> responses = new();
    /// <summary>
    /// Holds every lost-link message; a passing exchange leaves it empty.
    /// </summary>
    private readonly List<string> lost = new();

    private DeviceCommunicationService StartDemoDevice()
    {
        // A dropped simulator saves its table back from its finalizer; let that finish first.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        DeviceDescriptionController.Initialize("MIB");
        DeviceDescriptionController.SetDeviceModelByModelId("MIB1500");
        // Built with true; the unknown-command test expects IsSimulationMode to still be true
        // after a failed write.
        var service = new DeviceCommunicationService(true, null);
        service.OnResonseFromDevice += (type, command, data) => responses.Add(type + " " + command + " " + data);
        service.OnCommunicationLost += message => lost.Add(message);
        service.SetPowerSeriesModel(DeviceDescriptionController.GetCurrentDeviceModel());
        return service;
    }

    [Fact]
    public void MeasurementsFollowTheSetpointsOnceTheOutputIsOn()
    {
        var service = StartDemoDevice();

        Assert.True(service.Write("sour1:volt 48").IsOperationSuccessful);
        Assert.True(service.Write("sour1:curr 10").IsOperationSuccessful);
        // Setpoints alone do not move the measurement: with the output still off, voltage reads
        // "0".
        Assert.Equal("0", service.Read("meas1:volt?").DeviceValue);

        service.Write("outp1:stat ON");
        Assert.Equal("48", service.Read("meas1:volt?").DeviceValue);
        // A query without a channel digit reaches the same entry as meas1.
        Assert.Equal("48", service.Read(":meas:volt?").DeviceValue);
        double current = double.Parse(service.Read("meas1:curr?").DeviceValue);
        // Current is checked within a range of 10 to 10.2 rather than for the exact setpoint.
        Assert.InRange(current, 10, 10.2);
        double power = double.Parse(service.Read("meas1:pow?").DeviceValue);
        Assert.InRange(power, 0.48, 0.4802);
        Assert.Contains("Read meas1:volt? 48", responses);
        Assert.Empty(lost);
    }

    [Fact]
    public void AnUnknownCommandFailsAsAWriteErrorAndKeepsTheDemoDevice()
    {
        var service = StartDemoDevice();
        string error = null;
        service.OnExceptionOccurred += message => error = message;

        // The command header is unknown, so the write fails.
        var result = service.Write("sour1:nothing 5");

        Assert.False(result.IsOperationSuccessful);
        Assert.StartsWith("Write Operation failed", result.ErrorMessage);
        // The result's message and the OnExceptionOccurred message must match.
        Assert.Equal(result.ErrorMessage, error);
        Assert.True(service.IsSimulationMode);
        // A query for an unknown header reads back as an empty string.
        Assert.Equal("", service.Read("sour1:nothing?").DeviceValue);
    }

    [Fact]
    public void ChassisDigitsAndCompoundQueriesReachTheSameEntries()
    {
        var service = StartDemoDevice();

        service.Write("sour1:volt 20");
        service.Write("sour1:curr 3");

        // Extra chassis digits, as in sour12, still reach the sour1 entry.
        Assert.Equal("20", service.Read("sour12:volt?").DeviceValue);
        // For a compound query the last part's answer comes back: 3, the current, not 20.
        Assert.Equal("3", service.Read("sour:volt?;sour:curr?").DeviceValue);
        Assert.Equal("Cyrivik Programmable Power, MIB1500", service.Read("*idn1?").DeviceValue);
        // Neither the channel digit nor letter case changes the *idn answer.
        Assert.Equal("Cyrivik Programmable Power, MIB1500", service.Read("*IDN?").DeviceValue);
        Assert.Equal("0", service.Read("*ESR?").DeviceValue);
    }

    [Fact]
    public void ClearStatusClearsTheFaultTheQueriesRead()
    {
        var service = StartDemoDevice();
        // Sets the fault status in the simulator's parameter list, bypassing any command.
        service.communication.GetSimParameters().SimulationParameter.First(x => x.ParameterName == "SystemFaultStatus").Value = "0x4";
        Assert.Equal("0x4", service.Read("syst1:faul:stat?").DeviceValue);

        // *cls resets the fault status that syst1:faul:stat? reads, so 0x4 becomes 0x0.
        service.Write("*cls");

        Assert.Equal("0x0", service.Read("syst1:faul:stat?").DeviceValue);
    }

    [Fact]
    public void TheBatteryTestElapsedTimeReadsBackAsTheSecondsTheProgramStores()
    {
        var service = StartDemoDevice();
        // The stored "12" must read back as the number 12.
        service.communication.GetSimParameters().SimulationParameter.First(x => x.ParameterName == "BatTestTimeElapsed").Value = "12";

        Assert.Equal(12, double.Parse(service.Read("batt1:test:time:elap?").DeviceValue));
    }

    [Fact]
    public void BatteryCataloguesCollectWhatIsAddedAndSaved()
    {
        var service = StartDemoDevice();

        service.Write("batt1:test:add CONF1");
        service.Write("batt1:test:add CONF2");
        // The type is set before selecting and saving, so PROF1 goes into the discharge catalogue.
        service.Write("batt1:prof:type DISCHARGE");
        service.Write("batt1:prof:sel PROF1");
        service.Write("batt1:prof:save");

        // Names come back lower-cased, joined after a leading comma.
        Assert.Equal(",conf1,conf2", service.Read("batt1:test:cat?").DeviceValue);
        Assert.Equal(",prof1", service.Read("batt1:prof:dischar:cat?").DeviceValue);
        // An empty catalogue reads as a lone comma.
        Assert.Equal(",", service.Read("batt1:prof:char:cat?").DeviceValue);
    }

    [Fact]
    public void CalibrationPointsAreAcceptedUnderTheirNumberedHeaders()
    {
        var service = StartDemoDevice();

        // Headers carrying a range number and a point number are accepted.
        Assert.True(service.Write("cal1:volt:5:poin3 1.234").IsOperationSuccessful);
        Assert.True(service.Write("cal1:curr:5:poin5 2.5").IsOperationSuccessful);
    }

    [Fact]
    public void TheCurveCatalogueOffersACurveAndTheMinimumCurrentsAreMinusTheRating()
    {
        var service = StartDemoDevice();

        // Reading curv3 returns a curve name, and the "no snl curves found" text fails the test.
        string curve = service.Read("pvs1:sln:curv3?").DeviceValue;
        Assert.DoesNotContain("no snl curves found", curve.ToLowerInvariant());
        service.Write("pv1:sim:sln:curv:sel " + curve);
        // The selected curve reads back equal to the name written, ignoring case.
        Assert.Equal(curve, service.Read("pv1:sim:sln:curv:sel?").DeviceValue, ignoreCase: true);

        string rating = service.Read("sour1:curr:max?").DeviceValue;
        // Minimum current is the maximum with a minus sign prepended, so a rating of 60 reads
        // "-60".
        Assert.Equal("-" + rating, service.Read("sour1:curr:min?").DeviceValue);
        // The hard-limit query with a "min" parameter gives the same negated rating.
        Assert.Equal("-" + rating, service.Read("pons1:curr:hard:lim? min").DeviceValue);
    }

    [Fact]
    public void ProgrammingTypeSetsTheFoldMode()
    {
        var service = StartDemoDevice();

        // Programming type CURRENT yields fold mode "CC/CV", and VOLTAGE yields "CV/CC".
        service.Write("outp1:prog:type CURRENT");
        Assert.Equal("CC/CV", service.Read("outp1:prot:fold?").DeviceValue);

        service.Write("outp1:prog:type VOLTAGE");
        Assert.Equal("CV/CC", service.Read("outp1:prot:fold?").DeviceValue);
    }
}
