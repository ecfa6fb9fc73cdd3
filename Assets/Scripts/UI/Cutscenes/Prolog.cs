/*
 * Plays the opening two-text cutscene, then on a later next press replaces itself with a copy of
 * chapterOnePrototype under the same parent. A positive sound starts at once, outside the
 * sequence, while the image slide, bubble fades and typing run in one DOTween sequence tagged
 * StoryLine_0.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Prolog : Chapter
{
    [SerializeField]
    private Image uiFirstImage;
    [SerializeField]
    private Image uiFirstTextBubble;
    [SerializeField]
    private Text uiFirstText;

    [SerializeField]
    private Image uiSecondTextBubble;
    [SerializeField]
    private Text uiSecondText;

    [SerializeField]
    private Chapter chapterOnePrototype;

    [SerializeField]
    private Vector2 firstImagePos = Vector2.zero;

    void Start()
    {
        PlayIntro();
    }

    protected override void PlayStoryLine()
    {
        string text1 = TextDatabase.Translate(data.storyTexts [0]);
        string text2 = TextDatabase.Translate(data.storyTexts [1]);

        cutsceneSounds.PlaySound("anim_ns_possitive");

        Sequence storyLine = DOTween.Sequence().SetId("StoryLine_" + 0)
            .Append(uiFirstImage.rectTransform.DOAnchorPos(firstImagePos, 1, false))
            .Join(uiLightGreenBackground.rectTransform.DOAnchorPos(new Vector2(0, -40), 1, false))
            .AppendInterval(0.5f)
            .AppendCallback(() =>
            {
                cutsceneSounds.PlaySound("anim_text_appear");
            })
            .Append(uiFirstTextBubble.DOFade(1, .5f))
            .Append(uiFirstText.DOText(text1, text1.Length * 0.05f))
            .AppendInterval(.5f)
            .AppendCallback(() =>
            {
                cutsceneSounds.PlaySound("anim_text_appear");
            })
            .Append(uiSecondTextBubble.DOFade(1, .5f))
            .Append(uiSecondText.DOText(text2, text2.Length * 0.05f))
            .AppendCallback(() => { _ChapterAnimationsCompleted = true; });

    }

    public override void NextButtonPressed()
    {
        // Before the flag is set, DOTween.CompleteAll finishes every active tween, and the flag is
        // forced true so the next press advances.
        if (!_ChapterAnimationsCompleted)
        {
            DOTween.CompleteAll();
            _ChapterAnimationsCompleted = true;
        }
        else
        {
            // Destroy is deferred to the end of the frame, so transform.parent is still valid for
            // the Instantiate below.
            Destroy(this.gameObject);
            Instantiate(chapterOnePrototype, transform.parent);
        }
    }
}
