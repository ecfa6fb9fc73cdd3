/*
 * Turns World.Instance.Time into a year/month/week label, a row of day markers and a season
 * sprite, recomputed every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class Calendar : MonoBehaviour {
    [SerializeField] private Text uiDate;
    [SerializeField] private Image uiSeason;
    [SerializeField] private GameObject[] uiDays = null;
    [SerializeField] private Sprite[] seasons = null;

    public void Update() {
        // The count is split in steps of 7, 4 and 12. For example, 100 gives days 14, weeks 3 and
        // years 0, so the label is Y01 - M04 - W03 and markers 0..2 are lit.
        long hours = (int)(World.Instance.Time / GameData.Data.RealSecsPerGameDay);
        long days = hours / 7;
        long weeks = days / 4;
        long years = weeks / 12;

        long daysOfWeek = hours % 7;
        long weeksOfMonth = days % 4;
        long monthOfYear = weeks % 12;
        uiDate.text = string.Format("Y{0:D2} - M{1:D2} - W{2:D2}", years+1, monthOfYear+1, weeksOfMonth+1);
        // uiDays needs at least 7 entries.
        for (int i = 0; i < 7; i++) {
            uiDays[i].SetActive(i <= daysOfWeek);
        }
        // Month indices 2–4 map to sprite 0, 5–7 to 1, 8–10 to 2, and 11, 0 and 1 to 3, so seasons
        // needs four sprites.
        long currentSeasonIndex = ((monthOfYear + 10) / 3) % 4;
        uiSeason.sprite = seasons[currentSeasonIndex];
    }
}
