/*
 * Shows one game event as a row: Setup fills the icon, translated title, description and time
 * text, then picks the background sprite. Start subscribes to the event's change notification so
 * the background is picked again when the event changes, and OnDestroy unsubscribes. Setup must
 * run before Start, since both read GameEvent. The days text is rebuilt every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemStationEvent : MonoBehaviour
{
    [SerializeField]
    private Sprite notActiveBackground;

    [SerializeField]
    private Sprite activeBackground;

    [SerializeField]
    private Sprite neutralActiveBackground;

    [SerializeField]
    private Sprite criticalBackground;

    [SerializeField]
    private Sprite notActiveBackgroundEnd;

    [SerializeField]
    private Sprite activeBackgroundEnd;

    [SerializeField]
    private Sprite neutralActiveBackgroundEnd;

    [SerializeField]
    private Sprite criticalBackgroundEnd;

    [SerializeField]
    private Image uiBackground;

    [SerializeField]
    private Image uiIcon;

    [SerializeField]
    private Text uiName;

    [SerializeField]
    private Text uiTime;

    [SerializeField]
    private Text uiDescription;

    /// <summary>
    /// Starts as true, so a row shows the End sprite variant until SetLast says otherwise.
    /// </summary>
    private bool isLast = true;

    public GameEvent GameEvent { get; private set; }

    public void Setup(GameEvent gameEvent)
    {
        GameEvent = gameEvent;

        uiIcon.sprite = gameEvent.Data.Icon;
        uiName.text = TextDatabase.Translate(gameEvent.Data.Title);
        UpdateTimeText();
        uiDescription.text = TextDatabase.Translate(gameEvent.Data.TextDetail);

        UpdateEvent();
    }

    public void SetLast(bool last)
    {
        isLast = last;
        UpdateEvent();
    }

    private void Start()
    {
        UpdateEvent();
        GameEvent.OnEventChanged += UpdateEvent;
    }

    public void OnDestroy()
    {
        GameEvent.OnEventChanged -= UpdateEvent;
    }

    /// <summary>
    /// Critical is checked first, so a critical event gets the critical sprite whether it is active
    /// or not. Otherwise an active event is split into neutral and regular, and an inactive one
    /// gets the not-active sprite. Each case takes its End variant when isLast is set.
    /// </summary>
    private void UpdateEvent()
    {
        if (GameEvent.Data.critical)
        {
            uiBackground.sprite = isLast ? criticalBackgroundEnd : criticalBackground;
        }
        else if (GameEvent.IsActive)
        {
            if (GameEvent.Data.neutral)
            {
                uiBackground.sprite = isLast ? neutralActiveBackgroundEnd : neutralActiveBackground;
            }
            else
            {
                uiBackground.sprite = isLast ? activeBackgroundEnd : activeBackground;
            }
        }
        else
        {
            uiBackground.sprite = isLast ? notActiveBackgroundEnd : notActiveBackground;
        }
        // Resizes the image to the picked sprite's own pixel size.
        uiBackground.SetNativeSize();
    }

    public void Locate()
    {
        if (GameEvent.Position.HasValue)
        {
            WorldView.Instance.SetCameraPosition(GameEvent.Position.Value);
        }
    }

    public void Update()
    {
        UpdateTimeText();
    }

    private void UpdateTimeText()
    {
        // The same DaysLeft value counts down to the end while the event is active and to the
        // start otherwise; for example, DaysLeft 4 turns the {value} placeholder into "4".
        if (GameEvent.IsActive)
        {
            uiTime.text = TextDatabase.Translate("event.ends_in").Replace("{value}", GameEvent.DaysLeft.ToString());
        }
        else
        {
            uiTime.text = TextDatabase.Translate("event.starts_in").Replace("{value}", GameEvent.DaysLeft.ToString());
        }
    }
}
