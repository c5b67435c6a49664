/*
 * Six small option types, each pairing a display Name with a value of its own enum and an
 * IsJustRead flag, and each offering Clone to copy all three into a new instance. They share
 * ObservableObject as their base, but their auto-properties assign backing fields directly, so
 * setting them raises no PropertyChanged notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DCRegen.Models;

public class PvSimStateMode : ObservableObject
{
    public PvSimStateMode()
    {
    }

    public string Name { get; set; }
    public PvSimStateEnum ModeEnum { get; set; }
    public bool IsJustRead { get; set; }
    public PvSimStateMode Clone()
    {
        // Copies all three properties. Name is an immutable string and ModeEnum a value, so the
        // copy shares no mutable state with the source, and editing either one leaves the other
        // unchanged.
        return new PvSimStateMode() { ModeEnum = this.ModeEnum, IsJustRead = this.IsJustRead, Name= this.Name };
    }
}

public class PvSimOperatingType : ObservableObject
{
    public PvSimOperatingType()
    {
    }

    public string Name { get; set; }
    public PvSimOperatingTypesEnum ModeEnum { get; set; }
    public bool IsJustRead { get; set; }
    public PvSimOperatingType Clone()
    {
        return new PvSimOperatingType() { ModeEnum = this.ModeEnum, IsJustRead = this.IsJustRead, Name = this.Name };
    }
}

public class PvSimOperatingMode : ObservableObject
{
    public PvSimOperatingMode()
    {
    }

    public string Name { get; set; }
    public PvSimOperatingModesEnum ModeEnum { get; set; }
    public bool IsJustRead { get; set; }

    public PvSimOperatingMode Clone()
    {
        return new PvSimOperatingMode() { ModeEnum = this.ModeEnum, IsJustRead = this.IsJustRead, Name = this.Name };
    }
}
public class PvSimCurveTypeMode : ObservableObject
{
    public PvSimCurveTypeMode()
    {
    }

    public string Name { get; set; }
    public PvSimCurveTypeEnum ModeEnum { get; set; }
    public bool IsJustRead { get; set; }

    public PvSimCurveTypeMode Clone()
    {
        return new PvSimCurveTypeMode() { ModeEnum = this.ModeEnum, IsJustRead = this.IsJustRead, Name = this.Name };
    }
}

public class PvSimProfileCurveTypeMode : ObservableObject
{
    public PvSimProfileCurveTypeMode()
    {
    }

    public string Name { get; set; }
    /// <summary>
    /// Uses the same PvSimCurveTypeEnum as PvSimCurveTypeMode, so both types draw their ModeEnum
    /// from one set of values.
    /// </summary>
    public PvSimCurveTypeEnum ModeEnum { get; set; }
    public bool IsJustRead { get; set; }
    public PvSimProfileCurveTypeMode Clone()
    {
        return new PvSimProfileCurveTypeMode() { ModeEnum = this.ModeEnum, IsJustRead = this.IsJustRead, Name = this.Name };
    }
}
public class PvSimTestTypeMode : ObservableObject
{
    public PvSimTestTypeMode()
    {
    }

    public string Name { get; set; }
    public PvSimTestTypeEnum ModeEnum { get; set; }
    public bool IsJustRead { get; set; }
    public PvSimTestTypeMode Clone()
    {
        // Works like the other Clone methods. A property added to this class must also be copied
        // here, or clones will leave it at its default.
        return new PvSimTestTypeMode() { ModeEnum = this.ModeEnum, IsJustRead = this.IsJustRead, Name = this.Name };
    }
}
