/*
 * Exercises the example game end to end through xUnit facts. Each test writes a PlayerPrefs file
 * named after itself, loads the scene from it with Example.Load, then advances the engine with
 * Host.Frame or scripted Example.Do commands such as drag, wait and tap. The static shortcuts read
 * the live singletons on every access, so they follow whichever scene the last Launch or restart
 * built. Over, Until and Die place the ball, step frames until a condition holds and repeat drops
 * until the end panel shows. Assertions then read texts, transforms, materials and saved prefs
 * straight from the scene.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test builds the example's scene on its own PlayerPrefs file and drives its frames, as the
/// example does. The engine's state is shared, so the tests run one at a time, in this one class.
/// </summary>
public class GameTests
{
    /// <summary>
    /// These are properties rather than fields, so after a relaunch, restart or level change they
    /// resolve to the current objects instead of ones cached from an earlier scene.
    /// </summary>
    static GameManager gm => GameManager.instance;
    static Transform ball => gm.ball.transform;
    static BallController controller => BallController.instance;

    /// <summary>
    /// CallerMemberName names the temp file after the test, so prefs saved by one test (best,
    /// levelv2, gameOpenCount) do not reach another; the file is overwritten on every call. Start
    /// forwards its own caller name, so the file is named after the test and not after Start.
    /// </summary>
    static string Prefs(string lines, [CallerMemberName] string test = "")
    {
        string path = Path.Combine(Path.GetTempPath(), test + ".prefs");
        File.WriteAllText(path, lines);
        return path;
    }

    static void Launch(string prefs)
    {
        // One frame follows the load, so the test reads the scene as it stands after its first
        // frame and not straight after loading.
        Example.Load(prefs);
        Host.Frame();
    }

    /// <summary>
    /// The file holds only levelv2, so best and the launch count are absent from it.
    /// </summary>
    static void Start(int level = 1, [CallerMemberName] string test = "") => Launch(Prefs("levelv2=" + level, test));

    static void Wait(float seconds) => Example.Do("wait " + seconds);

    /// <summary>
    /// Ends when done returns true or after the given number of frames, 500 by default. A timeout
    /// is not a failure, so the assertion that follows must catch a condition that never came true.
    /// done is checked before each frame, so a condition already true runs no frame at all.
    /// </summary>
    static void Until(Func<bool> done, int frames = 500)
    {
        for (int i = 0; i < frames && !done(); i++)
        {
            Host.Frame();
        }
    }

    /// <summary>
    /// Puts the ball just above a floor, over the slot that lies that many degrees from the floor's turn
    /// (slot 0, at 0, is a death part on prefabs from 4 on; the gap is at 180).
    /// </summary>
    static void Over(GameObject floor, float degrees)
    {
        // The angle is the floor's own y turn plus the offset, so degrees is relative to the
        // floor: a floor turned 40 with degrees 180 sets the rotater to 220.
        gm.ballRotater.transform.localEulerAngles = new Vector3(0, floor.transform.localEulerAngles.y + degrees, 0);
        // One unit above the floor's world height, at local z -2 under the rotater.
        ball.localPosition = new Vector3(0, floor.transform.position.y + 1, -2);
    }

    /// <summary>
    /// Drops the ball onto floor 5's death part (on levels 5 and up it is drawn from prefabs 4 to 8),
    /// again while a landing falls within 0.5 s of the last one and is ignored.
    /// </summary>
    static void Die()
    {
        // At most three drops; the loop stops once the end panel is active, and each drop waits up
        // to 30 frames for it.
        for (int drop = 0; drop < 3 && !gm.endpanel.activeSelf; drop++)
        {
            Over(gm.objects[4], 0);
            Until(() => gm.endpanel.activeSelf, 30);
        }
        Assert.True(gm.endpanel.activeSelf);
    }

    /// <summary>
    /// Allows two degrees either way, for angles that advance a step each frame.
    /// </summary>
    static void Near(float expected, float actual) => Assert.InRange(actual, expected - 2, expected + 2);

    [Fact]
    public void StartingAGameShowsTheSavedBestAndLevelAndBuildsTheTower()
    {
        Launch(Prefs("levelv2=3\nbest=7"));

        Assert.Equal("Best: 7", gm.bestText.text);
        Assert.Equal("3", gm.currentLevel.text);
        Assert.Equal("4", gm.nextLevel.text);
        Assert.Equal(new Color(255, 125, 38) / 255f, gm.safeMat.color);
        // 76 objects are built. Indices 0 to 73 hold floors 1 to 74, each 3.2 lower than the last
        // (index 9 is floor 10 at -32). Index 74 sits at 0 and index 75 at -240. Only indices 0 to
        // 7 start active.
        Assert.Equal(76, gm.objects.Count);
        for (int i = 1; i < 75; i++)
        {
            Assert.Equal(-i * 3.2f, gm.objects[i - 1].transform.position.y, 3);
            Assert.Equal(i <= 8, gm.objects[i - 1].activeSelf);
        }
        Assert.Equal(0, gm.objects[74].transform.position.y);
        Assert.Equal(-240, gm.objects[75].transform.position.y);
    }

    [Fact]
    public void FloorsAreDrawnFromThePrefabRangeOfTheLevelAndDepth()
    {
        // Each array is a run of triples: depth bound, lowest prefab number, highest prefab
        // number. For floor i the loop skips every triple whose bound is at most i. At level 1 and
        // i 25: 25 >= 20 moves r to 3, 25 < 50 stops, so the floor must be Floor4 to Floor8. Level
        // 6 is not listed.
        var ranges = new Dictionary<int, int[]>
        {
            [1] = new[] { 20, 0, 3, 50, 4, 8, 75, 4, 11 },
            [2] = new[] { 10, 0, 3, 50, 4, 8, 75, 4, 12 },
            [3] = new[] { 10, 0, 3, 40, 4, 8, 70, 4, 14, 75, 10, 17 },
            [4] = new[] { 10, 0, 3, 30, 4, 8, 70, 4, 14, 75, 10, 17 },
            [5] = new[] { 5, 0, 3, 30, 4, 8, 60, 4, 14, 75, 8, 18 },
            [7] = new[] { 5, 0, 3, 30, 4, 8, 50, 4, 14, 75, 9, 19 },
        };
        foreach (var (level, range) in ranges)
        {
            Start(level);
            for (int i = 1; i < 75; i++)
            {
                int r = 0;
                while (i >= range[r])
                {
                    r += 3;
                }
                // The prefab number is read from the clone's name: Floor12(Clone) gives 12.
                Assert.InRange(int.Parse(gm.objects[i - 1].name.Replace("Floor", "").Replace("(Clone)", "")), range[r + 1], range[r + 2]);
            }
            // The floor at index 74, at height 0, must come from prefab 3 at every listed level.
            Assert.Equal("Floor3(Clone)", gm.objects[74].name);
        }
    }

    [Fact]
    public void TheThemeFollowsTheLevelModuloSix()
    {
        // Levels 1 to 7 are started in turn. The seventh must match the first, and the first six
        // must have six distinct ball and safe colours; together these show the period is six.
        var themes = new List<Color[]>();
        for (int level = 1; level <= 7; level++)
        {
            Start(level);
            themes.Add(new[] { gm.ballMat.color, gm.tailMat.color, gm.pipeMat.color, gm.safeMat.color, gm.deathMat.color, gm.bgMat.color });
            // The renderer must hold the very material object whose colour was read.
            Assert.Same(gm.ballMat, gm.ball.GetComponent<MeshRenderer>().material);
        }
        Assert.Equal(themes[0], themes[6]);
        Assert.Equal(6, themes.Take(6).Select(t => t[0]).Distinct().Count());
        Assert.Equal(6, themes.Take(6).Select(t => t[3]).Distinct().Count());
    }

    [Fact]
    public void DraggingTurnsTheTowerOnlyWhileInGame()
    {
        Start();
        // A drag of 100 turns the rotater to 30 and hides the tutorial. Once the state is set to
        // end, a second drag must leave the angle at 30.
        Example.Do("drag 100");

        Assert.False(gm.tutorial.activeSelf);
        Assert.Equal(30, gm.ballRotater.transform.localEulerAngles.y, 3);
        gm.gameState = GameState.end;
        Example.Do("drag 100");
        Assert.Equal(30, gm.ballRotater.transform.localEulerAngles.y, 3);
    }

    [Fact]
    public void BouncingPlaysTheSplashAndKicksTheBallUp()
    {
        Start();
        // Set to 2 first, so the later check shows that a bounce resets it to 0.
        controller.stackCount = 2;
        Until(() => controller.jumpAnim.isPlaying);

        Assert.Equal(0, controller.stackCount);
        // The splash must hang two parents below floor 74, the floor the ball starts on.
        Assert.Same(gm.objects[74].transform, controller.splashyAnims[0].transform.parent.parent);
        Assert.True(controller.splashyParticles[0].isPlaying);
        Assert.Equal(gm.ballMat.color, controller.splashyParticles[0].main.startColor);
        Host.Frame();
        // One frame after the bounce starts, the upward speed is 10.8.
        Assert.Equal(10.8f, gm.ball.GetComponent<Rigidbody>().velocity.y, 2);
    }

    [Fact]
    public void ACollisionWithinHalfASecondOfTheLastIsIgnored()
    {
        Start();
        Until(() => controller.jumpAnim.isPlaying);
        // The first landing comes 0.04 s after the bounce and is ignored, so stackCount stays 2.
        // The second comes after a further 0.6 s, more than half a second since the bounce, and
        // resets it to 0.
        foreach (float wait in new[] { 0.04f, 0.5f })
        {
            Wait(wait);
            controller.stackCount = 2;
            // Placed just above the start floor with no speed, so it lands within the 0.1 s wait.
            ball.localPosition = new Vector3(0, 0.8f, -2);
            gm.ball.GetComponent<Rigidbody>().velocity = Vector3.zero;
            Wait(0.1f);
            Assert.Equal(wait < 0.5f ? 2 : 0, controller.stackCount);
        }
    }

    [Fact]
    public void PassingAFloorScoresAndShowsTheNextFloor()
    {
        Start(3);
        controller.stackCount = 1;
        // Dropping through the gap of the top floor at level 3 must score 6 and show a +6 popup.
        Over(gm.objects[74], 180);
        Until(() => gm.scoreText.text != "0");

        Assert.Equal("6", gm.scoreText.text);
        Assert.False(gm.objects[74].activeSelf);
        // Passing hides index 74 and activates index 8, the ninth floor, so the active floors move
        // down by one.
        Assert.True(gm.objects[8].activeSelf);
        Assert.Equal(3 / 80f, gm.progress.transform.localScale.y, 4);
        var popup = gm.gamepanel.transform.GetChild(0);
        Assert.Equal("+6", popup.GetComponent<TextMeshProUGUI>().text);
        // By 0.2 s the popup has grown to full scale and risen above 300. By 0.8 s it is gone; it
        // is compared with == null because Assert.Null would check only the reference.
        Wait(0.2f);
        Assert.Equal(1, popup.localScale.x, 2);
        Assert.True(popup.localPosition.y > 300);
        Wait(0.6f);
        Assert.True(popup == null);
    }

    [Fact]
    public void ThreeFloorsWithoutABounceSmashTheNextEvenADeathFloor()
    {
        // On level 5, floor 5 comes from prefabs 4 to 8, which have a death part at slot 0.
        // stackCount 3 means three floors passed without a bounce.
        Start(5);
        var floor = gm.objects[4];
        controller.stackCount = 3;
        Over(floor, 0);
        Until(() => controller.stackCount == 0);

        Assert.False(gm.endpanel.activeSelf);
        // All five pieces must take the ball's colour, which differs from the death colour, so
        // every piece was recoloured, the death part included.
        Assert.Equal(5, floor.transform.childCount);
        for (int i = 0; i < 5; i++)
        {
            Assert.Equal(gm.ballMat.color, floor.transform.GetChild(i).GetComponent<MeshRenderer>().material.color);
        }
        Assert.NotEqual(gm.ballMat.color, gm.deathMat.color);
        // Within 0.7 s the smashed floor has shrunk to 0 and been hidden, and the ball has kept
        // rising above it.
        Wait(0.7f);
        Assert.Equal(0, floor.transform.localScale.x);
        Assert.False(floor.activeSelf);
        Assert.True(ball.position.y > floor.transform.position.y + 2);
    }

    [Fact]
    public void LandingOnADeathFloorEndsTheRun()
    {
        Start(5);
        // Passing the top floor first scores 5, so there is a best of 5 to save when the run ends.
        Over(gm.objects[74], 180);
        Until(() => gm.scoreText.text == "5");
        Die();
        float y = ball.position.y;
        // The ball must keep its height for half a second after death.
        Wait(0.5f);

        Assert.Equal(y, ball.position.y, 2);
        Assert.True(gm.reviveButton.activeInHierarchy);
        Assert.True(gm.bestText.gameObject.activeSelf);
        Assert.Equal("Best: 5", gm.bestText.text);
        // The best is written to prefs as well as shown.
        Assert.Equal(5, PlayerPrefs.GetInt("best", 0));
    }

    [Fact]
    public void TheReviveButtonCountsDownWhilePulsingThenHides()
    {
        Start(5);
        Die();
        var button = gm.reviveButton.transform;
        var count = button.GetComponent<ReviveButtonScript>().text.GetComponent<TextMeshProUGUI>();

        Assert.Equal("5", count.text);
        // At 0.5 s the button is at about 1.3 scale. At 1.1 s the count reads 4 at 1.5 scale. At
        // 5.5 s it reads 0 and is still shown. By 6.6 s it has shrunk to 0 and hidden.
        Wait(0.5f);
        Assert.Equal(1.3f, button.localScale.x, 1);
        Wait(0.6f);
        Assert.Equal("4", count.text);
        Assert.Equal(1.5f, button.localScale.x, 1);
        Wait(4.4f);
        Assert.Equal("0", count.text);
        Assert.True(button.gameObject.activeSelf);
        Wait(1.1f);
        Assert.Equal(0, button.localScale.x);
        Assert.False(button.gameObject.activeSelf);
    }

    [Fact]
    public void RevivingStandsTheBallOnANewFloor()
    {
        Start(5);
        // Floors 1 to 4 and the top floor are hidden as if passed, and one moving floor is
        // activated, so the revive can be checked against floor 5 and a mover.
        foreach (var passed in gm.objects.Take(4).Append(gm.objects[74]))
        {
            passed.SetActive(false);
        }
        var mover = gm.objects.Select(o => o.GetComponent<MovingObject>()).First(m => m != null);
        mover.gameObject.SetActive(true);
        Die();
        float y = ball.position.y, camera = Camera.main.transform.localPosition.y;
        Example.Do("tap revive");

        var revive = gm.objects.Last();
        Assert.False(gm.reviveButton.activeSelf);
        Assert.False(gm.endpanel.activeSelf);
        Assert.Equal(GameState.ingame, gm.gameState);
        // The new floor must stand 3 above floor 5, and the ball and camera must each rise by the
        // same 3.
        Assert.Equal(gm.objects[4].transform.position.y + 3, revive.transform.position.y, 3);
        Assert.Equal(y + 3, ball.position.y, 3);
        Assert.Equal(camera + 3, Camera.main.transform.localPosition.y, 3);
        var part = mover.movingParts[0].transform;
        float angle = part.localEulerAngles.y;
        Over(revive, 180);
        Until(() => !revive.activeSelf);
        float later = part.localEulerAngles.y;
        Wait(0.1f);
        // The part must have turned either while the ball passed the revive floor or during the
        // next 0.1 s.
        Assert.True(later != angle || later != part.localEulerAngles.y);
        // The level stays 5 and passing the revive floor leaves the score at 0.
        Assert.Equal("5", gm.currentLevel.text);
        Assert.Equal("0", gm.scoreText.text);
    }

    [Fact]
    public void ReviveIsOfferedOncePerLevelAndAgainAfterRestart()
    {
        Start(5);
        Die();
        // After one revive a second death offers no button; a restart offers it again.
        Example.Do("tap revive");
        Die();
        Assert.False(gm.reviveButton.activeSelf);
        Example.Do("tap restart");
        Die();
        Assert.True(gm.reviveButton.activeSelf);
    }

    [Fact]
    public void RestartingBuildsANewTowerOfTheSameLevel()
    {
        Start(5);
        // A drag hides the tutorial, so its return after the restart means something.
        Example.Do("drag 0");
        Until(() => controller.jumpAnim.isPlaying);
        var old = gm.objects.ToList();
        Die();
        Example.Do("tap restart");

        Assert.True(gm.tutorial.activeSelf);
        Assert.False(gm.endpanel.activeSelf);
        Assert.Equal("0", gm.scoreText.text);
        Assert.Equal(1, ball.position.y, 3);
        Assert.Equal(new Vector3(0, 4, -10), Camera.main.transform.localPosition);
        // The splash is detached from the old tower at once. The old floors are gone only by the
        // next frame, hence the Host.Frame before checking them.
        Assert.Null(controller.splashyAnims[0].transform.parent);
        Host.Frame();
        Assert.All(old, o => Assert.True(o == null));
        Assert.Equal(76, gm.objects.Count);
        Assert.StartsWith("Floor", gm.objects[0].name);
    }

    [Fact]
    public void ReachingTheLevelEndLeadsToTheNextLevel()
    {
        Start(1);
        // At level 1 the top floor scores 1. Then a drop at 90 lands on index 75, the level end at
        // -240.
        Over(gm.objects[74], 180);
        Until(() => gm.scoreText.text == "1");
        var old = gm.objects[0];
        var theme = gm.safeMat.color;
        var stdout = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        // The completion event is written to standard output. It is captured here and restored in
        // finally, so a failing wait cannot leave it redirected.
        try
        {
            Over(gm.objects[75], 90);
            Until(() => gm.currentLevel.text == "2");
        }
        finally
        {
            Console.SetOut(stdout);
        }

        Assert.Contains("progression Complete Level 1", output.ToString());
        Assert.Equal("3", gm.nextLevel.text);
        Assert.Equal(new Vector3(0, 4, -10), Camera.main.transform.localPosition);
        // The next level is saved. Score and best carry over, the theme changes, and the old tower
        // is replaced by a fresh one of 76.
        Assert.Equal(2, PlayerPrefs.GetInt("levelv2", 0));
        Assert.Equal("1", gm.scoreText.text);
        Assert.Equal("Best: 1", gm.bestText.text);
        Assert.NotEqual(theme, gm.safeMat.color);
        Assert.True(old == null);
        Assert.Equal(76, gm.objects.Count);
    }

    [Fact]
    public void TheCameraFollowsTheBallDownOnly()
    {
        Start();
        Over(gm.objects[74], 180);
        float low = ball.position.y;
        for (int i = 0; i < 100; i++)
        {
            Host.Frame();
            low = Math.Min(low, ball.position.y);
        }

        var camera = Camera.main.transform.localPosition;
        // The camera must sit 4.5 above the lowest point the ball reached in 100 frames, while the
        // ball has bounced more than 2 above it; so the camera did not follow the ball back up.
        Assert.Equal(low + 4.5f, camera.y, 3);
        Assert.Equal(-10, camera.z);
        Assert.True(ball.position.y > low + 2);
    }

    [Fact]
    public void MovingFloorsSwingBackAndForthForever()
    {
        Start(7);
        // Takes the first mover of type 1 and the first of type 2, and activates both.
        var movers = new[] { 1, 2 }.Select(type => gm.objects.Select(o => o.GetComponent<MovingObject>()).First(m => m != null && m.type == type)).ToList();
        movers.ForEach(m => m.gameObject.SetActive(true));
        var parts = movers.Select(m => m.movingParts[0].transform).ToList();
        var start = parts.Select(p => p.localEulerAngles.y).ToList();
        Host.Frame();

        Assert.All(parts, p => Assert.Contains(p, movers.Select(m => m.transform.GetChild(0))));
        foreach (int leg in new[] { 1, 2, 3 })
        {
            Wait(1);
            // leg % 2 runs 1, 0, 1. Type 1 turns 30 lower and type 2 turns 40 higher in the first
            // second, both return in the second and swing out again in the third.
            Near(start[0] - (leg % 2) * 30, parts[0].localEulerAngles.y);
            Near(start[1] + (leg % 2) * 40, parts[1].localEulerAngles.y);
        }
    }

    [Fact]
    public void TheRatePromptShowsFromTheThirdLaunchUntilAnsweredYes()
    {
        // One prefs file is shared across launches, so the open count builds up. The panel shows
        // only on the third launch; yes opens the store link, and the panel stays hidden on the
        // fourth.
        string prefs = Prefs("levelv2=5");
        for (int launch = 1; launch <= 4; launch++)
        {
            Launch(prefs);
            Die();
            Assert.Equal(launch == 3, RateUs.instance.RateUsPanel.activeSelf);
            if (launch == 3)
            {
                Assert.Equal("Like this game?", RateUs.instance.androidTitle.text);
                Assert.True(RateUs.instance.androidPopUp.activeSelf);
                Application.openedURL = null;
                Example.Do("tap yes");
                Assert.Contains("details?id=", Application.openedURL);
            }
        }
    }

    [Fact]
    public void TheRatePromptStaysAwayOnASecondGameOverAndOnceAnsweredNo()
    {
        // Starting the count at 2 makes this first launch the third. After later, a second game
        // over in the same launch shows no panel. The next launch shows it again, and after no it
        // stays hidden.
        string prefs = Prefs("levelv2=5\ngameOpenCount=2");
        Launch(prefs);
        Die();
        Example.Do("tap later");
        Example.Do("tap restart");
        Die();
        Assert.False(RateUs.instance.RateUsPanel.activeSelf);
        Launch(prefs);
        Die();
        Assert.True(RateUs.instance.RateUsPanel.activeSelf);
        Example.Do("tap no");
        Launch(prefs);
        Die();
        Assert.False(RateUs.instance.RateUsPanel.activeSelf);
    }

    [Fact]
    public void TheIdentityCheckQuitsOnAnotherIdentifierAndStartsPush()
    {
        // Cleared first, so the non-null check below shows this launch set the handler.
        OneSignal.notificationOpened = null;
        Start();
        Assert.False(Application.hasQuit);
        Assert.True(gm);
        Assert.NotNull(OneSignal.notificationOpened);

        Example.Load(Prefs("levelv2=1"));
        // With another identifier, the next frame must quit and leave no game manager.
        Application.identifier = "com.example.other";
        Host.Frame();
        Assert.True(Application.hasQuit);
        Assert.True(gm == null);
    }
}
