/*
 * Two trigger-input step modes; Auto, being 0, is the enum's default.
 */
namespace DCRegen.Models
{
    public enum TrigInStepEnum { Auto, Once };
}
