/// <summary>
/// The training animations of UITraningAnim; each name is also the animator state that plays it.
/// </summary>
public enum TraningAnimationEnum
{
	Move,
	Zoom,
	Drag,
	Tap,
}
