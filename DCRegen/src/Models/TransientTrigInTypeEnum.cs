/*
 * Lists three trigger-input sources: immediate, software and hardware.
 */
namespace DCRegen.Models;

public enum TransientTrigInTypeEnum
{
    Immediate,
    Software,
    Hardware
}
