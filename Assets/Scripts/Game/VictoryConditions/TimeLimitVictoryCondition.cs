/*
 * Counts game days as World.Instance.Time divided by RealSecsPerGameDay and treats a month as 28
 * days. Check returns Win with percent 1 until the day count reaches the limit, then Loss with 0.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "TimeLimitVictoryCondition", menuName = "Victory Conditions/Time Limit")]
public class TimeLimitVictoryCondition : VictoryCondition
{
    public int years, months;

    public override (CheckResultType type, VictoryCondition cond, float percent) Check(Player player)
    {
        int dayCount = (int)(World.Instance.Time / GameData.Data.RealSecsPerGameDay);
        // For 2 years and 3 months: 27 months times 28 gives 756 days.
        int target = (years * 12 + months) * 28;
        return (dayCount >= target ? CheckResultType.Loss : CheckResultType.Win, this, dayCount >= target ? 0 : 1);
    }

    public override string GetCurrent(Player player)
    {
        int time = (int)(World.Instance.Time / GameData.Data.RealSecsPerGameDay);
        // Whole years elapsed, via 7-day weeks and 4-week months: 700 days gives 100 weeks, 25
        // months, 2 years. GetTarget shows years only, without months.
        int beltdays = time / 7;
        int monthCount = beltdays / 4;
        int years = monthCount / 12;
        return years.ToString();
    }

    public override string GetTarget()
    {
        return years.ToString();
    }

    public override (int playerIndex, string value) GetBestOpponent(Player[] players)
    {
        return (-1, "");
    }

    public override void Serialize(Serializer serializer)
    {
        base.Serialize(serializer);
        serializer.Serialize(ref years);
        serializer.Serialize(ref months);
    }
}
