/*
 * Swings each listed part around its local Y axis forever, out by a fixed angle over 1 s and back
 * over 1 s. Type 1 turns 30 degrees one way and type 2 turns 40 degrees the other; other type
 * values leave the parts still.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;

public class MovingObject : MonoBehaviour
{
    public List<GameObject> movingParts;
    public int type = 1;
    // Start is called before the first frame update
    void Start()
    {
        if (type == 1)
        {
            foreach (GameObject part in movingParts)
            {
                var seq = DOTween.Sequence();
                // Both target angles are read once here, from the part's starting rotation, so
                // every loop swings between the start angle and the offset angle and does not
                // drift.
                seq.Append(part.transform.
                DOLocalRotate(new Vector3(part.transform.localEulerAngles.x, part.transform.localEulerAngles.y - 30, part.transform.localEulerAngles.z), 1, RotateMode.FastBeyond360)
                );
                seq.Append(part.transform.
                DOLocalRotate(new Vector3(part.transform.localEulerAngles.x, part.transform.localEulerAngles.y
                , part.transform.localEulerAngles.z), 1, RotateMode.FastBeyond360)
                );
                // -1 makes the sequence loop without end.
                seq.SetLoops(-1);
                seq.Play();
            }
        }
        else if (type == 2)
        {
            foreach (GameObject part in movingParts)
            {
                var seq = DOTween.Sequence();
                seq.Append(part.transform.
                DOLocalRotate(new Vector3(part.transform.localEulerAngles.x, part.transform.localEulerAngles.y + 40, part.transform.localEulerAngles.z), 1, RotateMode.FastBeyond360)
                );
                seq.Append(part.transform.
                DOLocalRotate(new Vector3(part.transform.localEulerAngles.x, part.transform.localEulerAngles.y
                , part.transform.localEulerAngles.z), 1, RotateMode.FastBeyond360)
                );
                seq.SetLoops(-1);
                seq.Play();
            }
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
