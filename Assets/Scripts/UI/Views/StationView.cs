/*
 * Renders one Station on the map as an interactive UI widget. It shows an icon and population
 * styled by size, tags arranged in an arc, depot and hub buttons, an event list, a capture bar and
 * a demand panel. Init must run first: it stores the Station, fills the fixed parts and subscribes
 * handlers to the Station's depot, hub, event, demand and money events, so each later change
 * redraws only its own part. ShowDemands fills the demand panel for a chosen source station and
 * remembers it in FromStation, which the detailed-demand handlers and purchase methods reuse.
 * Pointer, drag and drop input is forwarded to WorldView and HUD, with a press/drag flag
 * separating clicks from drags.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// Displays the Station in the game.
public class StationView : MonoBehaviour, IDragHandler, IScrollHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
	/// <summary>
	/// Cloned once per station tag in Init and parented under uiTags.
	/// </summary>
	[SerializeField] private Image uiTagPrototype;
	/// <summary>
	/// Cloned under uiEvents for every event added; the clones are tracked in the events list.
	/// </summary>
	[SerializeField] private ItemStationEvent uiItemStationEventPrototype;
	[SerializeField] private Text uiTitle;
	[SerializeField] private Text uiText1;
	[SerializeField] private Text uiText2;
	[SerializeField] private Text uiText3;
	[SerializeField] private Text uiText4;
	[SerializeField] private Text uiTextRich1;
	[SerializeField] private Text uiTextRich2;
	[SerializeField] private Text uiTextRich3;
	[SerializeField] private Text uiTextRich4;
	[SerializeField] private Text uiText5;
	[SerializeField] private Text uiPopulation;
	[SerializeField] private GameObject uiRightPanel;
	[SerializeField] private GameObject uiEventsPadding;
	[SerializeField] private GameObject uiDepotsPadding;
	[SerializeField] private GameObject uiHub;
	[SerializeField] private RectTransform uiEvents;
	[SerializeField] private GameObject uiCrownHintArea;
	[SerializeField] private GameObject uiTags;
	[SerializeField] private IconButton uiRoadDepot;
	[SerializeField] private IconButton uiRoadDepotEnd;
	[SerializeField] private IconButton uiRailDepot;
	[SerializeField] private IconButton uiRailDepotEnd;
	[SerializeField] private IconButton uiHangar;
	[SerializeField] private GameObject uiDepotBackground;
	[SerializeField] private Image uiRoadDepotImg;
	[SerializeField] private Image uiRoadDepotImg2;
	[SerializeField] private Image uiRailDepotImg;
	[SerializeField] private Image uiRailDepotImg2;
	[SerializeField] private Image uiHangarImg;
	[SerializeField] private GameObject uiTagBackground;
	[SerializeField] private GameObject uiHighlight;
	[SerializeField] private CanvasGroup uiTagCountGroup;
	[SerializeField] private Text uiTagCountText;
	[SerializeField] private Image uiIcon;
	/// <summary>
	/// Its sprite is picked by station size in Init, and ShowRouteHighlight tints it.
	/// </summary>
	[SerializeField] private Image uiRouteHighlight;
	[SerializeField] private GameObject uiDemandPanel;
	[SerializeField] private Sprite smallIcon;
	[SerializeField] private Sprite mediumIcon;
	[SerializeField] private Sprite largeIcon;
	[SerializeField] private Sprite smallCapitalIcon;
	[SerializeField] private Sprite mediumCapitalIcon;
	[SerializeField] private Sprite largeCapitalIcon;
    [SerializeField] private Sprite routeSmallIcon;
    [SerializeField] private Sprite routeMediumIcon;
    [SerializeField] private Sprite routeLargeIcon;
    /// <summary>
    /// Indexed by tag count minus one, so it needs at least as many entries as the largest TagCount
    /// a station can have.
    /// </summary>
    [SerializeField] private Sprite[] tagBackgrounds;
	[SerializeField] private GameObject uiTutorialArrow;
	[SerializeField] private GameObject uiTutorialFrame;
	[SerializeField] private GameObject uiTutorialDepotArrow;
	[SerializeField] private GameObject uiTutorialDepotArrow2;
	[SerializeField] private DemandView demandPoor;
	[SerializeField] private DemandView demandRich;
	[SerializeField] private DemandView demandCargo;
	[SerializeField] private Text uiPoorHint;
	[SerializeField] private Text uiRichHint;
	[SerializeField] private Text uiCargoHint;
	[SerializeField] private Text uiPoorHintSmall;
    [SerializeField] private GameObject uiInvalidDemandErrorHighlight;
    [SerializeField] private GameObject uiInvalidDemandPass1ErrorHighlight;
    [SerializeField] private GameObject uiInvalidDemandPass2ErrorHighlight;
    [SerializeField] private GameObject uiInvalidDemandPass3ErrorHighlight;
    [SerializeField] private GameObject uiDemandHighlightNumeric;
    [SerializeField] private GameObject uiCaptureBarBackground;
    [SerializeField] private Image uiCaptureBarPlayer;
    [SerializeField] private Image uiCaptureBarOpponent;
    [SerializeField] private Image uiCaptured;
	[SerializeField] private GameObject uiRoadDepotHighlight;
	[SerializeField] private GameObject uiRoadDepotHighlight2;
	[SerializeField] private GameObject uiRailDepotHighlight;
	[SerializeField] private GameObject uiRailDepotHighlight2;
	[SerializeField] private GameObject uiHangarHighlight;
    [SerializeField] private Text uiHint;
    /// <summary>
    /// Set in Init; methods that read it need Init to have run first.
    /// </summary>
    public Station Station { get; private set; }
	/// <summary>
	/// Source station of the last ShowDemands call, null until then; the detailed-demand handlers
	/// compare against it and the BuyDemandDetail methods pass it on.
	/// </summary>
	public Station FromStation { get; private set; }
	[SerializeField] private Text uiPeopleCountPoor;
	[SerializeField] private Text uiPeopleCountRich;
	[SerializeField] private Text uiCargoCount;
	[SerializeField] private CanvasGroup uiDemandGroup;
	/// <summary>
	/// Event items in display order; the last entry is the one treated as the list tail.
	/// </summary>
	List<ItemStationEvent> events = new List<ItemStationEvent>();
	bool selected;
    /// <summary>
    /// True between pointer enter and exit; StartConnectionEditing changes the cursor only while it
    /// is set.
    /// </summary>
    bool mouseHover;
	/// <summary>
	/// Handle returned by HUD.SetCursor and handed back to ResetCursor on pointer exit; -1 means no
	/// cursor was set from here.
	/// </summary>
	int cursorId = -1;
    /// <summary>
    /// Set by OnDrag and cleared by OnPointerDown, so OnPointerUp can tell a drag from a click.
    /// </summary>
    private bool drag;
	
    public void Init(Station station)
    {
        // Assigned before anything below, since SetSelected, SetHub and the depot updates read
        // Station.
        Station = station;
        // The GameObject name also serves as the translation key that UpdateName looks up for the
        // title.
        name = station.Name;

		// Set title and hide demands
        UpdateName();
        HideDemands();

		// Callbacks
		station.OnUpdateDebugText += UpdateDebugText;
		// N0 prints the population with group separators and no decimals, for example 1234567 as
		// 1,234,567 in an English culture.
		uiPopulation.text = station.Population.ToString("N0");
		// Size 2 gets red text, size 1 yellow, any other size white.
		uiPopulation.color = station.Size == 2 ? Color.red : station.Size == 1 ? Color.yellow : Color.white;
		// Grey marks a station whose country the local player hasn't unlocked; UpdateUiIconColor
		// later switches between the same two colors.
		uiIcon.color = WorldView.Instance.Player.IsCountryUnlocked(station.Country) ? Color.white : Color.grey;
        // Sizes 0, 1 and 2 map to the small, medium and large sprites; any other size leaves the
        // prefab's sprites in place.
        switch (station.Size)
        {
            case 0:
                uiIcon.sprite = station.IsCapital ? smallCapitalIcon : smallIcon;
                uiRouteHighlight.sprite = routeSmallIcon;
                break;
            case 1:
                uiIcon.sprite = station.IsCapital ? mediumCapitalIcon : mediumIcon;
                uiRouteHighlight.sprite = routeMediumIcon;
                break;
            case 2:
                uiIcon.sprite = station.IsCapital ? largeCapitalIcon : largeIcon;
                uiRouteHighlight.sprite = routeLargeIcon;
                break;
        }
        // Resizes the highlight image to the pixel size of whichever sprite was just chosen.
        uiRouteHighlight.SetNativeSize();
		
        // The buttons start hidden; SetSelected below runs the depot updates, which show the ones
        // whose depot exists.
        uiRoadDepot.gameObject.SetActive(false);
        uiRailDepot.gameObject.SetActive(false);
        uiHangar.gameObject.SetActive(false);

        // Hub marker and right panel start hidden and are reopened by SetHub and UpdateRightPanel
        // once their conditions hold.
        uiHub.SetActive(false);
        uiRightPanel.SetActive(false);

        // Each tag icon is placed on a circle of radius 85 around the station, starting at 2.9
        // radians and stepping 0.5 radians per tag.
        for (int i = 0; i < station.TagCount; i++)
        {
            var tag = station.GetTag(i);
            Image imgTag = Instantiate(uiTagPrototype, uiTags.transform);
            imgTag.sprite = tag.Data.Sprite;
            imgTag.GetComponent<StationTag>().Setup(tag.Data);
            // Worked values: tag 0 has t = 2.9, giving about (-82.5, 20.3); tag 1 has t = 3.4,
            // giving about (-82.2, -21.7), so successive tags run downward around the left side.
            float t = 2.9f + (i * 0.5f);
            imgTag.transform.localPosition = new Vector3(Mathf.Cos(t) * 85, Mathf.Sin(t) * 85, 0.0f);
        }

        uiTagCountText.text = station.TagCount.ToString();
        // The background is picked by count, so 3 tags use tagBackgrounds[2]; with no tags it is
        // hidden, and SetSelected also keeps it off when TagCount is 0.
        if (station.TagCount > 0) {
            uiTagBackground.GetComponent<Image>().sprite = tagBackgrounds[station.TagCount - 1];
        }
        else {
            uiTagBackground.SetActive(false);
        }
		// Applies the unselected state, which also hides the tags and runs the three depot updates
		// that lay out the depot buttons.
		SetSelected(false);

        // The crown hint area appears on capitals alone.
        uiCrownHintArea.SetActive(station.IsCapital);
        // Hint text is chosen by size like the icon; sizes outside 0 to 2 keep the prefab's text.
        switch (station.Size)
        {
            case 0:
                uiHint.text = TextDatabase.Translate("station.hint.small");
                break;
            case 1:
                uiHint.text = TextDatabase.Translate("station.hint.medium");
                break;
            case 2:
                uiHint.text = TextDatabase.Translate("station.hint.large");
                break;
        }

        // Capture visuals start hidden; UpdateMoneyEarned below decides which one to show.
        uiCaptured.gameObject.SetActive(false);
        uiCaptureBarBackground.gameObject.SetActive(false);
        // The player bar is tinted with the local player's color, found by that player's position
        // in World.Instance.Players.
        uiCaptureBarPlayer.color = PlayerColors.GetColor(System.Array.IndexOf(World.Instance.Players, WorldView.Instance.Player));

        // These handlers ignore the depot argument and redraw from the Station's current depots
        // instead.
        station.OnRoadDepotSet += (Depot depot) => UpdateRoadDepot();
        station.OnRailDepotSet += (Depot depot) => UpdateRailDepot();
        station.OnHangarSet += (Depot depot) => UpdateHangar();
        // Event, demand, money and hub handlers are subscribed before the current state is
        // replayed below, so changes after Init also reach the view.
        station.OnEventAdded += AddEvent;
        station.OnEventRemoved += RemoveEvent;
        station.OnDetailedDemandAdded += AddDetailedDemand;
        station.OnDetailedDemandRemoved += RemoveDetailedDemand;
        station.OnMoneyEarnChanged += UpdateMoneyEarned;
        station.OnHubSet += SetHub;
        // The events report only later changes, so the current hub and capture state are applied
        // once by hand.
        SetHub(Station.Hub);
        UpdateMoneyEarned();

        // Thresholds that split income into low, medium and high in the three SetDemandHint
        // methods, one pair per demand kind.
        demandPoor.SmallMedium = GameData.Data.Demand.DemandSizeSmallMediumPoor;
        demandPoor.MediumLarge = GameData.Data.Demand.DemandSizeMediumLargePoor;
        demandRich.SmallMedium = GameData.Data.Demand.DemandSizeSmallMediumRich;
        demandRich.MediumLarge = GameData.Data.Demand.DemandSizeMediumLargeRich;
        demandCargo.SmallMedium = GameData.Data.Demand.DemandSizeSmallMediumCargo;
        demandCargo.MediumLarge = GameData.Data.Demand.DemandSizeMediumLargeCargo;

        // Replays events already on the station so the list matches its state at Init time.
        foreach (var e in Station.Events)
        {
            AddEvent(e);
        }

        // Second handler on the road depot event. For a depot owned by the local player, it wires
        // repair notifications to the highlight of the button matching the depot's TravelType. It
        // was added after the earlier handler, so it runs after the button layout has been
        // refreshed.
        station.OnRoadDepotSet += (Depot depot) => {
            if (depot != null && depot.Player == WorldView.Instance.Player) {
                switch (depot.TravelType) {
                    case TravelType.Road:
                        // A finished repair lights both highlights at once; OnVehicleRemoved turns
                        // them off once the depot holds no repaired vehicle.
                        depot.OnVehicleRepairFinished += (Depot d, Vehicle vehicle) => {
                            uiRoadDepotHighlight.SetActive(true);
                            uiRoadDepotHighlight2.SetActive(true);
                        };
                        depot.OnVehicleRemoved += (Vehicle vehicle) => {
                            // Rechecks the whole depot rather than the removed vehicle, so the
                            // highlight stays while any other repaired vehicle remains.
                            bool visible = Station.RoadDepot.ContainsRepairedVehicle();
                            uiRoadDepotHighlight.SetActive(visible);
                            uiRoadDepotHighlight2.SetActive(visible);
                        };
                    break;

                    case TravelType.Rail:
                        depot.OnVehicleRepairFinished += (Depot d, Vehicle vehicle) => {
                            uiRailDepotHighlight.SetActive(true);
                            uiRailDepotHighlight2.SetActive(true);
                        };
                        depot.OnVehicleRemoved += (Vehicle vehicle) => {
                            bool visible = Station.RailDepot.ContainsRepairedVehicle();
                            uiRailDepotHighlight.SetActive(visible);
                            uiRailDepotHighlight2.SetActive(visible);
                        };
                    break;

                    case TravelType.Air:
                        depot.OnVehicleRepairFinished += (Depot d, Vehicle vehicle) => {
                            uiHangarHighlight.SetActive(true);
                        };
                        depot.OnVehicleRemoved += (Vehicle vehicle) => {
                            uiHangarHighlight.SetActive(Station.Hangar.ContainsRepairedVehicle());
                        };
                    break;
                }
            }
        };
    }
	
	/// <summary>
	/// Runs UpdateName again at Unity's Start and then follows language changes so the title stays
	/// translated.
	/// </summary>
	void Start()
	{
		UpdateName();
		TextDatabase.OnCurrentLanguageChanged += UpdateName;
	}
	
	void OnDestroy()
	{
		// Unsubscribes from the static TextDatabase event so a destroyed view isn't called after a
		// language change.
		TextDatabase.OnCurrentLanguageChanged -= UpdateName;
	}
	
	private void UpdateName()
	{
		// Translates the GameObject name, which Init set to the station name.
		uiTitle.text = TextDatabase.Translate(name);
	}
	
	public void SetSelected(bool b)
	{
		selected = b;
		// Tags are shown whenever career mode is off; in career mode they are shown only when the
		// current mission enables them.
		bool tagsVisible = !World.Instance.CareerMode || World.Instance.Mission.showTags;
		// The tag background needs selection, at least one tag and visible tags all at once.
		uiTagBackground.SetActive(b && Station.TagCount > 0 && tagsVisible);
		uiTags.SetActive(b && tagsVisible);
		uiHighlight.SetActive(b);
		uiTagCountGroup.gameObject.SetActive(!b && tagsVisible ? false : false);
        UpdateRoadDepot();
        UpdateRailDepot();
        UpdateHangar();
        // A selected station with more than 2 tags fades the capture bar to 0.2 alpha; otherwise
        // it stays at 0.8. Example: selected with 3 tags gives 0.2, selected with 2 gives 0.8.
        uiCaptureBarBackground.GetComponent<CanvasGroup>().alpha = b && Station.TagCount > 2 ? 0.2f : 0.8f;
		// Toggles vehicle highlighting on every connection view whose connection includes this
		// station, so selecting the station highlights the vehicles that serve it.
		foreach (ConnectionView cv in WorldView.Instance.ConnectionViews) {
			if (cv.Connection.Stations.Contains(Station)) {
				cv.VehicleHighlight = b;
			}
		}
	}
	
	public void SetTutorialArrowVisible(bool v)
	{
		uiTutorialArrow.SetActive(v);
		// The poor demand size decides which tutorial highlight appears.
		int demandSize = demandPoor.GetDemandSize();
        // Easy and Normal difficulties use the single numeric highlight; other difficulties use
        // the three size-specific highlights.
        bool demandByNumeric = (
            World.Instance.GameSettings.difficulty == GameSettings.Difficulty.Easy ||
            World.Instance.GameSettings.difficulty == GameSettings.Difficulty.Normal
        );
		if (v) {
            if (demandByNumeric) {
                // In numeric mode the highlight shows for any demand size of 1 or more.
                uiDemandHighlightNumeric.gameObject.SetActive(demandSize >= 1);
                uiDemandHighlightNumeric.GetComponent<ErrorHighlight>().SetPermanent(true);
            }
            else {
                // Exactly one of the three is active when demandSize is 1, 2 or 3; size 0 or a
                // size above 3 shows none. Example: size 2 turns on only the second highlight.
                uiInvalidDemandPass1ErrorHighlight.gameObject.SetActive(demandSize == 1);
                uiInvalidDemandPass2ErrorHighlight.gameObject.SetActive(demandSize == 2);
                uiInvalidDemandPass3ErrorHighlight.gameObject.SetActive(demandSize == 3);
                uiInvalidDemandPass1ErrorHighlight.GetComponent<ErrorHighlight>().SetPermanent(true);
                uiInvalidDemandPass2ErrorHighlight.GetComponent<ErrorHighlight>().SetPermanent(true);
                uiInvalidDemandPass3ErrorHighlight.GetComponent<ErrorHighlight>().SetPermanent(true);
            }
		}
		else {
            // Hiding turns off the highlights, and their permanent flag, for the set chosen by the
            // current difficulty.
            if (demandByNumeric) {
                uiDemandHighlightNumeric.gameObject.SetActive(false);
                uiDemandHighlightNumeric.GetComponent<ErrorHighlight>().SetPermanent(false);
            }
            else {
                uiInvalidDemandPass1ErrorHighlight.gameObject.SetActive(false);
                uiInvalidDemandPass2ErrorHighlight.gameObject.SetActive(false);
                uiInvalidDemandPass3ErrorHighlight.gameObject.SetActive(false);
                uiInvalidDemandPass1ErrorHighlight.GetComponent<ErrorHighlight>().SetPermanent(false);
                uiInvalidDemandPass2ErrorHighlight.GetComponent<ErrorHighlight>().SetPermanent(false);
                uiInvalidDemandPass3ErrorHighlight.GetComponent<ErrorHighlight>().SetPermanent(false);
            }
		}
	}

	public void SetTutorialFrameVisible(bool v)
	{
		uiTutorialFrame.SetActive(v);
	}

	public void SetTutorialDepotArrowVisible(bool v)
	{
		uiTutorialDepotArrow.SetActive(v);
		uiTutorialDepotArrow2.SetActive(v);
	}
	
	private void AddEvent(GameEvent e)
	{
		// The previous tail item is told it is no longer last before the new item is appended
		// after it.
		if (events.Count > 0) {
			events[events.Count - 1].SetLast(false);
		}
		// Instantiated as a child of uiEvents, so sibling order follows the order of AddEvent
		// calls.
		ItemStationEvent i = Instantiate(uiItemStationEventPrototype, uiEvents);
		i.Setup(e);
		events.Add(i);
		// A new event can make the right panel appear for the first time.
		UpdateRightPanel();
	}
	
	private void RemoveEvent(GameEvent e)
	{
		// Searches from the end and removes just the first match it finds, the latest item for
		// that event.
		for (int i = events.Count - 1 ; i >= 0 ; i--) {
			if (events[i].GameEvent == e) {
				// When the tail is removed and items remain, the one before it becomes the new
				// tail. Example: with items A, B, C, removing C marks B as last; removing B
				// instead leaves C as last.
				if (i == events.Count - 1 && i > 0) {
					events[i - 1].SetLast(true);
				}
				// Unity defers Destroy to the end of the frame, while RemoveAt drops the entry
				// from the list immediately.
				Destroy(events[i].gameObject);
				events.RemoveAt(i);
				break;
			}
		}
		// The panel is refreshed only once the list becomes empty, because while events remain it
		// stays visible.
		if (events.Count == 0) {
			UpdateRightPanel();
		}
	}

    private void SetHub(Hub hub)
    {
        // The hub marker follows the argument, while UpdateRightPanel reads Station.Hub.
        uiHub.SetActive(hub != null);
        UpdateRightPanel();
    }

	private void UpdateRightPanel()
	{
		// The right panel shows when any event, hub or depot exists. The events padding needs
		// events or a hub, and the depots padding needs a hub or any depot. Example: a station
		// with only a hangar shows the panel and the depots padding but not the events padding.
		uiRightPanel.SetActive(events.Count > 0 || Station.Hub != null || Station.RoadDepot != null || Station.RailDepot != null || Station.Hangar != null);

		uiEventsPadding.SetActive(events.Count > 0 || Station.Hub != null);
		uiDepotsPadding.SetActive(Station.Hub != null || Station.RoadDepot != null || Station.RailDepot != null || Station.Hangar != null);
	}
	
	private void AddDetailedDemand(Station otherStation, Player player, int type)
	{
		// Demand detail bought by other players leaves this view unchanged.
		if (player != WorldView.Instance.Player) {
			return;
		}
		// Applies only while the panel shows demand from the same source station; type 0 is poor,
		// 1 rich and 2 cargo, and other values are ignored.
		if (FromStation == otherStation) {
			switch (type) {
				case 0: demandPoor.Detailed = true; break;
				case 1: demandRich.Detailed = true; break;
				case 2: demandCargo.Detailed = true; break;
			}
		}
	}
	
	private void RemoveDetailedDemand(Station otherStation, Player player, int type)
	{
		if (player != WorldView.Instance.Player) {
			return;
		}
		// Mirrors AddDetailedDemand, clearing the flag for the same source and type.
		if (FromStation == otherStation) {
			switch (type) {
				case 0: demandPoor.Detailed = false; break;
				case 1: demandRich.Detailed = false; break;
				case 2: demandCargo.Detailed = false; break;
			}
		}
	}
	
	private void UpdateRoadDepot()
	{
		// The color is refreshed only when a depot exists; without one, UpdateDepot keeps the
		// button hidden, so its old color never shows.
		if (Station.RoadDepot != null) {
            // The owner's index in World.Instance.Players picks the tint, so a competitor's depot
            // shows that competitor's color.
            uiRoadDepotImg.color = PlayerColors.GetColor(System.Array.IndexOf(World.Instance.Players, Station.RoadDepot.Player));
            uiRoadDepotImg2.color = uiRoadDepotImg.color;
        }
        // Button layout and panel visibility are recomputed for all depot kinds, since one depot
        // appearing changes which neighbor uses the end-cap button.
        UpdateDepot();
        UpdateRightPanel();
	}
	
	private void UpdateRailDepot()
	{
		if (Station.RailDepot != null) {
            uiRailDepotImg.color = PlayerColors.GetColor(System.Array.IndexOf(World.Instance.Players, Station.RailDepot.Player));
            uiRailDepotImg2.color = uiRailDepotImg.color;
        }
        UpdateDepot();
        UpdateRightPanel();
	}
	
	private void UpdateHangar()
	{
    	if (Station.Hangar != null) {
            uiHangarImg.color = PlayerColors.GetColor(System.Array.IndexOf(World.Instance.Players, Station.Hangar.Player));
        }
        UpdateDepot();
        UpdateRightPanel();
	}

	private void UpdateDepot()
	{
		// The depot row ends with the last depot present. Road uses its end variant when neither
		// rail nor hangar exists, rail uses its end variant when there is no hangar, and the
		// hangar, when present, is last. Example: road and hangar only shows uiRoadDepot and
		// uiHangar with both rail buttons hidden.
		uiDepotBackground.SetActive(Station.RoadDepot != null || Station.RailDepot != null || Station.Hangar != null);
		uiRoadDepot.gameObject.SetActive(Station.RoadDepot != null && (Station.RailDepot != null || Station.Hangar != null));
		uiRoadDepotEnd.gameObject.SetActive(Station.RoadDepot != null && (Station.RailDepot == null && Station.Hangar == null));
		uiRailDepot.gameObject.SetActive(Station.RailDepot != null && Station.Hangar != null);
		uiRailDepotEnd.gameObject.SetActive(Station.RailDepot != null && Station.Hangar == null);
		uiHangar.gameObject.SetActive(Station.Hangar != null);
		// Interactable mirrors presence for each kind, and both variants of a kind share the same
		// value.
		uiRoadDepot.interactable = Station.RoadDepot != null;
		uiRoadDepotEnd.interactable = uiRoadDepot.interactable;
		uiRailDepot.interactable = Station.RailDepot != null;
		uiRailDepotEnd.interactable = uiRailDepot.interactable;
		uiHangar.interactable = Station.Hangar != null;
	}
	
	private void DemandSize(Image image, int demandSize, Sprite small, Sprite medium, Sprite large, float smallMedium, float mediumLarge)
	{
		image.gameObject.SetActive(demandSize != 0);
		if (demandSize <= smallMedium) {
			image.sprite = small;
		}
		else if (demandSize <= mediumLarge) {
			image.sprite = medium;
		}
		else {
			image.sprite = large;
		}
	}

	private void ShowDemand(Text uiText, Demand demand, string header, bool forward)
	{
        if (demand != null) {
            int income = forward ? (int)demand.totalIncomePerDayForward : (int)demand.totalIncomePerDayBackward;
            int pool = forward ? (int)demand.poolForward : (int)demand.poolBackward;
            int capacity = forward ? (int)demand.poolCapacityForward : (int)demand.poolCapacityBackward;
            uiText.text = $"{header}: {income}, {pool:N0}/{capacity}, <color=red>T:{demand.TicketPriceMin * 100:N0}-{demand.TicketPriceMax * 100:N0}</color>," + 
                    $"<color=yellow> C:{demand.ComfortMin:N1}-{demand.ComfortMax:N1}</color>, <color=blue>S:{demand.SpeedMin:N0}-{demand.SpeedMax:N0}</color>, SC:{demand.scoreMin:N0}-{demand.scoreMax:N0}";
            uiText.gameObject.SetActive(income > 0);
        } else {
            uiText.gameObject.SetActive(false);
        }
	}

	private void SetDemandHintPoor(int income)
	{
        // Reuses one builder per demand kind, clearing it first. The text starts with six spaces,
        // then the translated header with {city} replaced by the untranslated station name, a
        // newline and a level word.
        hintPoorText.Clear();
		hintPoorText.Append("      ");
        hintPoorText.Append(TextDatabase.Translate("station.demand.economy_class").Replace("{city}", Station.Name) + "\n");
		// Level by income: 0 or less is none, up to SmallMedium is low, up to MediumLarge is
		// medium, above that high. Example: with SmallMedium 100 and MediumLarge 300, an income of
		// 250 reads medium and 301 reads high.
		if (income <= 0) {
            hintPoorText.Append(TextDatabase.Translate("station.demand.none"));
		}
		else if (income <= demandPoor.SmallMedium) {
            hintPoorText.Append(TextDatabase.Translate("station.demand.low"));
		}
		else if (income <= demandPoor.MediumLarge) {
            hintPoorText.Append(TextDatabase.Translate("station.demand.medium"));
		}
		else {
            hintPoorText.Append(TextDatabase.Translate("station.demand.high"));
		}
        uiPoorHint.text = hintPoorText.ToString();
		// The economy hint is the one of the three that also fills the small survey hint.
		uiPoorHintSmall.text = TextDatabase.Translate("station.mini_survey.hint_text").Replace("{city}", Station.Name);
	}

	private void SetDemandHintRich(int income)
	{
        // Same layout and tiers as the economy hint, using demandRich's limits.
        hintRichText.Clear();
		hintRichText.Append("      ");
        hintRichText.Append(TextDatabase.Translate("station.demand.first_class").Replace("{city}", Station.Name) + "\n");
		if (income <= 0) {
            hintRichText.Append(TextDatabase.Translate("station.demand.none"));
		}
		else if (income <= demandRich.SmallMedium) {
            hintRichText.Append(TextDatabase.Translate("station.demand.low"));
		}
		else if (income <= demandRich.MediumLarge) {
            hintRichText.Append(TextDatabase.Translate("station.demand.medium"));
		}
		else {
            hintRichText.Append(TextDatabase.Translate("station.demand.high"));
		}
        uiRichHint.text = hintRichText.ToString();
	}

	private void SetDemandHintCargo(int income)
	{
        // Same layout and tiers as the other hints, using demandCargo's limits.
        hintCargoText.Clear();
		hintCargoText.Append("      ");
        hintCargoText.Append(TextDatabase.Translate("station.demand.cargo").Replace("{city}", Station.Name) + "\n");
		if (income <= 0) {
            hintCargoText.Append(TextDatabase.Translate("station.demand.none"));
		}
		else if (income <= demandCargo.SmallMedium) {
            hintCargoText.Append(TextDatabase.Translate("station.demand.low"));
		}
		else if (income <= demandCargo.MediumLarge) {
            hintCargoText.Append(TextDatabase.Translate("station.demand.medium"));
		}
		else {
            hintCargoText.Append(TextDatabase.Translate("station.demand.high"));
		}
        uiCargoHint.text = hintCargoText.ToString();
	}
	
    /// <summary>
    /// These start true so that the first ShowDemands call without demand of a kind still zeroes
    /// that view; after that the reset runs only when demand of that kind changes from present to
    /// absent.
    /// </summary>
    bool poorDemandVisible = true;
    bool richDemandVisible = true;
    bool cargoDemandVisible = true;
	// Loads a passenger and cargo pool/demand for a certain source. 
	public void ShowDemands(Station fromStation, Demand incomingPoor, Demand outgoingPoor, Demand incomingRich, Demand outgoingRich, Demand incomingCargo, Demand outgoingCargo, bool foreign)
	{
		// Stored first so later detailed-demand events and purchases refer to this source.
		this.FromStation = fromStation;

		// Check if any demand is available.
		int totalIncomePoor = incomingPoor != null ? (int)(incomingPoor.totalIncomePerDayForward + incomingPoor.totalIncomePerDayBackward) : 0;
        totalIncomePoor += outgoingPoor != null ? (int)(outgoingPoor.totalIncomePerDayForward + outgoingPoor.totalIncomePerDayBackward) : 0;
		int totalIncomeRich = incomingRich != null ? (int)(incomingRich.totalIncomePerDayForward + incomingRich.totalIncomePerDayBackward) : 0;
		totalIncomeRich += outgoingRich != null ? (int)(outgoingRich.totalIncomePerDayForward + outgoingRich.totalIncomePerDayBackward) : 0;
		int totalIncomeCargo = incomingCargo != null ? (int)(incomingCargo.totalIncomePerDayForward + incomingCargo.totalIncomePerDayBackward) : 0;
		totalIncomeCargo += outgoingCargo != null ? (int)(outgoingCargo.totalIncomePerDayForward + outgoingCargo.totalIncomePerDayBackward) : 0;
		uiDemandPanel.SetActive(totalIncomePoor > 0 || totalIncomeRich > 0 || totalIncomeCargo > 0);

        // Easy and normal modes only see people counts
        bool demandByNumeric = (
            World.Instance.GameSettings.difficulty == GameSettings.Difficulty.Easy ||
            World.Instance.GameSettings.difficulty == GameSettings.Difficulty.Normal
        );

		// Set poor demand
		if (incomingPoor != null) {
			// With both demands present, the view combines the incoming demand's backward
			// direction with the outgoing demand's forward direction: pools and incomes are added,
			// and comfort and speed ranges widen to cover both. Example: backward pool 120 and
			// forward pool 80 give 200; comfort ranges 1.0-2.0 and 1.5-3.0 give 1.0-3.0.
			if (outgoingPoor != null) {
				demandPoor.SetDemand(
					Mathf.Min(incomingPoor.ComfortMin, outgoingPoor.ComfortMin),
					Mathf.Max(incomingPoor.ComfortMax, outgoingPoor.ComfortMax),
					(int)(incomingPoor.poolBackward + outgoingPoor.poolForward),
					(int)(incomingPoor.totalIncomePerDayBackward + outgoingPoor.totalIncomePerDayForward),
					(int)Mathf.Min(incomingPoor.SpeedMin, outgoingPoor.SpeedMin),
					(int)Mathf.Max(incomingPoor.SpeedMax, outgoingPoor.SpeedMax),
					World.Instance.DemandDetailPrice(Station, fromStation, incomingPoor, outgoingPoor, 0),
					incomingPoor.Parent != null || outgoingPoor.Parent != null);
                SetDemandHintPoor((int)(incomingPoor.totalIncomePerDayBackward + outgoingPoor.totalIncomePerDayForward));
                // The people count uses the same combined pool as the demand view.
                uiPeopleCountPoor.text = (incomingPoor.poolBackward + outgoingPoor.poolForward).ToString("N0");
			}
			else {
				demandPoor.SetDemand(
					incomingPoor.ComfortMin,
					incomingPoor.ComfortMax,
					(int)incomingPoor.poolBackward,
					(int)incomingPoor.totalIncomePerDayBackward,
					(int)incomingPoor.SpeedMin,
					(int)incomingPoor.SpeedMax,
					World.Instance.DemandDetailPrice(Station, fromStation, incomingPoor, outgoingPoor, 0),
					incomingPoor.Parent != null);
                SetDemandHintPoor((int)incomingPoor.totalIncomePerDayBackward);
                uiPeopleCountPoor.text = incomingPoor.poolBackward.ToString("N0");
			}
			// Exact counts are offered on Easy and Normal only; the detailed-demand loop below can
			// still hide them.
			uiPeopleCountPoor.transform.parent.gameObject.SetActive(demandByNumeric);
            poorDemandVisible = true;
		}
		else if (outgoingPoor != null) {
            // Only outgoing demand exists, so its forward direction alone is shown.
            demandPoor.SetDemand(
                outgoingPoor.ComfortMin,
                outgoingPoor.ComfortMax,
                (int)outgoingPoor.poolForward,
                (int)outgoingPoor.totalIncomePerDayForward,
                (int)outgoingPoor.SpeedMin,
                (int)outgoingPoor.SpeedMax,
				World.Instance.DemandDetailPrice(Station, fromStation, incomingPoor, outgoingPoor, 0),
                outgoingPoor.Parent != null);
            SetDemandHintPoor((int)outgoingPoor.totalIncomePerDayForward);
            uiPeopleCountPoor.text = outgoingPoor.poolForward.ToString("N0");
            uiPeopleCountPoor.transform.parent.gameObject.SetActive(demandByNumeric);
            poorDemandVisible = true;
        }
        else if (poorDemandVisible) {
            // Runs once after demand of this kind disappears, clearing the view, the hint and the
            // count label.
            poorDemandVisible = false;
            demandPoor.SetDemand(0.0f, 0.0f, 0, 0, 0, 0, 0, false);
            SetDemandHintPoor(0);
            uiPeopleCountPoor.transform.parent.gameObject.SetActive(false);
		}
		
		// Set rich demand
		if (incomingRich != null) {
			// Rich demand follows the poor logic, passing type index 1 to DemandDetailPrice.
			if (outgoingRich != null) {
				demandRich.SetDemand(
					Mathf.Min(incomingRich.ComfortMin, outgoingRich.ComfortMin),
					Mathf.Max(incomingRich.ComfortMax, outgoingRich.ComfortMax),
					(int)(incomingRich.poolBackward + outgoingRich.poolForward),
					(int)(incomingRich.totalIncomePerDayBackward + outgoingRich.totalIncomePerDayForward),
					(int)Mathf.Min(incomingRich.SpeedMin, outgoingRich.SpeedMin),
					(int)Mathf.Max(incomingRich.SpeedMax, outgoingRich.SpeedMax),
					World.Instance.DemandDetailPrice(Station, fromStation, incomingRich, outgoingRich, 1),
					incomingRich.Parent != null || outgoingRich.Parent != null);
                SetDemandHintRich((int)(incomingRich.totalIncomePerDayBackward + outgoingRich.totalIncomePerDayForward));
                uiPeopleCountRich.text = (incomingRich.poolBackward + outgoingRich.poolForward).ToString("N0");
			}
			else {
				demandRich.SetDemand(
					incomingRich.ComfortMin,
					incomingRich.ComfortMax,
					(int)incomingRich.poolBackward,
					(int)incomingRich.totalIncomePerDayBackward,
					(int)incomingRich.SpeedMin,
					(int)incomingRich.SpeedMax,
					World.Instance.DemandDetailPrice(Station, fromStation, incomingRich, outgoingRich, 1),
					incomingRich.Parent != null);
                SetDemandHintRich((int)incomingRich.totalIncomePerDayBackward);
                uiPeopleCountRich.text = incomingRich.poolBackward.ToString("N0");
			}
			uiPeopleCountRich.transform.parent.gameObject.SetActive(demandByNumeric);
            richDemandVisible = true;
		}
		else if (outgoingRich != null) {
            demandRich.SetDemand(
                outgoingRich.ComfortMin,
                outgoingRich.ComfortMax,
                (int)outgoingRich.poolForward,
                (int)outgoingRich.totalIncomePerDayForward,
                (int)outgoingRich.SpeedMin,
                (int)outgoingRich.SpeedMax,
                World.Instance.DemandDetailPrice(Station, fromStation, incomingRich, outgoingRich, 1),
                outgoingRich.Parent != null);
            SetDemandHintRich((int)outgoingRich.totalIncomePerDayForward);
            uiPeopleCountRich.text = outgoingRich.poolForward.ToString("N0");
            uiPeopleCountRich.transform.parent.gameObject.SetActive(demandByNumeric);
            richDemandVisible = true;
        }
        else if (richDemandVisible) {
            richDemandVisible = false;
            demandRich.SetDemand(0.0f, 0.0f, 0, 0, 0, 0, 0, false);
            SetDemandHintRich(0);
            uiPeopleCountRich.transform.parent.gameObject.SetActive(false);
		}
		
		// Set cargo demand
		if (incomingCargo != null) {
			// Cargo follows the same logic with type index 2, and its count label is uiCargoCount.
			if (outgoingCargo != null) {
				demandCargo.SetDemand(
					Mathf.Min(incomingCargo.ComfortMin, outgoingCargo.ComfortMin),
					Mathf.Max(incomingCargo.ComfortMax, outgoingCargo.ComfortMax),
					(int)(incomingCargo.poolBackward + outgoingCargo.poolForward),
					(int)(incomingCargo.totalIncomePerDayBackward + outgoingCargo.totalIncomePerDayForward),
					(int)Mathf.Min(incomingCargo.SpeedMin, outgoingCargo.SpeedMin),
					(int)Mathf.Max(incomingCargo.SpeedMax, outgoingCargo.SpeedMax),
					World.Instance.DemandDetailPrice(Station, fromStation, incomingCargo, outgoingCargo, 2),
					incomingCargo.Parent != null || outgoingCargo.Parent != null);
                SetDemandHintCargo((int)(incomingCargo.totalIncomePerDayBackward + outgoingCargo.totalIncomePerDayForward));
                uiCargoCount.text = (incomingCargo.poolBackward + outgoingCargo.poolForward).ToString("N0");
			}
			else {
				demandCargo.SetDemand(
					incomingCargo.ComfortMin,
					incomingCargo.ComfortMax,
					(int)incomingCargo.poolBackward,
					(int)incomingCargo.totalIncomePerDayBackward,
					(int)incomingCargo.SpeedMin,
					(int)incomingCargo.SpeedMax,
					World.Instance.DemandDetailPrice(Station, fromStation, incomingCargo, outgoingCargo, 2),
					incomingCargo.Parent != null);
                SetDemandHintCargo((int)incomingCargo.totalIncomePerDayBackward);
                uiCargoCount.text = incomingCargo.poolBackward.ToString("N0");
			}
			uiCargoCount.transform.parent.gameObject.SetActive(demandByNumeric);
            cargoDemandVisible = true;
		}
		else if (outgoingCargo != null) {
            demandCargo.SetDemand(
                outgoingCargo.ComfortMin,
                outgoingCargo.ComfortMax,
                (int)outgoingCargo.poolForward,
                (int)outgoingCargo.totalIncomePerDayForward,
                (int)outgoingCargo.SpeedMin,
                (int)outgoingCargo.SpeedMax,
				World.Instance.DemandDetailPrice(Station, fromStation, incomingCargo, outgoingCargo, 2),
                outgoingCargo.Parent != null);
            SetDemandHintCargo((int)outgoingCargo.totalIncomePerDayForward);
            uiCargoCount.text = outgoingCargo.poolForward.ToString("N0");
            uiCargoCount.transform.parent.gameObject.SetActive(demandByNumeric);
            cargoDemandVisible = true;
        }
        else if (cargoDemandVisible) {
            cargoDemandVisible = false;
            demandCargo.SetDemand(0.0f, 0.0f, 0, 0, 0, 0, 0, false);
            SetDemandHintCargo(0);
            uiCargoCount.transform.parent.gameObject.SetActive(false);
		}

		// Set detailed demands display
		bool poorAlreadyDetailed = false;
		bool richAlreadyDetailed = false;
		bool cargoAlreadyDetailed = false;
		// Each DetailedDemands entry holds a source station, a player and a type. Entries bought
		// by the local player for the current source mark that kind as detailed and hide its count
		// label, even if the code above had shown it.
		foreach (var d in Station.DetailedDemands) {
			if (d.Item2 == WorldView.Instance.Player && d.Item1 == fromStation) {
				switch (d.Item3) {
                    case 0:
                    {
                        poorAlreadyDetailed = true;
                        uiPeopleCountPoor.transform.parent.gameObject.SetActive(false); // People count shows exact numbers so always disable it on detailed demands
                        break;
                    }
                    case 1:
                    {
                        richAlreadyDetailed = true;
                        uiPeopleCountRich.transform.parent.gameObject.SetActive(false); // People count shows exact numbers so always disable it on detailed demands
                        break;
                    }
                    case 2:
                    {
                        cargoAlreadyDetailed = true;
                        uiCargoCount.transform.parent.gameObject.SetActive(false); // People count shows exact numbers so always disable it on detailed demands
                        break;
                    }
				}
			}
		}
		// The detailed flags are reassigned on every call, so switching source station clears
		// flags set for the previous one.
		demandPoor.Detailed = poorAlreadyDetailed;
		demandRich.Detailed = richAlreadyDetailed;
		demandCargo.Detailed = cargoAlreadyDetailed;
		
		// Foreign demand is dimmed to 0.4 alpha; otherwise the group is fully opaque.
		uiDemandGroup.alpha = foreign ? 0.4f : 1.0f;
	}
	
	private void UpdateDebugText()
	{
	}
	
	// Hides the demand panel
	public void HideDemands()
	{
		// Hides the text lines and the panel but leaves the DemandView contents and FromStation as
		// they were.
		uiText1.gameObject.SetActive(false);
		uiText2.gameObject.SetActive(false);
		uiText3.gameObject.SetActive(false);
		uiText4.gameObject.SetActive(false);
		uiTextRich1.gameObject.SetActive(false);
		uiTextRich2.gameObject.SetActive(false);
		uiTextRich3.gameObject.SetActive(false);
		uiTextRich4.gameObject.SetActive(false);
		uiDemandPanel.SetActive(false);
	}

	public bool Interactable {
		get {
			// Reads and writes blocksRaycasts on this object's CanvasGroup, so when it is false
			// the view stops receiving pointer events; a CanvasGroup must be present, because
			// GetComponent returns null otherwise.
			return GetComponent<CanvasGroup>().blocksRaycasts;
		}
		set {
			GetComponent<CanvasGroup>().blocksRaycasts = value;
		}
	}
	
	public void SetPopularity(float popPoor, float popRich, float popCargo)
	{
	}
	
	public void Drop(DropArea.DropEventData data)
	{
		// Only vehicles are handled; other dragged objects leave data.accept untouched.
		if (data.obj is Vehicle) {
			Vehicle v = data.obj as Vehicle;
			// Each travel type needs a matching depot here that is owned by the local player.
			// accept is set whenever that holds, but the vehicle is sent only when data.drop is
			// true.
			switch (v.TravelType) {
				case TravelType.Road:
					if (Station.RoadDepot != null && Station.RoadDepot.Player == WorldView.Instance.Player) {
						data.accept = true;
						if (data.drop) {
							WorldView.Instance.SendVehicleToDepot(v, Station.RoadDepot);
						}
					}
				break;
				
				case TravelType.Rail:
					if (Station.RailDepot != null && Station.RailDepot.Player == WorldView.Instance.Player) {
						data.accept = true;
						if (data.drop) {
							WorldView.Instance.SendVehicleToDepot(v, Station.RailDepot);
						}
					}
				break;
				
				case TravelType.Air:
					if (Station.Hangar != null && Station.Hangar.Player == WorldView.Instance.Player) {
						data.accept = true;
						if (data.drop) {
							WorldView.Instance.SendVehicleToDepot(v, Station.Hangar);
						}
					}
				break;
			}
		}
	}
	
    public void OpenOrBuyRoadDepot()
    {
        // An own depot opens its window, a competitor's opens the competition view, and a missing
        // one brings up the offer to buy a road depot here.
        if (Station.RoadDepot != null) {
            if (Station.RoadDepot.Player == WorldView.Instance.Player) {
                HUD.Instance.ShowDepotWindow(Station.RoadDepot);
            } else {
                HUD.Instance.ShowCompetitionDepotWindow(Station.RoadDepot);
            }
        } else {
            HUD.Instance.ShowBuyDepotMessageBox(TravelType.Road, Station);
        }
    }
	
    public void OpenOrBuyRailDepot()
    {
        // Same three-way choice as the road depot, for rail.
        if (Station.RailDepot != null) {
            if (Station.RailDepot.Player == WorldView.Instance.Player) {
                HUD.Instance.ShowDepotWindow(Station.RailDepot);
            } else {
                HUD.Instance.ShowCompetitionDepotWindow(Station.RailDepot);
            }
        } else {
            HUD.Instance.ShowBuyDepotMessageBox(TravelType.Rail, Station);
        }
    }

    public void OpenOrBuyHangar()
    {
        // Same three-way choice for the hangar, using TravelType.Air for the purchase.
        if (Station.Hangar != null) {
            if (Station.Hangar.Player == WorldView.Instance.Player) {
                HUD.Instance.ShowDepotWindow(Station.Hangar);
            } else {
                HUD.Instance.ShowCompetitionDepotWindow(Station.Hangar);
            }
        } else {
            HUD.Instance.ShowBuyDepotMessageBox(TravelType.Air, Station);
        }
    }

    public void OpenHub()
    {
        // Without a hub the call does nothing.
        if (Station.Hub != null) {
            HUD.Instance.ShowHubWindow(Station.Hub);
        }
    }

	public void BuyDemandDetailPoor()
	{
		// Uses the source from the last ShowDemands call and passes the station position along
		// with both stations.
		WorldView.Instance.BuyDemandDetailPoor(FromStation, Station, Station.Position);
	}
	
	public void BuyDemandDetailRich()
	{
		WorldView.Instance.BuyDemandDetailRich(FromStation, Station, Station.Position);
	}
	
	public void BuyDemandDetailCargo()
	{
		WorldView.Instance.BuyDemandDetailCargo(FromStation, Station, Station.Position);
	}

    public void OnDrag(PointerEventData eventData)
    {
		// Drags over the station reach the world view instead of stopping at this widget, and they
		// mark the current press as a drag.
		WorldView.Instance.OnDrag(eventData);
        drag = true;
    }

    public void OnScroll(PointerEventData eventData)
    {
		// Forwarded so scrolling over a station still reaches the world view.
		WorldView.Instance.OnScroll(eventData);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Each new press counts as a click until OnDrag fires.
        drag = false;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // Counts as a click only if no drag happened since the press and clickCount isn't 2: a
        // single click passes, a double click is skipped, and the button is passed on.
        if (!drag && eventData.clickCount != 2) {
            WorldView.Instance.OnStationClick(this, eventData.button);
        }
    }
	
	public void UpdateUiIconColor(bool active)
	{
		// White for active and grey otherwise, matching the unlocked-country colors from Init.
		if (active) {
            uiIcon.color = Color.white;
		}
		else {
            uiIcon.color = Color.grey;
		}
	}
	
	public void SetTextAlpha(float a)
	{
		// Fades the title text and its Outline effect to alpha a while keeping their RGB; the
		// title object must carry an Outline.
		Color c = uiTitle.color;
		c.a = a;
		uiTitle.color = c;

		Outline outline = uiTitle.gameObject.GetComponent<Outline>();
		c = outline.effectColor;
		c.a = a;
		outline.effectColor = c;
	}
	
	public void ShowDemandErrorHighlight()
	{
		
	}

	public void SetTransparent(bool transparent)
	{
		// Half transparency also changes the cursor choice in StartConnectionEditing and
		// OnPointerEnter, which require alpha exactly 1 for the Add cursor.
		GetComponent<CanvasGroup>().alpha = transparent ? 0.5f : 1.0f;
	}
	
	public void ShowRouteHighlight(Color color)
	{
		// The color comes from the caller; Init chose the sprite by size.
		uiRouteHighlight.gameObject.SetActive(true);
		uiRouteHighlight.color = color;
	}
	
	public void HideRouteHighlight()
	{
		uiRouteHighlight.gameObject.SetActive(false);
	}
	
	private void UpdateMoneyEarned()
	{
		// A station with a BestPlayer shows the captured marker in that player's color and no bar.
		if (Station.BestPlayer != null) {
            uiCaptured.gameObject.SetActive(true);
            uiCaptured.color = PlayerColors.GetColor(System.Array.IndexOf(World.Instance.Players, Station.BestPlayer));
            uiCaptureBarBackground.SetActive(false);
		}
		else {
            uiCaptured.gameObject.SetActive(false);
            // While no player has earnings here, the bar stays hidden.
            if (Station.MoneyEarned.Count > 0) {
                uiCaptureBarBackground.SetActive(true);
                if (Station.MoneyEarned.TryGetValue(WorldView.Instance.Player, out long money)) {
                    // The fill is the local player's share of the quota, so 250 earned of a 1000
                    // quota gives 0.25; the float cast makes the division fractional.
                    uiCaptureBarPlayer.fillAmount = (float)money / Station.MoneyQuota;
                }
                else {
                    uiCaptureBarPlayer.fillAmount = 0.0f;
                }
                Player opponent = null;
                long opponentMoney = 0;
                // Picks the other player with the highest earnings. The strict comparison keeps
                // the first one met on ties, and a player with 0 is never picked.
                foreach (KeyValuePair<Player, long> data in Station.MoneyEarned) {
                    if (data.Key != WorldView.Instance.Player && data.Value > opponentMoney) {
                        opponent = data.Key;
                        opponentMoney = data.Value;
                    }
                }
                // With no qualifying opponent, the bar keeps its previous color and fills to 0.
                if (opponent != null) {
                    uiCaptureBarOpponent.color = PlayerColors.GetColor(System.Array.IndexOf(World.Instance.Players, opponent));
                }
                uiCaptureBarOpponent.fillAmount = (float)opponentMoney / Station.MoneyQuota;
            }
            else {
                uiCaptureBarBackground.SetActive(false);
            }
		}
	}

	public void StartConnectionEditing() {
		// Changes the cursor only while the pointer is over this station, using Add at full
		// opacity and Normal otherwise.
		if (mouseHover) {
			cursorId = HUD.Instance.SetCursor(GetComponent<CanvasGroup>().alpha == 1 ? HUD.CursorType.Add : HUD.CursorType.Normal, 15);
		}
	}
	
    public void OnPointerEnter(PointerEventData eventData) {
		mouseHover = true;
		// The cursor changes only while a connection or hub connection is being edited, and the
		// returned id is kept for OnPointerExit.
		if (WorldView.Instance.IsEditingConnection() || WorldView.Instance.IsEditingHubConnection()) {
			cursorId = HUD.Instance.SetCursor(GetComponent<CanvasGroup>().alpha == 1 ? HUD.CursorType.Add : HUD.CursorType.Normal, 15);
		}
	}

    public void OnPointerExit(PointerEventData eventData) {
		mouseHover = false;
		if (cursorId >= -1) {
			// Releases the cursor set on enter or by StartConnectionEditing, then clears the id.
			HUD.Instance.ResetCursor(cursorId);
			cursorId = -1;
		}
	}

    public void UpdateClipper(Vector4 screenRect)
    {
        // Deactivates the whole GameObject when it lies fully outside the given rectangle and
        // reactivates it when it overlaps.
        gameObject.SetActive(VisibilityTest(screenRect));
    }

    private bool VisibilityTest(Vector4 screenRect)
    {
        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so corners[0]
        // holds the minimum and corners[2] the maximum.
        Vector3[] corners = new Vector3[4];
        (transform as RectTransform).GetWorldCorners(corners);
        // screenRect holds min x, min y, max x and max y. The view is hidden only when its box
        // lies entirely left of, below, right of or above it. Example: a box spanning x 100 to 200
        // against a rect with min x 0 and max x 150 overlaps and stays visible.
        if (corners[2].x < screenRect.x) return false;
        if (corners[2].y < screenRect.y) return false;
        if (corners[0].x > screenRect.z) return false;
        if (corners[0].y > screenRect.w) return false;
        return true;
    }

    /// <summary>
    /// One reusable builder per demand kind for the hint texts; field initializers run before any
    /// method, so the builders already exist when the hints are built.
    /// </summary>
    StringBuilder hintPoorText = new StringBuilder();
    StringBuilder hintRichText = new StringBuilder();
    StringBuilder hintCargoText = new StringBuilder();
}
