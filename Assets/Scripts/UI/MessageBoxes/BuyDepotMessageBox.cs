/*
 * Message box for buying a depot of one travel type at a station. Setup shows the cost from
 * Depot.CalcBuyingCost; Buy asks World for the depot, then logs analytics with the player's depot
 * count or shows the no-money error. The box is destroyed either way.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuyDepotMessageBox : MonoBehaviour {

    [SerializeField] private Text bottomText;
    [SerializeField] private GameObject uiTutorialArrow;
    /// <summary>
    /// Static flag read only in Setup, and it can only show the arrow, so it must be set before
    /// Setup runs.
    /// </summary>
    public static bool TutorialArrow;

    public Station Station { get; private set; }
    public TravelType TravelType { get; private set; }

    public void Setup(Station station, TravelType travelType) {
        Station = station;
        TravelType = travelType;
        bottomText.text = Depot.CalcBuyingCost(travelType).ToString("N0");
        if (TutorialArrow) {
            uiTutorialArrow.SetActive(true);
        }
    }

    public void Buy() {
        var depot = World.Instance.BuyDepot(TravelType, Station, WorldView.Instance.Player);

        // A null depot is always reported as lack of money, whatever made the purchase fail.
        if (depot != null) {
            Analytics.DepotBought(WorldView.Instance.Player.Depots.Count, TravelType, WorldView.GameSettings.mode, World.Instance.Time, WorldView.GameSettings.missionIndex);
        }
        else {
            HUD.Instance.ShowNoMoneyError();
        }

        Destroy(gameObject);
    }

    public void Close() {
        Destroy(gameObject);
    }

    void Update() {
        // Enter or keypad Enter buys and, through Buy, closes the box.
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) {
            Buy();
        }
    }
}
