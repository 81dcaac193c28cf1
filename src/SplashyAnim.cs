using UnityEngine;
using DG.Tweening;

/// <summary>
/// A splash mark where the ball bounced; it sticks to the floor part it landed on and turns with it.
/// </summary>
public class SplashyAnim : MonoBehaviour
{
    public void Play(Vector3 pos, Color color, Transform part)
    {
        transform.parent = part;
        transform.position = pos;
        GetComponent<MeshRenderer>().material.color = color;
        transform.localScale = Vector3.zero;
        transform.DOScale(1, 0.2f).SetEase(Ease.InOutSine);
    }
}
