/// <summary>
/// The buttons of a dialog window and the answer it closes with. The names are also the
/// GameStrings keys of the button labels.
/// </summary>
public enum DialogWindowResult
{
	OK,
	YES,
	NO,
	CANCEL
}
