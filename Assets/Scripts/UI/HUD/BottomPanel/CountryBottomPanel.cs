/*
 * Shows a country's name, license cost and city count in a bottom panel, and each frame decides
 * whether its license can be bought. Setup stores the country between PreInit and PostInit, and
 * Initialize fills the texts from it. Update reads the career mission and the player's money.
 */
using UnityEngine;
using UnityEngine.UI;

public class CountryBottomPanel : InitBehaviour
{
    public Country Country { get; private set; }

    [SerializeField] private MovingTextRight uiTitle = default;
    [SerializeField] private Text uiHintCost = default;
    [SerializeField] private Text uiNumberOfCities = default;
    [SerializeField] private Text uiLicencePrice = default;
    [SerializeField] private IconButton uiBuyButton = default;
    [SerializeField] private Image uiLock = default;
    

    public void Setup(Country country)
    {
        // A null country hides the panel, and because Unity skips Update on inactive objects,
        // Update never reaches the null Country.
        gameObject.SetActive(country != null);

        PreInit();
        Country = country;
        PostInit();
    }

    protected override void Initialize()
    {
        if (Country != null)
        {
            uiTitle.Text = Country.Name;
            uiHintCost.text = Country.LicenseCost.ToString("N0");
            uiLicencePrice.text = uiHintCost.text;
            uiNumberOfCities.text = Country.CityCount.ToString("N0");
        }
    }

    protected override void Shutdown()
    {
    }

    public void BuyLicense() => HUD.Instance.ShowBuyCountryLicenseMessageBox(Country);

    private void Update()
    {
        // In career mode, a mission without allowedCountries locks the purchase: the lock icon
        // shows and the button is disabled.
        bool a = World.Instance.CareerMode && !World.Instance.Mission.allowedCountries;
        // Otherwise the button is enabled only while the cost does not exceed the player's money,
        // for example a cost of 5000 against 4000 money leaves it disabled.
        uiBuyButton.interactable = !a && Country.LicenseCost <= WorldView.Instance.Player.Money;
        uiLock.gameObject.SetActive(a);
    }
}
