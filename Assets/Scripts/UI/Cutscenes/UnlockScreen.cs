/*
 * Fills the unlock screen with one RewardItem per reward and keeps a single focused item.
 * Selections arrive through RewardItem.OnSelected into SwitchFocus, which deselects the old item
 * and shows the new one's large image and description. Continuing destroys the screen and resumes
 * the game at speed 1.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class UnlockScreen : MonoBehaviour
{
    [SerializeField]
    private Text uiChapterNameText;
    [SerializeField]
    private Text uiChapterCountText;
    [SerializeField]
    private Image uiBigRewardImage;
    [SerializeField]
    private Text uiDescriptionText;
    [SerializeField]
    private Transform uiRewardItemParent;
    [SerializeField]
    private RewardItem rewardItemPrototype;
    private RewardItem currentSelected;

    public void Setup(List<RewardItemData> rewardedItems, string chapterName, string chapterCount, bool showTutorialArrows)
    {
        this.uiChapterCountText.text = TextDatabase.Translate(chapterCount);
        this.uiChapterNameText.text = TextDatabase.Translate(chapterName);

        // Subscribed before the loop so the first item's preselection in its Setup already reaches
        // SwitchFocus; an empty list leaves nothing selected.
        RewardItem.OnSelected += SwitchFocus;

        for (int i = 0; i < rewardedItems.Count; i++)
        {
            RewardItem item = Instantiate(rewardItemPrototype, uiRewardItemParent);
            RewardItemData data = rewardedItems[i];

            item.Setup(data, (i == 0 ? true : false), showTutorialArrows);
        }
    }

    /// <summary>
    /// The event is static, so the handler is removed here when the screen is disabled or
    /// destroyed.
    /// </summary>
    private void OnDisable()
    {
        RewardItem.OnSelected -= SwitchFocus;
    }

    private void SwitchFocus(RewardItem item)
    {
        if (item == null)
            return;

        if (currentSelected != null)
            currentSelected.Select(false);

        currentSelected = item;

        RewardItemData data = this.currentSelected.GetData();

        // If either is missing, the previous image and description stay on screen.
        if (data.bigDescriptionImage != null && data.rewardDescription != null)
        {
            this.uiBigRewardImage.sprite = data.bigDescriptionImage;
            this.uiDescriptionText.text = TextDatabase.Translate(data.rewardDescription);
        }

        this.currentSelected.Select(true);
    }

    public void ContinueCarreer()
    {
        Destroy(this.gameObject);

        WorldView.Instance.SetGameSpeed(1f);
        WorldView.Instance.CutSceneClosed();
    }
}
