using CommunityToolkit.Mvvm.ComponentModel;

namespace DCRegen.Models
{
    /// <summary>
    /// A slew type choice: the text shown and the value it stands for. IsJustRead marks a
    /// selection that came from the device, so it is not written back. No property notifies.
    /// </summary>
    public class SlewTypeModes : ObservableObject
    {
        public string Name { get; set; }
        public SlewTypeEnum ModeEnum { get; set; }
        public bool IsJustRead { get; set; }
    }

    /// <summary>
    /// A slew mode choice, shaped like <see cref="SlewTypeModes"/>.
    /// </summary>
    public class SlewModeModes : ObservableObject
    {
        public string Name { get; set; }
        public SlewModeEnum ModeEnum { get; set; }
        public bool IsJustRead { get; set; }
    }
}
