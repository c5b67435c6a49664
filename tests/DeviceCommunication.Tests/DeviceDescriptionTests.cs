/*
 * Checks what the static DeviceDescriptionController offers after Initialize("MIB"): product
 * ranges, model lists and model lookup by ID or name. It also checks the settings, functions and
 * options of the current model and how DeviceModel.ReadXml reads an option's availability. Every
 * test calls Initialize first, so nothing depends on the state a previous test left behind.
 */
using System.Xml.Linq;
using DeviceCommunication.DeviceConfigurationService;
using DeviceCommunication.DeviceDescription.Entities;
using Xunit;

namespace DeviceCommunication.Tests;

public class DeviceDescriptionTests
{
    [Fact]
    public void TheMibDescriptionListsItsModelsWithTheirSettingsFunctionsAndOptions()
    {
        DeviceDescriptionController.Initialize("MIB");

        // The getters below read the current model, so one must be selected before they are
        // called.
        DeviceDescriptionController.SetDeviceModelByModelId("MIB1000");

        Assert.Contains(DeviceDescriptionController.GetProductRanges(), x => x.ID == "MIB");
        // The model list is compared in order: MIB1000 then MIB1500.
        Assert.Equal(new[] { "MIB1000", "MIB1500" }, DeviceDescriptionController.GetDeviceModels().Select(x => x.ID));
        var model = DeviceDescriptionController.GetCurrentDeviceModel();
        Assert.Equal("MIB", model.ProductRangeID);
        Assert.Equal("1000 V regenerative DC supply", model.Description);

        var voltage = DeviceDescriptionController.GetSteadyStateSettings().Single(x => x.ID == "Voltage");
        Assert.Equal(1000, voltage.DeviceSettingRange.MaxValue);
        Assert.Equal("sour:volt?", voltage.DeviceCommunicationSettings.Single().ScpiQueryCommand);
        // The current hard limit of MIB1000 has a maximum of 60.
        Assert.Equal(60, DeviceDescriptionController.GetHardwareLimitsSettings().Single(x => x.ID == "CurrentHardLimit").DeviceSettingRange.MaxValue);

        // Single requires exactly one initial setting, and it must be enumerated with PVSIM among
        // its allowed values.
        var mode = DeviceDescriptionController.GetInitialSettings().Single();
        Assert.True(mode.IsEnumarated);
        Assert.Contains(mode.DeviceSettingEnumaration.AllowedValues, x => x.DeviceValue == "PVSIM");

        var output = DeviceDescriptionController.GetDeviceFunctions().Single();
        Assert.Equal("OutputState", output.DeviceSettings.Single().ID);
        // Option IDs are compared in order.
        Assert.Equal(new[] { "BATSIM", "BATTEST", "PVSIM" }, DeviceDescriptionController.GetDeviceOptions().Select(x => x.ID));

        var info = DeviceDescriptionController.GetModelInfo();
        Assert.Equal("MIB1000", info.ModelID);
        Assert.Equal("MIB", info.ProductRangeID);
    }

    [Fact]
    public void EachModelKeepsItsOwnOptionAvailability()
    {
        DeviceDescriptionController.Initialize("MIB");
        var without = new DeviceModel();
        var with = new DeviceModel();

        // IsAvailable is written "False" here and "true" below, and each model must keep its own
        // value.
        without.ReadXml(XElement.Parse("<Model NameID=\"A\"><Option NameID=\"PVSIM\" IsAvailable=\"False\" /></Model>"));
        with.ReadXml(XElement.Parse("<Model NameID=\"B\"><Option NameID=\"PVSIM\" IsAvailable=\"true\" /></Model>"));

        Assert.False(without.DeviceOptions.Single().IsAvailable);
        Assert.True(with.DeviceOptions.Single().IsAvailable);
    }

    [Fact]
    public void AModelIsFoundByIdOrByANameFollowedByMoreText()
    {
        DeviceDescriptionController.Initialize("MIB");

        // A model name followed by more text selects the model whose name starts it: "MIB15003750"
        // gives MIB1500.
        DeviceDescriptionController.SetDeviceModelByModelName("MIB15003750");
        Assert.Equal("MIB1500", DeviceDescriptionController.GetCurrentDeviceModel().ID);
        // The lookup by ID matches "mib1000" despite the case.
        Assert.Equal("MIB1000", DeviceDescriptionController.GetModelById("mib1000").Name);
        // MIB2000 is not a model (the next test finds no model by that name), yet its name still
        // maps to the MIB range.
        Assert.Equal(ProductRangeName.MIB, DeviceDescriptionController.GetProductRangeByModelName("MIB2000"));
    }

    [Fact]
    public void AnUnknownModelOrRangeFindsNothing()
    {
        DeviceDescriptionController.Initialize("MIB");

        Assert.Null(DeviceDescriptionController.GetModelByName("MIB2000"));
        // A name that matches no range gives ProductRangeName.None rather than null.
        Assert.Equal(ProductRangeName.None, DeviceDescriptionController.GetProductRangeByModelName("XYZ900"));
        Assert.Null(DeviceDescriptionController.GetModelByName("XYZ900"));
    }
}
