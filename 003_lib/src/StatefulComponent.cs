/// <summary>
/// IsActive is true only when CurrentState is Positive, and the state starts as Negative.
/// </summary>
public abstract class StatefulComponent
{
    public ErrorInfo Host;

    public bool IsActive
    {
        get
        {
            return PolarityKind.Positive == CurrentState;
        }
    }

    public PolarityKind CurrentState = PolarityKind.Negative;
}
