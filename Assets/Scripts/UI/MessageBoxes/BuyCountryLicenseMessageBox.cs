/*
 * Message box for buying a country licence. Setup shows the cost; Buy asks World to buy it for the
 * local player, logs analytics on success or shows the no-money error otherwise. The box destroys
 * itself either way.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuyCountryLicenseMessageBox : MonoBehaviour {

    [SerializeField] private Text bottomText;
    [SerializeField] private GameObject uiTutorialArrow;
    /// <summary>
    /// Static flag read only in Setup, and it can only turn the arrow on, so it must be set before
    /// Setup runs.
    /// </summary>
    public static bool TutorialArrow;

    public Country Country { get; private set; }

    public void Setup(Country country) {
        Country = country;
        bottomText.text = country.LicenseCost.ToString("N0");
        if (TutorialArrow) {
            uiTutorialArrow.SetActive(true);
        }
    }

    public void Buy() {
        var licence = World.Instance.BuyCountryLicense(Country, WorldView.Instance.Player);
        if (licence) {
            Analytics.CountryLicenceBought(Country.Name, WorldView.Instance.Player.NetWorth, WorldView.GameSettings.mode, World.Instance.Time, WorldView.GameSettings.missionIndex);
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
        // Enter or keypad Enter acts as Buy; because Buy destroys the box, one press buys at most
        // once.
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) {
            Buy();
        }
    }
}
