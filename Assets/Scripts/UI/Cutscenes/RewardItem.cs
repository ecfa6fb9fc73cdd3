/*
 * Displays one reward in the unlock list and reports selection through the static OnSelected
 * event, which all instances share. The listener decides focus and calls Select back to update the
 * background.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RewardItem : MonoBehaviour
{
    [SerializeField]
    private Image uiIconImage;
    [SerializeField]
    private Image uiBackgroundImage;
    [SerializeField]
    private Sprite selectedBackground;
    [SerializeField]
    private Sprite notSelectedBackground;
    [SerializeField]
    private TutorialArrow uiTutorialArrow;

    private RewardItemData RewardData;

    public static Action<RewardItem> OnSelected;

    public void Setup(RewardItemData data, bool select, bool showTutArrows)
    {
        RewardData = data;

        this.uiIconImage.sprite = data.rewardIcon;

        this.uiTutorialArrow.gameObject.SetActive(showTutArrows);

        // Preselection goes through the same event as any other selection, so a listener must be
        // subscribed before Setup runs.
        if (select)
        {
            ItemSelected();
        }
    }

    public RewardItemData GetData()
    {
        return this.RewardData;
    }

    public void ItemSelected()
    {
        OnSelected?.Invoke(this);
    }

    public void Select(bool b)
    {
        // Any selection change, on or off, hides the tutorial arrow.
        uiTutorialArrow.gameObject.SetActive(false);

        uiBackgroundImage.sprite = b ? selectedBackground : notSelectedBackground;
    }

}
