/*
 * Drives the loan panel, where two scrolls choose an amount and a number of months. UpdateValues
 * turns those choices into a monthly payment, rate and total through Loan.ToBePayed, and re-runs
 * on the player's net worth change and on the static interest-rate event. One ItemLoan row is kept
 * per player loan, created on OnLoanAdded and destroyed on OnLoanRemoved. AskForLoan sends the
 * chosen values to World and logs them.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Loans : MonoBehaviour
{
    [SerializeField] private ItemLoan uiItemLoanPrototype;
    [SerializeField] private Text uiLoanLimit;
    [SerializeField] private Text uiLoanAmountText;
    [SerializeField] private Scroll uiLoanAmountScroll;
    [SerializeField] private Text uiNumberOfPaymentsText;
    [SerializeField] private Scroll uiNumberOfPaymentsScroll;
    [SerializeField] private Text uiMonthPayment;
    [SerializeField] private Text uiInterestRate;
    [SerializeField] private Text uiTotalToBePayed;
    [SerializeField] private RectTransform uiLoanList;

    private void Start()
    {
        LoanData loan = GameData.Data.Loan;
        uiNumberOfPaymentsScroll.SetMinMaxValue(loan.MinMonths, loan.MaxMonths);
        // Starts at the midpoint with integer division, e.g. 6 and 36 months give 21.
        uiNumberOfPaymentsScroll.CurrentValue = (loan.MinMonths + loan.MaxMonths) / 2;

        var player = WorldView.Instance.Player;
        player.OnNetWorthChanged += UpdateNetworth;
        Loan.OnInterestRateChange += UpdateInterestRate;

        long min = GameData.Data.Loan.MinLoanAmount;
        long max = WorldView.Instance.Player.MaxLoanAmount();
        // Mathf.Max keeps the upper bound at least 1 when the player can't borrow; UpdateValues
        // later recomputes the range and clamps the value.
        uiLoanAmountScroll.SetMinMaxValue(min, Mathf.Max(1, max));
        uiLoanAmountScroll.CurrentValue = (min + max) / 2;

        player.OnLoanAdded += AddLoan;
        player.OnLoanRemoved += RemoveLoan;
        foreach (Loan l in player.Loans)
            AddLoan(l);

        UpdateValues();
        StartCoroutine(DelayedUpdateValues());
    }

    private void OnDestroy()
    {
        // Loan.OnInterestRateChange is static, so the handler is removed here; otherwise the event
        // would keep calling into this destroyed panel.
        Loan.OnInterestRateChange -= UpdateInterestRate;
    }

    public void AskForLoan()
    {
        World.Instance.TakeLoan((int)uiLoanAmountScroll.CurrentValue, (int)uiNumberOfPaymentsScroll.CurrentValue, WorldView.Instance.Player);
        Analytics.TakeLoan((int)uiLoanAmountScroll.CurrentValue, WorldView.Instance.Player.MaxLoanAmount(), (int)uiNumberOfPaymentsScroll.CurrentValue, Loan.CurrentInterestRate, WorldView.GameSettings.mode, World.Instance.Time, WorldView.GameSettings.missionIndex);
    }

    private void UpdateNetworth(long a)
    {
        UpdateValues();
    }

    private void UpdateInterestRate(float a)
    {
        UpdateValues();
    }

    private void AddLoan(Loan loan)
    {
        Instantiate(uiItemLoanPrototype, uiLoanList).Setup(loan);
    }

    private void RemoveLoan(Loan loan)
    {
        // Destroys only the first row whose ItemLoan holds this loan; every child of uiLoanList is
        // expected to carry an ItemLoan.
        for (int i = 0; i < uiLoanList.childCount; ++i)
        {
            ItemLoan item = uiLoanList.GetChild(i).GetComponent<ItemLoan>();
            if (item.Loan == loan)
            {
                Destroy(item.gameObject);
                break;
            }
        }
    }

    public void UpdateValues()
    {
        Player player = WorldView.Instance.Player;
        long networth = player.NetWorth;

        long min = GameData.Data.Loan.MinLoanAmount;
        long max = player.MaxLoanAmount();
        uiLoanLimit.text = max.ToString("N0");

        // The upper bound is at least min + 1 so the range is never empty; the checks below then
        // pull the current value back between min and max.
        uiLoanAmountScroll.SetMinMaxValue(min, Mathf.Max(min + 1, max));
        if (uiLoanAmountScroll.CurrentValue < min)
            uiLoanAmountScroll.CurrentValue = min;
        if (uiLoanAmountScroll.CurrentValue > max)
            uiLoanAmountScroll.CurrentValue = max;

        int loanAmount = (int)uiLoanAmountScroll.CurrentValue;
        uiLoanAmountText.text = loanAmount.ToString("N0");

        int loanMonths = (int)uiNumberOfPaymentsScroll.CurrentValue;
        uiNumberOfPaymentsText.text = loanMonths.ToString();


        int totalToBePayed = Loan.ToBePayed(loanAmount, loanMonths);

        // Integer division drops the remainder, e.g. a total of 12,100 over 12 months shows 1,008
        // per month.
        uiMonthPayment.text = (totalToBePayed / loanMonths).ToString("N0");
        uiInterestRate.text = Loan.CurrentInterestRate.ToString("N2") + " %";
        uiTotalToBePayed.text = totalToBePayed.ToString("N0");
    }

    private IEnumerator DelayedUpdateValues()
    {
        // Runs UpdateValues a second time once the first frame ends, after the immediate call in
        // Start.
        yield return new WaitForEndOfFrame();
        UpdateValues();
    }
}
