/*
 * Keeps one game-wide interest rate, picked at random by Init and moved by a random step in each
 * TickMonth, always rounded to a decimal step and clamped to the configured bounds. Each Loan
 * copies the current rate when it is created and fixes a whole-number monthly payment from
 * ToBePayed, so later rate changes do not alter existing loans. The shared rate is saved apart
 * from the loans through SerializeStatic.
 */
using static Serializer;
using System;
using UnityEngine;

public class Loan : SerializableObject
{
    public static float CurrentInterestRate => currentInterestRate;
    public static Action<float> OnInterestRateChange;
    private static float currentInterestRate;

    private long amount;
    private float interestRate;
    private long monthPayment;
    internal int remainingPayments;

    public Action OnChange;

    public long Amount => amount;
    public float InterestRate => interestRate;
    public long MonthPayment => monthPayment;
    public int RemainingPayments => remainingPayments;
    public long RemainingToBePaid => MonthPayment * RemainingPayments;

    public Loan(LoadConstructor loadConstructor)
    {
    }

    internal Loan(long amount, int numberOfPayments)
    {
        this.amount = amount;
        interestRate = CurrentInterestRate;
        remainingPayments = numberOfPayments;
        // ToBePayed already returns a multiple of numberOfPayments, so this division is exact:
        // 1000 over 12 months at 5 gives 88 a month.
        monthPayment = (ToBePayed(amount, numberOfPayments) / numberOfPayments);
    }

    public static int ToBePayed(long amount, int months)
    {
        // The exponent months / 12 treats the rate as yearly and compounds it over the term: at 5
        // over 12 months the multiplier is 1.05.
        float multiplier = Mathf.Pow(CurrentInterestRate * 0.01f + 1, months / 12f);
        // Rounding up per month, then multiplying back, keeps the total evenly divisible: 1000 *
        // 1.05 / 12 = 87.5, ceil 88, total 1056.
        return Mathf.CeilToInt(amount * multiplier / months) * months;
    }

    public static void Init()
    {
        LoanData loanData = GameData.Data.Loan;
        currentInterestRate = UnityEngine.Random.Range(loanData.MinInterestRate, loanData.MaxInterestRate);
        float powdiv = Mathf.Pow(0.1f, loanData.InterestRateDecimals);
        // With one decimal powdiv is 0.1, so 3.47 becomes round(34.7) * 0.1 = 3.5.
        currentInterestRate = Mathf.Round(currentInterestRate / powdiv) * powdiv;
        // Clamping after rounding keeps the result inside the bounds even when rounding pushed it
        // just past one.
        currentInterestRate = Mathf.Clamp(currentInterestRate, loanData.MinInterestRate, loanData.MaxInterestRate);
    }

    public static void TickMonth()
    {
        LoanData loanData = GameData.Data.Loan;
        float delta = UnityEngine.Random.Range(-loanData.MaxInterestRateDelta, loanData.MaxInterestRateDelta);
        currentInterestRate += delta;
        float powdiv = Mathf.Pow(0.1f, loanData.InterestRateDecimals);
        currentInterestRate = Mathf.Round(currentInterestRate / powdiv) * powdiv;
        currentInterestRate = Mathf.Clamp(currentInterestRate, loanData.MinInterestRate, loanData.MaxInterestRate);
        // Listeners hear only the monthly change; Init raises no event.
        OnInterestRateChange?.Invoke(currentInterestRate);
    }

    void SerializableObject.Serialize(Serializer serializer)
    {
        serializer.Serialize(ref amount);
        serializer.Serialize(ref interestRate);
        serializer.Serialize(ref remainingPayments);
        serializer.Serialize(ref monthPayment);
    }

    /// <summary>
    /// The rate is static, so it is written once here rather than inside each loan.
    /// </summary>
    internal static void SerializeStatic(Serializer serializer)
    {
        serializer.Serialize(ref currentInterestRate);
    }

    
    public void Dump(FeedbackDump feedbackDump)
    {
        feedbackDump.AddValue($"amount = {amount}");
        feedbackDump.AddValue($"interestRate = {interestRate}");
        feedbackDump.AddValue($"remainingPayments = {remainingPayments}");
        feedbackDump.AddValue($"monthPayment = {monthPayment}");
    }
    
}
