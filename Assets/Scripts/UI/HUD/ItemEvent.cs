/*
 * Shows one game event in a list: its translated title and description, an icon, a countdown to
 * the event's start or end, and a background chosen by its critical, active and neutral flags.
 * Setup must run before Start, which subscribes to the event's change notification through the
 * GameEvent property; OnDestroy removes that subscription. For demand events it adds a second text
 * listing the quarantine, disable and factor effects on people and cargo. The countdown is
 * rewritten every frame, and hovering notifies the tutorial if there is one.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ItemEvent : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    #region Public properties
    public GameEvent GameEvent { get; private set; }
    #endregion

    #region Private serializable fields

    [SerializeField]
    private Sprite notActiveBackground = null;

    [SerializeField]
    private Sprite activeBackground = null;

    [SerializeField]
    private Sprite neutralActiveBackground = null;

    [SerializeField]
    private Sprite criticalBackground = null;

    [SerializeField]
    private Image uiBackground = null;

    [SerializeField]
    private Image uiIcon = null;

    [SerializeField]
    private Text uiName = null;

    [SerializeField]
    private Text uiTime = null;

    [SerializeField]
    private Text uiDescription = null;

    [SerializeField]
    private Text uiDescription2 = null;

    #endregion

    #region Public methods
    /// <summary>
    /// Stores the event and fills every text. UpdateEvent at the end sets the background, so the
    /// item is correct even before Start runs.
    /// </summary>
    public void Setup(GameEvent gameEvent)
    {
        GameEvent = gameEvent;

        uiIcon.sprite = gameEvent.Data.Icon;
        uiName.text = TextDatabase.Translate(gameEvent.Data.Title);
        UpdateTimeText();
        uiDescription.text = TextDatabase.Translate(gameEvent.Data.TextDetail);
        // Lines are appended in a fixed order: people quarantine, incoming and outgoing, then the
        // same three for cargo. Each line is preceded by a newline only when there is already
        // text.
        if(gameEvent is GameEvent.DemandEvent)
        {
            GameEvent.DemandEvent demandEvent = gameEvent as GameEvent.DemandEvent;
            string description = "";
            if (demandEvent.People.CountryQuarantine)
            {
                description += (description.Length != 0 ? "\n" : "") + TextDatabase.Translate("event.common.people.quarantine");
            }
            // A disabled direction takes precedence over its factor, and a factor of exactly zero
            // adds no line.
            if (demandEvent.People.DisableIncoming)
            {
                description += (description.Length != 0 ? "\n" : "") + TextDatabase.Translate("event.common.people.disabled_incoming");
            }
            else if (demandEvent.People.IncomingFactor != 0f)
            {
                // The factor is shown as a whole percentage: 0.25 becomes 25 and -0.5 becomes -50.
                // N0 also applies the current culture's digit grouping.
                description += (description.Length != 0 ? "\n" : "") + TextDatabase.Translate("event.common.people.incoming_change").Replace("{value}", (demandEvent.People.IncomingFactor * 100).ToString("N0"));
            }
            if (demandEvent.People.DisableOutgoing)
            {
                description += (description.Length != 0 ? "\n" : "") + TextDatabase.Translate("event.common.people.disabled_outgoing");
            }
            else if (demandEvent.People.OutgoingFactor != 0f)
            {
                description += (description.Length != 0 ? "\n" : "") + TextDatabase.Translate("event.common.people.outgoing_change").Replace("{value}", (demandEvent.People.OutgoingFactor * 100).ToString("N0"));
            }
            if (demandEvent.Cargo.CountryQuarantine)
            {
                description += (description.Length != 0 ? "\n" : "") + TextDatabase.Translate("event.common.cargo.quarantine");
            }
            if (demandEvent.Cargo.DisableIncoming)
            {
                description += (description.Length != 0 ? "\n" : "") + TextDatabase.Translate("event.common.cargo.disabled_incoming");
            }
            else if (demandEvent.Cargo.IncomingFactor != 0f)
            {
                description += (description.Length != 0 ? "\n" : "") + TextDatabase.Translate("event.common.cargo.incoming_change").Replace("{value}", (demandEvent.Cargo.IncomingFactor * 100).ToString("N0"));
            }
            if (demandEvent.Cargo.DisableOutgoing)
            {
                description += (description.Length != 0 ? "\n" : "") + TextDatabase.Translate("event.common.cargo.disabled_outgoing");
            }
            else if (demandEvent.Cargo.OutgoingFactor != 0f)
            {
                description += (description.Length != 0 ? "\n" : "") + TextDatabase.Translate("event.common.cargo.outgoing_change").Replace("{value}", (demandEvent.Cargo.OutgoingFactor * 100).ToString("N0"));
            }
            uiDescription2.text = description;
            // The second description is hidden when no effect applies.
            uiDescription2.gameObject.SetActive(description.Length != 0);
        }
        else
        {
            uiDescription2.gameObject.SetActive(false);
        }

        UpdateEvent();
    }

    #endregion

    #region MonoBehaviour methods

    /// <summary>
    /// Refreshes the background and then listens for event changes. GameEvent must already have
    /// been set by Setup.
    /// </summary>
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
    /// Critical takes precedence over any state. Otherwise an active event gets the neutral or the
    /// normal active sprite, and an inactive event gets the not-active sprite.
    /// </summary>
    private void UpdateEvent()
    {
        if (GameEvent.Data.critical)
        {
            uiBackground.sprite = criticalBackground;
        }
        else if (GameEvent.IsActive)
        {
            uiBackground.sprite = GameEvent.Data.neutral ? neutralActiveBackground : activeBackground;
        }
        else
        {
            uiBackground.sprite = notActiveBackground;
        }
    }
    /// <summary>
    /// Moves the camera only for events that carry a position.
    /// </summary>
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

    /// <summary>
    /// Active events show the days until they end, and inactive ones show the days until they
    /// start. When DaysLeft is null the label is hidden; a nullable's ToString yields an empty
    /// string in that case.
    /// </summary>
    private void UpdateTimeText()
    {
        if (GameEvent.IsActive)
        {
            uiTime.text = TextDatabase.Translate("event.ends_in").Replace("{value}", GameEvent.DaysLeft.ToString());
        }
        else
        {
            uiTime.text = TextDatabase.Translate("event.starts_in").Replace("{value}", GameEvent.DaysLeft.ToString());
        }

        uiTime.gameObject.SetActive(GameEvent.DaysLeft != null);
    }
    #endregion

    #region IPointerEnterHandler and IPointerExitHandler implementation

    /// <summary>
    /// Only entering is reported to the tutorial; leaving does nothing.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        Tutorial.Instance?.MouseHoverOverEvent();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
    }

    #endregion
}
