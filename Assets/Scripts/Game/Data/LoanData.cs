/*
 * Editor-created asset of loan limits: interest-rate bounds and rounding decimals, term length in
 * months, and amount limits.
 */
using UnityEngine;

[CreateAssetMenu( fileName = "Loan", menuName = "Loan" )]
public class LoanData : ScriptableObject
{
	public float MinInterestRate = 1f;
	public float MaxInterestRate = 10f;
	public float MaxInterestRateDelta = 2f;
	public int InterestRateDecimals = 1;

	public int MinMonths = 3;
	public int MaxMonths = 24;

	public float MaxLoanAmountFactor = .8f;
	public int MinLoanAmount = 1000;
}
