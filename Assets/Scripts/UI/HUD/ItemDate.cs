/*
 * Formats zero-based year, month and week as one-based two-digit text, so (0, 0, 0) shows
 * "Y01-M01-W01".
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemDate : MonoBehaviour
{
    [SerializeField]
    private Text uiDate = default;

    public void Setup(int year, int month, int week)
    {
        uiDate.text = string.Format("Y{0:D2}-M{1:D2}-W{2:D2}", year + 1, month + 1, week + 1);
    }
}
