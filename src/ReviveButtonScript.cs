/*
 * Animates the revive button as a countdown from 5 while it pulses. The button hides itself after
 * about 6.5 seconds, and disabling it early kills the animation.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;

public class ReviveButtonScript : MonoBehaviour
{
    public GameObject text;
    Sequence seq;
    void OnEnable()
    {
        // time is a local captured by the callback, so every enable restarts the countdown at 5.
        int time = 5;
        text.GetComponent<TextMeshProUGUI>().SetText(time.ToString());
        transform.localScale = new Vector3(1.5f, 1.5f, 1);
        Sequence pulse = DOTween.Sequence();
        pulse.Append(transform.DOScale(1.3f, 0.5f).SetEase(Ease.InOutSine));
        pulse.Append(transform.DOScale(1.5f, 0.5f).SetEase(Ease.InOutSine));
        // Each 1 s pulse ends by lowering the number, clamped at 0. There are 6 loops, so the
        // display reaches 0 after the fifth loop and stays at 0 through the sixth.
        pulse.AppendCallback(() =>
        {
            if (time > 0)
            {
                time--;
            }
            text.GetComponent<TextMeshProUGUI>().SetText(time.ToString());
        });
        pulse.SetLoops(6);

        seq = DOTween.Sequence();
        seq.Append(pulse);
        // After the pulses, the button shrinks to zero in 0.5 s and then deactivates itself.
        seq.Append(transform.DOScale(0, 0.5f));
        seq.AppendCallback(() =>
        {
            gameObject.SetActive(false);
        });
        seq.Play();
    }
    void OnDisable()
    {
        gameObject.SetActive(false);
        // Killing the sequence stops its callbacks from running after the button has been hidden,
        // for example after a revive click.
        seq.Kill();
    }
}
