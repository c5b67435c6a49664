/// <summary>
///  Chart gridline display options
///  XY – Page width and height grid-lines
///  None – No visible page gridlines
/// </summary>

namespace DCRegen.ViewModel
{
	/// <summary>
	/// The lowercase "none" is the member name itself, so any string matching on it must keep that
	/// case.
	/// </summary>
	public enum GridlinesVisibility
    {
		XY,
		none
	}
}
