/*
 * Enumerates transient kinds; explicit values 0 to 8 fix each member's underlying integer.
 */
namespace DCRegen.Models;

public enum TransientType
{
    Empty              = 0,
    VoltageRamp        = 1,
    VoltageStep        = 2,
    VoltageDrop        = 3,
    CurrentRamp        = 4,
    CurrentStep        = 5,
    CurrentDrop        = 6,
    VoltageCurrentStep = 7,
    Delay              = 8
}
