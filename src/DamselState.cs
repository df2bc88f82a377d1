/// <summary>
/// The damsel event as last worked out: its state type and the data and settings it came from.
/// </summary>
public struct DamselState
{
    public DamselStateType Type;
    public DamselData Data;
    public DamselSettings Settings;
    public DamselCommonSettings Common;
}
