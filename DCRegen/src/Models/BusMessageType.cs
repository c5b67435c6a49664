/*
 * Tags a bus message as a command or a response, numbered 0 and 1.
 */
namespace DCRegen.Models;

public enum BusMessageType
{
    Command = 0,
    Response = 1
}
