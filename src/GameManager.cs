/*
 * Runs the game loop. It loads the saved best score and level, recolors the shared materials, and
 * builds a stack of random floor prefabs under the pipe. It rotates the ball's pivot from
 * horizontal drags. BallController calls increaseScore, levelUp and playerDead. Every spawned
 * object goes into the objects list, so restart, level up and revive can find it, and restart and
 * level up destroy the whole list before initGame builds a new one.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using DG.Tweening;

using GameAnalyticsSDK;

public class GameManager : MonoBehaviour
{
    public static GameManager instance;
    public GameState gameState;

    public GameObject ball;
    public GameObject ballRotater;
    public GameObject pipe;
    public GameObject levelEndObj;
    public GameObject firstObj;

    public GameObject revivePrefab;

    public GameObject gamepanel;
    public GameObject endpanel;

    public GameObject reviveButton;

    public GameObject tutorial;

    public TextMeshProUGUI scoreText,
    bestText, currentLevel, nextLevel;

    public GameObject progress;

    public GameObject scorePref;

    public Material ballMat,
    safeMat, pipeMat, deathMat, bgMat, tailMat;
    Vector3 touchInitial;

    bool holding;
    bool usedRevive;

    int score, best, level;

    /// <summary>
    /// Entries 0 to 73 of objects are floors 1 to 74 from top to bottom, followed by the first
    /// floor and the level end; revive appends its object after them.
    /// </summary>
    public List<GameObject> floors, objects;
    int scaleCounter;
    /// <summary>
    /// Index into objects of the next hidden floor to reveal; initGame sets it to 8, so eight
    /// floors are visible at the start.
    /// </summary>
    int activeFloorIndex;


    void Awake()
    {
        instance = this;
        ballMat = ball.GetComponent<MeshRenderer>().sharedMaterial;
        best = PlayerPrefs.GetInt("best", 0);
        bestText.SetText("Best: " + best);
        level = PlayerPrefs.GetInt("levelv2", 1);
        currentLevel.SetText(level.ToString());
        nextLevel.SetText((level + 1).ToString());
        gameState = GameState.ingame;
        initGame(false);
    }

    void Update()
    {
        if (gameState == GameState.ingame)
        {
            if (Input.GetMouseButtonDown(0))
            {
                if (tutorial.activeSelf)
                {
                    tutorial.SetActive(false);
                }
                touchInitial = Input.mousePosition;
                holding = true;
            }
            if (Input.GetMouseButtonUp(0))
            {
                holding = false;
            }

            if (holding)
            {
                Vector3 touchCurrent = Input.mousePosition;
                // The rotation uses the pointer's horizontal movement since the previous frame,
                // because touchInitial is reset every frame. Example: a 10 px drag in a 0.016 s
                // frame turns the pivot by 2.4 degrees.
                float rotate = -touchInitial.x + touchCurrent.x;

                ballRotater.transform.Rotate(Vector3.up * rotate * Time.deltaTime * 15);

                touchInitial = Input.mousePosition;
            }
        }
    }

    public void increaseScore(int stack)
    {
        // Points are (stack+1)*level. Example: at level 3, a third floor passed in a row (stack 2)
        // adds 9.
        score += ((stack + 1) * level);
        scoreText.SetText(score.ToString());
        bestText.gameObject.SetActive(false);

        scaleCounter++;
        // The progress bar grows 3/80 in height per scored floor and is capped at 3 after 80
        // floors.
        progress.transform.localScale = new Vector3(2, Mathf.Min(3 * (scaleCounter / 80f), 3), 1);

        // Each score reveals one more hidden floor, keeping a window of revealed floors ahead of
        // the ball.
        if (activeFloorIndex < objects.Count)
        {
            objects[activeFloorIndex].SetActive(true);
        }
        activeFloorIndex++;

        // A "+N" popup starts at scale 0, rises 200 units over 0.3 s, grows in 0.1 s, holds 0.3 s,
        // shrinks in 0.2 s and is destroyed.
        GameObject go = Instantiate(scorePref);
        go.transform.SetParent(gamepanel.transform);
        go.GetComponent<TextMeshProUGUI>().SetText("+" + ((stack + 1) * level));
        go.GetComponent<RectTransform>().localPosition = new Vector3(50, 200, 0);
        go.GetComponent<RectTransform>().localScale = Vector3.zero;

        go.GetComponent<RectTransform>().DOLocalMove(new Vector3(50, 400, 0), 0.3f);

        Sequence seq = DOTween.Sequence();
        seq.Append(go.transform.DOScale(1, 0.1f).SetEase(Ease.InOutSine));
        seq.AppendInterval(0.3f);
        seq.Append(go.transform.DOScale(0, 0.2f).SetEase(Ease.InOutSine));
        seq.AppendCallback(() =>
        {
            Destroy(go);
        });
    }

    /// <summary>
    /// Advances and saves the level and rebuilds the pipe with initGame(true), which keeps the
    /// running score. The best score is checked before the rebuild, and the ball is reactivated
    /// only after the new level exists.
    /// </summary>
    public void levelUp()
    {
        AdManager.current.showAd();
        GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, "Level", level.ToString(), 1);
        level++;
        PlayerPrefs.SetInt("levelv2", level);
        currentLevel.SetText(level.ToString());
        nextLevel.SetText((level + 1).ToString());
        gameState = GameState.ingame;
        endpanel.SetActive(false);
        BallController.instance.reset();
        Camera.main.transform.localPosition = new Vector3(0, 4, -10);
        foreach (GameObject go in objects)
        {
            Destroy(go);
        }
        objects.Clear();
        checkBest();
        initGame(true);
        BallController.instance.active = true;
    }

    public void playerDead()
    {
        RateUs.instance.GameOver();
        // Leaving the ingame state stops drag input; the revive button appears only if this run
        // has not revived yet and a rewarded ad is available.
        gameState = GameState.end;
        checkBest();
        endpanel.SetActive(true);
        if (!usedRevive && AdManager.current.isIncentivizedAvailable())
        {
            reviveButton.SetActive(true);
        }
    }

    void checkBest()
    {
        if (score > best)
        {
            best = score;
            PlayerPrefs.SetInt("best", best);
        }
        bestText.SetText("Best: " + best);
        bestText.gameObject.SetActive(true);
    }

    /// <summary>
    /// Picks one of six palettes by level % 6, so levels 1, 7 and 13 share colors. Each component
    /// is written on a 0-255 scale and divided down to Unity's 0-1 range.
    /// </summary>
    void initGame(bool levelup)
    {

        usedRevive = false;
        //set color etc for level v2
        if (level % 6 == 1)
        {
            ballMat.color = new Color(222f, 212f, 30f, 255) / 255f;
            tailMat.color = new Color(222f, 212f, 30f, 255) / 255f;
            pipeMat.color = new Color(189, 189, 189) / 255f;
            safeMat.color = new Color(0, 0, 0) / 255f;
            deathMat.color = new Color(218, 18, 47) / 255f;
            bgMat.color = new Color(197, 238, 255, 255) / 255f;
        }
        else if (level % 6 == 2)
        {
            ballMat.color = new Color(95f, 32f, 255f, 255) / 255f;
            tailMat.color = new Color(95f, 32f, 255f, 255) / 255f;

            pipeMat.color = new Color(232f, 232f, 161) / 255f;
            safeMat.color = new Color(255, 210, 59) / 255f;
            deathMat.color = new Color(249, 75, 20) / 255f;
            bgMat.color = new Color(45f, 4f, 45f, 255) / 255f;
        }
        else if (level % 6 == 3)
        {
            ballMat.color = new Color(73f, 201f, 227f, 255) / 255f;
            tailMat.color = new Color(73f, 201f, 227f, 255) / 255f;
            pipeMat.color = new Color(225, 185, 156) / 255f;
            safeMat.color = new Color(255, 125, 38) / 255f;
            deathMat.color = new Color(177, 30, 255) / 255f;
            bgMat.color = new Color(55f, 22f, 15f, 255) / 255f;
        }
        else if (level % 6 == 4)
        {
            ballMat.color = new Color(255f, 180f, 19f, 255) / 255f;
            tailMat.color = new Color(255f, 180f, 19f, 255) / 255f;
            pipeMat.color = new Color(193, 112, 112) / 255f;
            safeMat.color = new Color(115, 21, 59) / 255f;
            deathMat.color = new Color(242, 7, 51) / 255f;
            bgMat.color = new Color(197, 238, 255, 255) / 255f;
        }
        else if (level % 6 == 5)
        {
            ballMat.color = new Color(182f, 238f, 43f, 255) / 255f;
            tailMat.color = new Color(182f, 238f, 43f, 255) / 255f;
            pipeMat.color = new Color(231, 170, 79) / 255f;
            safeMat.color = new Color(206, 112, 8) / 255f;
            deathMat.color = new Color(226, 0, 14) / 255f;
            bgMat.color = new Color(41f, 105f, 81f, 255) / 255f;
        }
        else
        {
            ballMat.color = new Color(18f, 67f, 84f, 255) / 255f;
            tailMat.color = new Color(18f, 67f, 84f, 255) / 255f;
            pipeMat.color = new Color(235, 197, 70) / 255f;
            safeMat.color = new Color(235, 160, 45) / 255f;
            deathMat.color = new Color(206, 65, 62) / 255f;
            bgMat.color = new Color(100f, 177f, 234f, 255) / 255f;
        }
        ball.GetComponent<MeshRenderer>().material = ballMat;
        progress.transform.localScale = new Vector3(2, 0, 1);
        scaleCounter = 0;
        // The score resets only on a fresh start, not on level up.
        if (!levelup)
        {
            score = 0;
        }
        activeFloorIndex = 8;
        scoreText.SetText(score.ToString());
        // Builds floors 1 to 74, 3.2 units apart, so the lowest sits at -236.8, just above the
        // level end at -240. Random.Range with ints excludes its upper bound. Early floors draw
        // from prefabs 0-3, and deeper floors and higher levels draw from higher indices. Example:
        // at level 1, floor 25 uses prefabs 4 to 8.
        for (int i = 1; i < 75; i++)
        {
            //floor types
            GameObject go;
            //easy more for beginning
            if (level == 1)
            {
                if (i < 20)
                {
                    go = Instantiate(floors[Random.Range(0, 4)]);
                }
                else if (i < 50)
                {
                    go = Instantiate(floors[Random.Range(4, 9)]);
                }
                else
                {
                    go = Instantiate(floors[Random.Range(4, 12)]);
                }
            }
            else if (level == 2)
            {
                if (i < 10)
                {
                    go = Instantiate(floors[Random.Range(0, 4)]);
                }
                else if (i < 50)
                {
                    go = Instantiate(floors[Random.Range(4, 9)]);
                }
                else
                {
                    go = Instantiate(floors[Random.Range(4, 13)]);
                }
            }
            else if (level < 5)
            {
                if (i < 10)
                {
                    go = Instantiate(floors[Random.Range(0, 4)]);
                }
                else if ((level == 3 && i < 40) || (level != 3 && i < 30))
                {
                    go = Instantiate(floors[Random.Range(4, 9)]);
                }
                else if (i < 70)
                {
                    go = Instantiate(floors[Random.Range(4, 15)]);
                }
                else
                {
                    go = Instantiate(floors[Random.Range(10, 18)]);
                }
            }
            else if (level < 7)
            {
                if (i < 5)
                {
                    go = Instantiate(floors[Random.Range(0, 4)]);
                }
                else if (i< 30)
                {
                    go = Instantiate(floors[Random.Range(4, 9)]);
                }
                else if (i < 60)
                {
                    go = Instantiate(floors[Random.Range(4, 15)]);
                }
                else
                {
                    go = Instantiate(floors[Random.Range(8, 19)]);
                }
            }
            else {
                 if (i < 5)
                {
                    go = Instantiate(floors[Random.Range(0, 4)]);
                }
                else if (i< 30)
                {
                    go = Instantiate(floors[Random.Range(4, 9)]);
                }
                else if (i < 50)
                {
                    go = Instantiate(floors[Random.Range(4, 15)]);
                }
                else
                {
                    go = Instantiate(floors[Random.Range(9, 20)]);
                }
            }



            // A random yaw per floor varies where the gaps and hazards line up.
            go.transform.localEulerAngles = new Vector3(0, Random.Range(0, 360), 0);
            go.transform.position = new Vector3(0, -i * 3.2f, 0);
            go.transform.parent = pipe.transform;
            // Floors past the eighth start hidden; increaseScore reveals them one at a time.
            if (i > activeFloorIndex)
            {
                go.SetActive(false);
            }
            objects.Add(go);
        }

        // Prefab 3 is always placed at height 0 as the floor the ball starts on.
        GameObject first = Instantiate(floors[3]);
        first.transform.position = new Vector3(0, 0, 0);
        objects.Add(first);

        GameObject levelEnd = Instantiate(levelEndObj);
        levelEnd.transform.position = new Vector3(0, -240, 0);
        objects.Add(levelEnd);

    }

    /// <summary>
    /// Like levelUp, but it keeps the level, shows the tutorial again and resets the score through
    /// initGame(false).
    /// </summary>
    public void clickedRestart()
    {
        AdManager.current.showAd();
        tutorial.SetActive(true);
        gameState = GameState.ingame;
        endpanel.SetActive(false);
        BallController.instance.reset();
        Camera.main.transform.localPosition = new Vector3(0, 4, -10);
        BallController.instance.UnParentSplashyAnims();
        foreach (GameObject go in objects)
        {
            Destroy(go);
        }
        objects.Clear();
        initGame(false);
        BallController.instance.active = true;
    }
    public void clickedRevive()
    {
        // Marks the revive as used before the ad plays, so the button cannot be offered twice in
        // one run.
        reviveButton.SetActive(false);
        usedRevive = true;
        AdManager.current.ShowIncentivizedAdForContinue();
    }
    public void revive()
    {
        BallController.instance.active = true;
        BallController.instance.stackCount = 0;
        endpanel.SetActive(false);
        gameState = GameState.ingame;

        GameObject go = Instantiate(revivePrefab);
       
        objects.Add(go);
        // The revive object's last child is retagged justTrigger, so the ball removes it on
        // contact without scoring.
        go.transform.GetChild(go.transform.childCount - 1).gameObject.tag = "justTrigger";
        // Passed and smashed floors are inactive, so the first active entry is the highest floor
        // still standing. The revive object goes 3 above it, and the ball and camera move up 3
        // too. The new object is appended last, so the loop reaches it only if no earlier entry is
        // active.
        for (int i = 0; i < objects.Count; i++)
        {
            if (objects[i].activeSelf)
            {
                go.transform.position = objects[i].transform.position + new Vector3(0, 3, 0);
                ball.transform.localPosition += new Vector3(0, 3, 0);
                Camera.main.transform.localPosition += new Vector3(0, 3, 0);

                break;
            }
        }

    }
}
