/*
 * Fills one row of a transaction list: from a signed amount and a transaction category it picks a
 * translated label and a matching icon, then writes them and the formatted amount into three UI
 * elements. Setup is the only entry point and can be called on a freshly instantiated copy. All
 * visual references come from serialized fields set in the Inspector, so they must be assigned
 * before Setup runs. The sign of the amount alone decides the color of the value text.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ItemTransactionLog : MonoBehaviour
{
    /// <summary>
    /// The three display targets that Setup overwrites on every call; nothing else in this
    /// component touches them.
    /// </summary>
    [SerializeField]
    private Image uiIcon;
    [SerializeField]
    private Text uiName;
    [SerializeField]
    private Text uiValue;

    /// <summary>
    /// One sprite per category group; a sprite can be shared, as both company purchase categories
    /// share iconCompanyPurchases.
    /// </summary>
    [SerializeField]
    private Sprite iconDrivers;
    [SerializeField]
    private Sprite iconManagers;
    [SerializeField]
    private Sprite iconLoansTaken;
    [SerializeField]
    private Sprite iconLoansPayments;
    [SerializeField]
    private Sprite iconDebetPayments;
    [SerializeField]
    private Sprite iconDemandDetail;
    [SerializeField]
    private Sprite iconLicences;
    [SerializeField]
    private Sprite iconVehiclePurchases;
    [SerializeField]
    private Sprite iconVehicleUpgrades;
    [SerializeField]
    private Sprite iconVehicleOverhaul;
    [SerializeField]
    private Sprite iconFuel;
    [SerializeField]
    private Sprite iconTow;
    [SerializeField]
    private Sprite iconDepotPurchases;
    [SerializeField]
    private Sprite iconDepotUpkeep;
    [SerializeField]
    private Sprite iconDepotUpgrades;
    [SerializeField]
    private Sprite iconDirtyActions;
    [SerializeField]
    private Sprite iconTickets2Class;
    [SerializeField]
    private Sprite iconTickets1Class;
    [SerializeField]
    private Sprite iconCargo;
    [SerializeField]
    private Sprite iconVehicleSales;
    [SerializeField]
    private Sprite iconDepotSales;
    [SerializeField]
    private Sprite iconCompanyPurchases;

    /// <summary>
    /// Setup keeps no state of its own: each call overwrites the label, icon, value text and color,
    /// so calling it again on the same row replaces the earlier content.
    /// </summary>
    public void Setup(long amount, Player.TransactionType type)
    {
        string transText;
        // Starts as null, so any case that does not assign a sprite leaves the icon image without
        // one.
        Sprite icon = null;

        // Each case pairs a translation key with an icon field, so a new category needs both added
        // here; a type that is not listed reaches the default branch.
        switch (type)
        {
            case Player.TransactionType.DriverSalaries:
                transText = TextDatabase.Translate("transaction_panel.driver_salaries");
                icon = this.iconDrivers;
                break;
            case Player.TransactionType.ManagersSalaries:
                transText = TextDatabase.Translate("transaction_panel.managers_salaries");
                icon = this.iconManagers;
                break;
            case Player.TransactionType.LoanTaken:
                transText = TextDatabase.Translate("transaction_panel.loan_taken");
                icon = this.iconLoansTaken;
                break;
            case Player.TransactionType.LoanPayments:
                transText = TextDatabase.Translate("transaction_panel.loan_interest");
                icon = this.iconLoansPayments;
                break;
            case Player.TransactionType.DebitPayments:
                transText = TextDatabase.Translate("transaction_panel.debit_interest");
                icon = this.iconDebetPayments;
                break;
            case Player.TransactionType.DemandSurvey:
                transText = TextDatabase.Translate("transaction_panel.demand_survey");
                icon = this.iconDemandDetail;
                break;
            case Player.TransactionType.RegionLicencePurchase:
                transText = TextDatabase.Translate("transaction_panel.region_licence_purchase");
                icon = this.iconLicences;
                break;
            case Player.TransactionType.VehiclePurchases:
                transText = TextDatabase.Translate("transaction_panel.vehicle_purchase");
                icon = this.iconVehiclePurchases;
                break;
            case Player.TransactionType.VehicleUpgrades:
                transText = TextDatabase.Translate("transaction_panel.vehicle_upgrade");
                icon = this.iconVehicleUpgrades;
                break;
            case Player.TransactionType.VehicleFullRepair:
                transText = TextDatabase.Translate("transaction_panel.vehicle_full_repair");
                icon = this.iconVehicleOverhaul;
                break;
            case Player.TransactionType.FuelRefill:
                transText = TextDatabase.Translate("transaction_panel.fuel");
                icon = this.iconFuel;
                break;
            case Player.TransactionType.TowVehicle:
                transText = TextDatabase.Translate("transaction_panel.tow");
                icon = this.iconTow;
                break;
            case Player.TransactionType.DepotPurchases:
                transText = TextDatabase.Translate("transaction_panel.depot_purchase");
                icon = this.iconDepotPurchases;
                break;
            case Player.TransactionType.DepotUpkeep:
                transText = TextDatabase.Translate("transaction_panel.depot_upkeep");
                icon = this.iconDepotUpkeep;
                break;
            case Player.TransactionType.DepotUpgrades:
                transText = TextDatabase.Translate("transaction_panel.depot_upgrade");
                icon = this.iconDepotUpgrades;
                break;
            case Player.TransactionType.DirtyActions:
                transText = TextDatabase.Translate("transaction_panel.dirty_action");
                icon = this.iconDirtyActions;
                break;
            case Player.TransactionType.EconomyClassTickets:
                transText = TextDatabase.Translate("transaction_panel.economy_class_tickets");
                icon = this.iconTickets2Class;
                break;
            case Player.TransactionType.FirstClassTickets:
                transText = TextDatabase.Translate("transaction_panel.first_class_tickets");
                icon = this.iconTickets1Class;
                break;
            case Player.TransactionType.TicketsCargo:
                transText = TextDatabase.Translate("transaction_panel.cargo");
                icon = this.iconCargo;
                break;
            case Player.TransactionType.VehicleSales:
                transText = TextDatabase.Translate("transaction_panel.vehicle_sales");
                icon = this.iconVehicleSales;
                break;
            case Player.TransactionType.DepotSales:
                transText = TextDatabase.Translate("transaction_panel.depot_sales");
                icon = this.iconDepotSales;
                break;
            case Player.TransactionType.CompanyPurchases:
                transText = TextDatabase.Translate("transaction_panel.company_purchases");
                icon = this.iconCompanyPurchases;
                break;
            // Subsidiary purchases get their own label but reuse the company purchase icon.
            case Player.TransactionType.CompanySubsidiaryPurchases:
                transText = TextDatabase.Translate("transaction_panel.subsidiary_purchases");
                icon = this.iconCompanyPurchases;
                break;
            case Player.TransactionType.PlayersTrading:
            case Player.TransactionType.Auctions:
            case Player.TransactionType.Donations:
            case Player.TransactionType.DP:
                transText = "TODO";
                break;
            // Any type not listed gets the generic translated label and keeps the null icon.
            default:
                transText = TextDatabase.Translate("transaction_panel.other");
                break;
        }

        // Assigning null here clears any sprite left on this row by an earlier Setup call.
        this.uiIcon.sprite = icon;
        this.uiName.text = transText;
        // N0 adds group separators, shows no decimals and uses the current culture; for example,
        // -1234567 shows as -1,234,567 under an English culture, keeping the minus sign.
        this.uiValue.text = amount.ToString("N0");
        // Amounts below zero get a reddish tint (255, 119, 142) and all others, including zero,
        // get green (85, 245, 78); each channel is divided by 255 because Color takes floats from
        // 0 to 1.
        this.uiValue.color = amount < 0 ? new Color(1f, (119f / 255f), (142f / 255f), 1f) : new Color((85f / 255f), (245f / 255f), (78f / 255f), 1f);
    }
}
