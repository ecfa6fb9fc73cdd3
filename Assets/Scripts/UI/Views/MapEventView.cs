/*
 * Shows one game event on the map as a card with an icon, translated title and description, a
 * countdown, and a background that reflects the event's state. A hint appears while the pointer is
 * over the card. Setup must run before Start, because Start and every other member read GameEvent.
 * Start subscribes UpdateEvent to the event's OnEventChanged, and OnDestroy removes that
 * subscription. The countdown text is rebuilt every frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MapEventView : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    #region attributes
    [SerializeField] private Sprite notActiveBackground;
    [SerializeField] private Sprite activeBackground;
    [SerializeField] private Sprite neutralActiveBackground;
    [SerializeField] private Sprite criticalBackground;
    [SerializeField] private Image uiBackground;
    [SerializeField] private Image uiIcon;
    [SerializeField] private Text uiName;
    [SerializeField] private Text uiTime;
    [SerializeField] private Text uiDescription;
    [SerializeField] private GameObject uiHint;

    public GameEvent GameEvent { get; private set; }
    #endregion

    #region methods
    /// <summary>
    /// Sets up the map event view with the event's icon, texts and background
    /// </summary>
    /// <param name="gameEvent"></param>
    /// <param name="position"></param>
    public void Setup(GameEvent gameEvent, Vector2 position)
    {
        this.GameEvent = gameEvent;
        uiIcon.sprite = gameEvent.Data.Icon;
        uiName.text = TextDatabase.Translate(gameEvent.Data.Title);
        UpdateTimeText();

        this.uiDescription.text = TextDatabase.Translate(gameEvent.Data.TextDetail);

        UpdateEvent();
    }
    private void Start()
    {
        UpdateEvent();
        this.GameEvent.OnEventChanged += UpdateEvent;
    }
    public void OnDestroy()
    {
        this.GameEvent.OnEventChanged -= UpdateEvent;
    }
    /// <summary>
    /// A critical event always gets the critical sprite, whether it is active or not. Otherwise an
    /// active event gets the neutral or normal active sprite depending on Data.neutral, and an
    /// inactive event gets the not-active sprite.
    /// </summary>
    private void UpdateEvent()
    {
        if (this.GameEvent.Data.critical)
        {
            this.uiBackground.sprite = criticalBackground;
        }
        else if (this.GameEvent.IsActive)
        {
            this.uiBackground.sprite = GameEvent.Data.neutral ? neutralActiveBackground : activeBackground;
        }
        else
        {
            this.uiBackground.sprite = notActiveBackground;
        }
    }
    /// <summary>
    /// Moves the world view camera to the event
    /// </summary>
    public void Locate()
    {
        // Events without a position leave the camera where it is.
        if (GameEvent.Position.HasValue)
        {
            WorldView.Instance.SetCameraPosition(GameEvent.Position.Value);
        }
    }

    public void Update()
    {
        // Update timeleft
        UpdateTimeText();
    }

    private void UpdateTimeText()
    {
        // Active events count down to their end and inactive events to their start. Both replace
        // {value} in the translated text with DaysLeft.
        if (this.GameEvent.IsActive)
        {
            this.uiTime.text = TextDatabase.Translate("event.ends_in").Replace("{value}", this.GameEvent.DaysLeft.ToString());
        }
        else
        {
            this.uiTime.text = TextDatabase.Translate("event.starts_in").Replace("{value}", this.GameEvent.DaysLeft.ToString());
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        this.uiHint.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        this.uiHint.SetActive(false);
    }
    #endregion
}
