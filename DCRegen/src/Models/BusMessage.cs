/*
 * Immutable message of text and type whose display text is cut to the limit and ends in "..." when
 * it is longer.
 */
namespace DCRegen.Models;

public sealed record BusMessage(string FullText, BusMessageType Type)
{
    public string GetDisplayText(int maximumCharacters)
    {
        return maximumCharacters >= 1 && FullText.Length > maximumCharacters
            ? FullText.Substring(0, maximumCharacters) + "..."
            : FullText;
    }
}
