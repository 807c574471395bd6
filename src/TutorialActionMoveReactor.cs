/// <summary>
/// An entity that wants to know when TutorialActionMove starts and ends moving it.
/// </summary>
public interface TutorialActionMoveReactor
{
	void TutorialMoveBegin();
	void TutorialMoveEnd();
}
