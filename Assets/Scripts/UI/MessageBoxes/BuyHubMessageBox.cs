/*
 * Message box for buying a hub at a station. The displayed cost is GameData's hub BaseCost; Buy
 * asks World for the hub, logs analytics with the hub count on success or shows the no-money
 * error, then destroys the box.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuyHubMessageBox : MonoBehaviour {

    [SerializeField] private Text bottomText;

    public Station Station { get; private set; }

    public void Setup(Station station) {
        Station = station;
        bottomText.text = GameData.Data.Hub.BaseCost.ToString("N0");
    }

    public void Buy() {
        var hub = World.Instance.BuyHub(Station, WorldView.Instance.Player);
        
        // Any null result is shown as the no-money error.
        if (hub != null) {
            Analytics.HubBought(WorldView.Instance.Player.Hubs.Count, WorldView.GameSettings.mode, World.Instance.Time, WorldView.GameSettings.missionIndex);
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
        // Enter or keypad Enter confirms the purchase.
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) {
            Buy();
        }
    }
}
