/*
 * Shows one rival company in the companies panel and lets the local player bid to buy it. Player
 * is the rival whose name, net worth, depots and vehicles are shown. WorldView.Instance.Player is
 * the bidder: its money bounds the offer scrollbar, and its offer results arrive through
 * OnOfferResolved. Offer sends the bid and locks the controls. Response either removes the row
 * after a successful buyout or unlocks the controls and records the rejected amount. The row also
 * removes itself when the rival is eliminated.
 */
using UnityEngine;
using UnityEngine.UI;
 
public class ItemCompany : InitBehaviour {
    [SerializeField]
    private Text uiCompanyName;

    [SerializeField]
    private Text uiNetworth;

    [SerializeField]
    private Text uiDepots;

    [SerializeField]
    private Text uiVehicles;

    [SerializeField]
    private Text uiYourPreviousOffer;

    [SerializeField]
    private Text uiYourOffer;

    [SerializeField]
    private Scroll uiScrollbar;
    
    [SerializeField]
    private Image uiScrollbarBackground;

    [SerializeField]
    private Text uiResponseText;

    [SerializeField]
    private IconButton uiBuy;

    [SerializeField]
    private Text uiHint;

    [SerializeField]
    private Sprite normalScroll;

    [SerializeField]
    private Sprite disabledScroll;

    [SerializeField]
    private Sprite normalScrollBar;

    [SerializeField]
    private Sprite disabledScrollBar;

    public Player Player { get; private set; }
 
    public void Setup(Player player) {
        PreInit();
        Player = player;
        PostInit();
    }
 
    #region Initialization
    protected override void Initialize() {
        uiCompanyName.text = Player.Name;
        // The colour comes from the player's index in World.Instance.Players, the same lookup the
        // competition rows use.
        uiCompanyName.color = PlayerColors.GetColor(System.Array.IndexOf(World.Instance.Players, Player));
        UpdateNetworth(Player.NetWorth);
        UpdateVehicleCount(null);
        UpdateDepotCount(null);
        Player.OnNetWorthChanged += UpdateNetworth;
        Player.OnVehicleAdded += UpdateVehicleCount;
        Player.OnVehicleRemoved += UpdateVehicleCount;
        Player.OnDepotAdded += UpdateDepotCount;
        Player.OnDepotRemoved += UpdateDepotCount;
        Player.OnNameChanged += UpdateName;
        Player player = WorldView.Instance.Player;
        // A negative offer means none was made. With no previous offer the label stays empty, and
        // the offer field falls back to the previous offer, then to 0. For example, a current
        // offer of -1 and a previous one of 5000 show 5,000.
        long prevOffer = player.GetPreviousOffer(Player);
        uiYourPreviousOffer.text = (prevOffer < 0) ? "" : prevOffer.ToString("N0");
        long offer = player.GetCurrentOffer(Player);
        uiYourOffer.text = (offer < 0 ? (prevOffer < 0 ? 0 : prevOffer) : offer).ToString("N0");
        uiScrollbar.CurrentValue = offer < 0 ? (prevOffer < 0 ? 0 : prevOffer) : offer;
        WorldView.Instance.Player.OnMoneyChange += UpdateScrollBar;
        player.OnOfferResolved += Response;
        World.Instance.OnPlayerEliminated += RemovePlayer;
        // Sets the scrollbar range once from current money; later changes arrive through
        // OnMoneyChange.
        UpdateScrollBar(player.Money, 0, null);
        uiResponseText.gameObject.SetActive(false);
        UpdateValue(0);
        TextDatabase.OnCurrentLanguageChanged += UpdateTexts;
    }

    protected override void Shutdown() {
        Player.OnNetWorthChanged -= UpdateNetworth;
        Player.OnVehicleAdded -= UpdateVehicleCount;
        Player.OnVehicleRemoved -= UpdateVehicleCount;
        Player.OnDepotAdded -= UpdateDepotCount;
        Player.OnDepotRemoved -= UpdateDepotCount;
        Player.OnNameChanged -= UpdateName;
        WorldView.Instance.Player.OnOfferResolved -= Response;
        World.Instance.OnPlayerEliminated -= RemovePlayer;
        WorldView.Instance.Player.OnMoneyChange -= UpdateScrollBar;
        TextDatabase.OnCurrentLanguageChanged -= UpdateTexts;
    }
    #endregion

    #region Player Setup
    private void UpdateName(string name) {
        uiCompanyName.text = name;
    }

    private void UpdateNetworth(long networth) {
        uiNetworth.text = networth.ToString("N0");
    }

    private void UpdateVehicleCount(Vehicle a) {
        uiVehicles.text = Player.Vehicles.Count.ToString();
    }

    private void UpdateDepotCount(Depot a) {
        uiDepots.text = Player.Depots.Count.ToString();
    }

    /// <summary>
    /// The range runs from 0 to the bidder's money but its top never drops below 1, so a player
    /// with 0 or negative money still gets 0..1 instead of an empty range.
    /// </summary>
    private void UpdateScrollBar(long money, long delta, Vector2? position) {
        uiScrollbar.SetMinMaxValue(0, Mathf.Max(1, money));
    }
    #endregion

    #region Value
    private void UpdateTexts() {
        UpdateValue(0);
    }
    
    /// <summary>
    /// N0 groups digits and rounds away decimals; the result goes into the translated hint at its
    /// {value} placeholder.
    /// </summary>
    public void UpdateValue(float value) {
        uiYourOffer.text = value.ToString("N0");
        uiHint.text = TextDatabase.Translate("companies_panel.item.offer_hint").Replace("{value}", value.ToString("N0"));
    }
    #endregion

    #region Offer
    public void Offer() {
        // The scrollbar value is cast to long, dropping any fraction. The controls stay locked and
        // grey until Response handles this rival's result.
        World.Instance.CompanyBuyOffer(WorldView.Instance.Player, Player, (long)uiScrollbar.CurrentValue);
        uiResponseText.gameObject.SetActive(true);
        uiBuy.interactable = false;
        uiScrollbar.Interactable = false;
        uiScrollbar.GetComponent<Image>().sprite = disabledScroll;
        uiScrollbarBackground.sprite = disabledScrollBar;
    }
    
    private void Response(Player player, long offer, bool success) {
        // Every row subscribes to the same bidder event, so each row ignores results for other
        // rivals.
        if (player != Player) {
            return;
        }
        if (success) {
            Analytics.OpponentBuyout(player.Name, WorldView.Instance.Player.NetWorth, player.NetWorth, offer, WorldView.GameSettings.mode, World.Instance.Time, WorldView.GameSettings.missionIndex);
            // On success the rival is bought out, so after logging the buyout the row destroys
            // itself.
            Destroy(gameObject);
        } else {
            uiYourPreviousOffer.text = offer.ToString("N0");
            uiResponseText.gameObject.SetActive(false);
            uiBuy.interactable = true;
            uiScrollbar.Interactable = true;
            uiScrollbar.GetComponent<Image>().sprite = normalScroll;
            uiScrollbarBackground.sprite = normalScrollBar;
        }
    }
    #endregion

    #region Remove Invalid Player
    private void RemovePlayer(Player player) {
        if (player == Player) {
            Destroy(gameObject);
        }
    }
    #endregion
}
