/*
 * Shows one loan as a list row. Setup writes the amount, monthly payment and rate once. It then
 * subscribes to the loan's OnChange so the two remaining-balance texts refresh, and PayBack hands
 * the loan and the local player to World.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemLoan : MonoBehaviour
{
    [SerializeField] private Text uiLoanAmount;
    [SerializeField] private Text uiMonthlyPayment;
    [SerializeField] private Text uiInterestRate;
    [SerializeField] private Text uiPaymentsRemaining;
    [SerializeField] private Text uiRemainingToBePaid;

    public Loan Loan { get; private set; }

    public void Setup(Loan loan)
    {
        Loan = loan;
        uiLoanAmount.text = loan.Amount.ToString("N0");
        uiMonthlyPayment.text = loan.MonthPayment.ToString("N0");
        uiInterestRate.text = loan.InterestRate.ToString("N2") + " %";

        // Setup must run before UpdateTexts, which reads the Loan property set above.
        loan.OnChange += UpdateTexts;
        UpdateTexts();
    }

    private void UpdateTexts()
    {
        uiPaymentsRemaining.text = Loan.RemainingPayments.ToString("N0");
        uiRemainingToBePaid.text = Loan.RemainingToBePaid.ToString("N0");
    }

    public void PayBack()
    {
        World.Instance.PayLoan(Loan, WorldView.Instance.Player);
    }
}
