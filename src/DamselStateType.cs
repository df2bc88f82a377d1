/// <summary>
/// The damsel event's state kinds, held by DamselState and compared by DamselTimer.
/// </summary>
public enum DamselStateType
{
    None,
    Active,
    Waiting,
    Reset,
    Finished
}
