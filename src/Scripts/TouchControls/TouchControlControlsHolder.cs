/// <summary>
/// Wraps an array of TouchControlMover.Data values in one object.
/// </summary>
public class TouchControlControlsHolder
{
	public TouchControlMover.Data[] controls;
}
