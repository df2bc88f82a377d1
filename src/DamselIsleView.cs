using UnityEngine;

/// <summary>
/// The damsel's island on the map, showing the riddle stage; solving a riddle moves it on.
/// </summary>
public class DamselIsleView : MonoBehaviour
{
    public int currentStage;
    public bool shown;

    public RectTransform rectTransform { get { return transform as RectTransform; } }

    public void Init(int stage)
    {
        currentStage = stage;
        shown = true;
        Debug.Log("damsel island at stage " + stage);
    }

    public void JustShow()
    {
        shown = true;
        Debug.Log("damsel island shown");
    }

    public void Reset()
    {
        Debug.Log("damsel island reset at stage " + currentStage);
    }

    public void SolveRiddle()
    {
        currentStage++;
        Debug.Log("damsel riddle solved, stage " + currentStage);
        DamselManager.onStageChange.Invoke(currentStage);
    }
}
