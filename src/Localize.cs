/*
 * Keeps a TextMeshPro label showing the localized text for its translation id, optionally wrapped
 * in a format string. It redraws on Start, on each enable and whenever Localization raises
 * OnUpdate, and unsubscribes when destroyed.
 */
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;

[RequireComponent(typeof(TextMeshProUGUI))]
public class Localize : UIBehaviour
{
    [SerializeField]
    private int translationId;

    [SerializeField]
    private bool useFormat;
    [SerializeField]
    private string format;

    public bool UseFormat
    {
        get { return useFormat; }
        set { useFormat = value; UpdateTexts(); }
    }

    public string Format
    {
        get { return format; }
        set { format = value; UpdateTexts(); }
    }

    TextMeshProUGUI targetText;
    protected override void Awake()
    {
        base.Awake();
        // An id of 0 or less means no localization, and the component then never writes text.
        if (translationId > 0)
            targetText = GetComponent<TextMeshProUGUI>();
    }

    protected override void Start()
    {
        base.Start();
        // Removing before adding keeps at most one listener for this component.
        Localization.OnUpdate.RemoveListener(UpdateTexts);
        Localization.OnUpdate.AddListener(UpdateTexts);

        UpdateTexts();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // OnEnable runs before Start, so the first redraw can come before subscribing; Get loads
        // English on demand.
        UpdateTexts();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Localization.OnUpdate.RemoveListener(UpdateTexts);
    }

    private void UpdateTexts()
    {
        if (translationId > 0)
        {
            string text = Localization.Get(translationId);
            if (targetText == null)
                targetText = GetComponent<TextMeshProUGUI>();
            if (targetText != null)
                targetText.text = useFormat ? string.Format(format, text) : text;
        }
    }

    public void SetFormat(string format = null)
    {
        // Null or empty turns formatting off and clears the stored format.
        if (string.IsNullOrEmpty(format))
        {
            useFormat = false;
            this.format = string.Empty;
        }
        else
        {
            useFormat = true;
            this.format = format;
        }
        UpdateTexts();
    }

    /// <summary>
    /// Replaces the id and the format in one call, then redraws through SetFormat.
    /// </summary>
    public void SetText(int translationId, string format = null)
    {
        this.translationId = translationId;
        SetFormat(format);
    }
}
