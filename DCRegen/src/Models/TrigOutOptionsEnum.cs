/// <summary>
/// Model for TrigOutOptions enum type
/// </summary>
namespace DCRegen.Models
{
    /// <summary>
    /// Chooses whether trigger out fires on every data point or only on assigned ones.
    /// </summary>
    public enum TrigOutOptionsEnum
    {
        OnAllDataPoints,
        OnAssignedDataPoints
    }
}
