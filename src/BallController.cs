/*
 * Drives the player ball: it keeps the ball on a vertical line and decides what each collision
 * does, and it reports scoring, death and level end to GameManager. OnTriggerEnter counts floors
 * passed in a row in stackCount, and OnCollisionEnter reads it. With three or more, the touched
 * floor is smashed whatever its tag. Otherwise the floor's tag chooses a bounce or death. Bounces
 * also play a jump animation, a sound and pooled splash effects tinted with the ball's shared
 * material color, which GameManager recolors per level.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;


public class BallController : MonoBehaviour
{
    public static BallController instance;

    Rigidbody rb;
    Vector3 initpos;

    public int stackCount;
    /// <summary>
    /// Seconds since the last handled collision; it starts at 5 so the very first contact is not
    /// ignored by the 0.5 s debounce.
    /// </summary>
    float hitCounter = 5f;
    int floorsScored;

    public Animation jumpAnim;
    public List<SplashyAnim> splashyAnims;
    public List<ParticleSystem> splashyParticles;
    Material mat;

    public AudioSource audioSource;
    public AudioClip bounceSound;

    public bool active = true;
    int splashyAnimIndex;
    ParticleSystem splashyParticle;

    void Start()
    {
        instance = this;
        rb = GetComponent<Rigidbody>();
        mat = GetComponent<MeshRenderer>().sharedMaterial;
        initpos = transform.localPosition;
    }

    void Update()
    {
        hitCounter += Time.deltaTime;
    }

    void FixedUpdate()
    {
        // Pins x and z to the starting local position every physics step, so the ball only moves
        // vertically while the pipe is rotated around it.
        transform.localPosition = new Vector3(initpos.x, transform.localPosition.y, initpos.z);
        if (!active)
        {
            // While inactive (after death), velocity is cleared every step so the ball hangs where
            // it died until revive or reset.
            rb.velocity = Vector3.zero;
        }
    }
    private void OnCollisionEnter(Collision other)
    {
        // The level-end object is handled before the debounce, so it is never ignored by a recent
        // bounce; splash effects are detached first so they survive the objects being destroyed on
        // level up.
        if (other.gameObject.tag == "end")
        {
            UnParentSplashyAnims();
            GameManager.instance.levelUp();

            return;
        }
        // Contacts less than 0.5 s after the previous handled one are dropped, so one landing
        // touching several floor parts bounces only once.
        if (hitCounter < 0.5f)
        {
            return;
        }
        hitCounter = 0;
        Vector3 pos = other.contacts[0].point;
        // Snaps the ball to 0.5 above the contact point so it starts each bounce from the same
        // height relative to the surface.
        transform.localPosition = new Vector3(initpos.x, pos.y + 0.5f, initpos.z);
        bool bouncedEffect = false;
        // Example: three scoreTriggers passed without landing leave stackCount at 3, which exceeds
        // 2. The floor is smashed, and this branch runs before the tag checks, so even a death
        // floor is broken instead of killing the ball.
        if (stackCount > 2)
        {
            bouncedEffect = true;
            stackCount = 0;
            for (int j = 0; j < other.transform.parent.childCount; j++)
            {
                // Each child of the hit floor takes the ball's color, so the smashed floor shows
                // it is breaking.
                other.transform.parent.GetChild(j).GetComponent<MeshRenderer>().material.color = mat.color;
                if (other.transform.parent.GetChild(j).tag == "scoreTrigger")
                {
                    // Score triggers are detached so they are not scaled and hidden with the
                    // floor; OnTriggerEnter later destroys them because they have no parent.
                    other.transform.parent.GetChild(j).parent = null;
                }
            }

            // After a 0.2 s pause the whole floor shrinks to zero over 0.4 s and is then
            // deactivated.
            Sequence seq = DOTween.Sequence();
            seq.AppendInterval(0.2f);
            seq.Append(other.transform.parent.DOScale(0, 0.4f).SetEase(Ease.InOutSine));
            seq.AppendCallback(() =>
            {
                other.transform.parent.gameObject.SetActive(false);
            });

        }
        if (bouncedEffect)
        {
            PlayBounceAnim();
            PlaySplashyAnim(other.transform);
            // Velocity is cleared before the upward push so every bounce reaches the same height
            // whatever the falling speed; multiplying by mass keeps the push independent of the
            // ball's mass.
            rb.velocity = Vector3.zero;
            rb.AddForce(Vector3.up * 550 * rb.mass);
        }
        else if (other.gameObject.tag == "safeFloor")
        {
            PlayBounceAnim();
            PlaySplashyAnim(other.transform);
            // Landing on a safe floor ends the run of passed floors, so the smash count restarts.
            stackCount = 0;
            rb.velocity = Vector3.zero;
            rb.AddForce(Vector3.up * 550 * rb.mass);
        }
        else if (other.gameObject.tag == "death")
        {
            GameManager.instance.playerDead();
            // Deactivating lets FixedUpdate freeze the ball, and the jump animation's scale is
            // restored in case death interrupted a squash.
            active = false;
            ResetBallScale();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!active)
        {
            return;
        }
        if (other.gameObject.tag == "scoreTrigger" || other.gameObject.tag == "justTrigger")
        {
            // Score uses stackCount before it is incremented. The first floor in a run passes 0,
            // which GameManager turns into (0+1)*level points. A justTrigger, which revive places,
            // is removed without scoring.
            if (other.gameObject.tag == "scoreTrigger")
            {
                GameManager.instance.increaseScore(stackCount);
                stackCount += 1;
                floorsScored++;
            }
            other.gameObject.SetActive(false);
            // The floor owning the trigger is hidden; a trigger that was detached during a smash
            // has no parent and is destroyed.
            if (other.transform.parent)
            {
                other.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                Destroy(other.gameObject);
            }
        }

    }


    public void reset()
    {
        stackCount = 0;
        transform.position = initpos;
        rb.velocity = Vector3.zero;
    }

    void PlayBounceAnim()
    {
        jumpAnim.Stop();
        jumpAnim.Play();
        audioSource.PlayOneShot(bounceSound);
    }
    void ResetBallScale()
    {
        jumpAnim.Stop();
        jumpAnim.transform.localScale = Vector3.one;
    }

    void PlaySplashyAnim(Transform part)
    {
        // The splash is placed at the ball's x and z, jittered by up to 0.2 in a random direction,
        // and 0.45 above the floor part that was hit.
        Vector3 randomPos = Random.insideUnitSphere * 0.2f;
        randomPos = new Vector3(transform.position.x + randomPos.x, part.position.y + 0.45f, randomPos.z + transform.position.z);
        // One counter walks both pools round-robin, each modulo its own length. Example: with 3
        // anims and 4 particle systems, count 5 selects anim 2 and particle 1. Both lists must be
        // non-empty, since modulo by a zero count throws.
        int index = splashyAnimIndex % splashyAnims.Count;
        if (splashyAnims[index] != null)
        {
            splashyAnims[index].Play(randomPos, mat.color, part);
        }
        splashyParticle = splashyParticles[splashyAnimIndex % splashyParticles.Count];
        var main = splashyParticle.main;
        main.startColor = mat.color;
        splashyParticle.transform.position = transform.position;
        splashyParticle.Play();
        splashyAnimIndex++;
    }

    /// <summary>
    /// Detaches every splash animation from whatever floor it was parented to, so destroying the
    /// level's objects does not destroy the pool.
    /// </summary>
    public void UnParentSplashyAnims()
    {
        for (int i = 0; i < splashyAnims.Count; i++)
        {
            if (splashyAnims[i] != null)
            {
                splashyAnims[i].transform.parent = null;
            }
        }
    }

}
