/*
 * Plays a two-panel chapter cutscene as one DOTween sequence that slides in each image, fades in
 * its text bubble, types its translated text and switches sounds, then sets
 * _ChapterAnimationsCompleted. Unlike the three-panel chapters, a sound effect also plays before
 * the second bubble, so soundEffect needs two entries.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ChapterTwoTxtTwoImg : Chapter
{
    [SerializeField]
    private Image uiFirstImage;
    [SerializeField]
    private Image uiFirstTextBubble;
    [SerializeField]
    private Text uiFirstText;

    [SerializeField]
    private Image uiSecondImage;
    [SerializeField]
    private Image uiSecondTextBubble;
    [SerializeField]
    private Text uiSecondText;

    [SerializeField]
    private Vector2 FirstImagePos = Vector2.zero;
    [SerializeField]
    private Vector2 SecondImagePos = Vector2.zero;

    protected override void PlayStoryLine()
    {
        // storyTexts, moodSound, ambientSound and soundEffect are read only at indexes 0 and 1, so
        // each needs at least two entries.
        string text1 = TextDatabase.Translate(data.storyTexts [0]);
        string text2 = TextDatabase.Translate(data.storyTexts [1]);

        // SetId tags the sequence as StoryLine_2. The back-to-back callbacks fire together at one
        // timeline point, in the order appended.
        Sequence storyLine = DOTween.Sequence().SetId("StoryLine_" + 2)
            .AppendCallback(() =>
            {
                cutsceneSounds.PlaySound("anim_cutscene_appear");
            }).AppendCallback(() =>
            {
                cutsceneSounds.PlaySound(data.moodSound[0]);
            }).AppendCallback(() =>
            {
                cutsceneSounds.PlaySound(data.ambientSound[0]);
            })
            .Append(uiFirstImage.rectTransform.DOAnchorPos(FirstImagePos, 1, false))
            .Join(uiLightGreenBackground.rectTransform.DOAnchorPos(new Vector2(0, -40), 1, false))
            .AppendInterval(0.5f)
            .AppendCallback(() =>
            {
                cutsceneSounds.PlaySound("anim_text_appear");
            })
            .AppendCallback(() =>
            {
                cutsceneSounds.PlaySound(data.soundEffect[0]);
            })
            .Append(uiFirstTextBubble.DOFade(1, .5f))
            .Append(uiFirstText.DOText(text1, text1.Length * 0.05f))
            .AppendInterval(.5f)
            .AppendCallback(() =>
            {
                cutsceneSounds.StopSound(data.ambientSound[0]);
            }).AppendCallback(() =>
            {
                cutsceneSounds.PlaySound(data.moodSound[1]);
            }).AppendCallback(() =>
            {
                cutsceneSounds.PlaySound(data.ambientSound[1]);
            })
            .Append(uiSecondImage.rectTransform.DOAnchorPos(SecondImagePos, 1, false))
            .AppendCallback(() =>
            {
                cutsceneSounds.PlaySound("anim_text_appear");
            })
            .AppendCallback(()=>
            {
                cutsceneSounds.PlaySound(data.soundEffect[1]);
            })
            .Append(uiSecondTextBubble.DOFade(1, .5f))
            .Append(uiSecondText.DOText(text2, text2.Length * 0.05f))
            .AppendCallback(() =>
            {
                // The last ambient sound stops right after typing ends, and no interval comes
                // before the completion flag.
                cutsceneSounds.StopSound(data.ambientSound[1]);
            })
            .AppendCallback(() => { _ChapterAnimationsCompleted = true; });

    }

    void Start()
    {
        PlayIntro();
    }
}
