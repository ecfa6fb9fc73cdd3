/*
 * Message box for buying a subsidiary of one travel type in a country. Setup shows the price from
 * that type's subsidiary data; Buy asks World for it, and the box closes after the attempt.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuySubsidiaryMessageBox : MonoBehaviour {

    [SerializeField] private Text bottomText;

    TravelType travelType;
    Country country;

    public void Setup(TravelType travelType, Country country) {
        this.travelType = travelType;
        this.country = country;

        bottomText.text = GameData.Data.GetSubsidiaryData(travelType).Price.ToString("N0");
    }

    public void Buy() {
        var buy = World.Instance.BuySubsidiary(travelType, country, WorldView.Instance.Player);

        // Only failure gets feedback here, and a null result is shown as lack of money; success
        // logs no analytics.
        if (buy == null) {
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
