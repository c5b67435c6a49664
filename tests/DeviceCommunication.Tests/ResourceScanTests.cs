/*
 * Lists the machine's serial and GPIB resources through a service built without connection
 * settings. It then scans resource names that lead to no unit and expects an empty identification
 * from the low-level scans, DeviceModelNotSupportedException from the service scans, and all four
 * scans done within five seconds.
 */
using DeviceCommunication.DeviceConfigurationService;
using DeviceCommunication.Exceptions;
using Xunit;

namespace DeviceCommunication.Tests;

/// <summary>
/// The program's auto scan: list the serial and GPIB resources of the machine, then ask each one
/// for a unit.
/// </summary>
public class ResourceScanTests
{
    [Fact]
    public void ResourcesWithoutAUnitAreNotFoundQuickly()
    {
        DeviceDescriptionController.Initialize("MIB");
        DeviceDescriptionController.SetDeviceModelByModelId("MIB1500");
        var service = new DeviceCommunicationService(false, null);

        Assert.All(service.GetSerialResources(), x => Assert.StartsWith("ASRL", x));
        // The test machine is expected to have no GPIB resources, and every serial resource name
        // it lists must start with ASRL.
        Assert.Empty(service.GetGPIBResources());

        var started = DateTime.UtcNow;
        Assert.Null(service.communication.ScanDeviceConnectedSerially("ASRL99::INSTR", 9600).Model);
        Assert.Null(service.communication.ScanDeviceConnectedThroughGPIB("GPIB0::5::INSTR", 0).Model);
        Assert.Throws<DeviceModelNotSupportedException>(() => service.ScanDevice("ASRL99::INSTR", 9600));
        Assert.Throws<DeviceModelNotSupportedException>(() => service.ScanGPIBDevice("GPIB0::5::INSTR", 0));
        Assert.True(DateTime.UtcNow - started < TimeSpan.FromSeconds(5));
    }
}
