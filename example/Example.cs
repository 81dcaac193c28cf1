// The start: does the host's part that Unity does for the game's scripts. It builds in code the objects
// that the scene would hold (blank placeholders for art), loads the scene, and runs frames of 0.02 s on
// the commands read from standard input, one a line.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Example
{
    /// <summary>
    /// The application identifier, as one build's player settings would set it.
    /// </summary>
    const string Identifier = "com.example.tower";

    /// <summary>
    /// Maps each word accepted after tap to the button object that must be showing and the action a
    /// press runs; Load fills it and Do reads it.
    /// </summary>
    static Dictionary<string, (GameObject button, Action press)> buttons;

    /// <summary>
    /// Reads commands until standard input ends and prints the status after each one; it stops
    /// early once a command has made the game quit, because Host.Frame then runs nothing more.
    /// </summary>
    static void Main()
    {
        // The prefs path is relative to the working directory, so runs started from the same
        // folder share their saved values.
        Load("playerprefs.txt");
        Console.WriteLine(Status());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.WriteLine(Do(line));
            if (Application.hasQuit)
            {
                Console.WriteLine("The application quit.");
                break;
            }
        }
    }

    /// <summary>
    /// Rebuilds the scene from scratch. Host.Reset marks earlier objects destroyed and clears
    /// running tweens, and PlayerPrefs.path is set before any script can read prefs. Every object
    /// and field is wired before Host.Load at the end, because Refresh sends nothing until then, so
    /// no Awake runs on a half-built scene.
    /// </summary>
    public static void Load(string prefsPath)
    {
        Host.Reset();
        PlayerPrefs.path = prefsPath;
        Application.identifier = Identifier;

        var rotater = Make("Rotater");
        // The ball and the camera are both children of Rotater, so turning Rotater swings them
        // together round the tower's axis. The ball sits 2 out on -z, the distance at which Floor
        // places its boxes.
        var ball = Make("Ball", rotater, new Vector3(0, 1, -2));
        Paint(ball);
        ball.AddComponent<Rigidbody>();
        ball.AddComponent<SphereCollider>();
        var controller = ball.AddComponent<BallController>();
        controller.jumpAnim = ball.AddComponent<Animation>();
        controller.audioSource = ball.AddComponent<AudioSource>();
        controller.bounceSound = new AudioClip();
        controller.splashyAnims = new List<SplashyAnim>();
        controller.splashyParticles = new List<ParticleSystem>();
        // Each splash gets a MeshRenderer through Paint, because SplashyAnim.Play colours the
        // material of that renderer.
        for (int i = 0; i < 4; i++)
        {
            var splash = Make("Splash");
            Paint(splash);
            controller.splashyAnims.Add(splash.AddComponent<SplashyAnim>());
        }
        for (int i = 0; i < 2; i++)
        {
            controller.splashyParticles.Add(Add<ParticleSystem>("Particles", null));
        }
        // The MainCamera tag is what Camera.main looks up, and the object must be active in the
        // hierarchy.
        var camera = Make("Main Camera", rotater, new Vector3(0, 4, -10), "MainCamera");
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraController>().player = ball;

        var scripts = Make("Scripts");
        var gm = scripts.AddComponent<GameManager>();
        gm.ball = ball;
        gm.ballRotater = rotater;
        gm.pipe = Make("Pipe");
        // Paint returns the Material it gives the renderer, so these fields and the renderers
        // share one Material object.
        gm.pipeMat = Paint(gm.pipe);
        gm.tailMat = Paint(Make("Tail", ball));
        gm.bgMat = Paint(Make("Background"));
        gm.safeMat = new Material();
        gm.deathMat = new Material();

        var prefabs = Make("Prefabs");
        gm.floors = new List<GameObject>();
        // Twenty floors get harder by index. Death parts are 0 for floors 0–3 and then 1 + (i - 4)
        // / 6, which gives 1 for floors 4–9, 2 for 10–15 and 3 for 16–19. From floor 10 on they
        // also move, with type 1 on even indices and 2 on odd ones. For i = 11, deaths are 1 + 7 /
        // 6 = 2 and the type is 1 + 11 % 2 = 2.
        for (int i = 0; i < 20; i++)
        {
            gm.floors.Add(Floor("Floor" + i, prefabs, i < 4 ? 0 : 1 + (i - 4) / 6, i < 10 ? 0 : 1 + i % 2, gm));
        }
        gm.objects = new List<GameObject>();
        // The revive floor has no death parts and no MovingObject.
        gm.revivePrefab = Floor("ReviveFloor", prefabs, 0, 0, gm);
        gm.levelEndObj = Make("LevelEnd", prefabs, default, "end");
        Paint(gm.levelEndObj, gm.safeMat);
        // A box 8 wide and 8 deep, centred on the axis, reaches past the ball's distance of 2
        // whatever the turn.
        gm.levelEndObj.AddComponent<BoxCollider>().size = new Vector3(8, 0.5f, 8);
        gm.scorePref = new GameObject("ScorePopup");
        // Adding a RectTransform replaces the default Transform in place, so the parent is set
        // only afterwards; a parent set first would be lost with the replaced Transform.
        gm.scorePref.AddComponent<RectTransform>();
        gm.scorePref.AddComponent<TextMeshProUGUI>();
        gm.scorePref.transform.SetParent(prefabs.transform);
        // Prefabs and everything under it are inactive, so their scripts get no Awake or OnEnable
        // at Host.Load and their colliders take no part in physics. Copies made by Instantiate
        // keep their own active flag and have no parent, so they come alive.
        prefabs.SetActive(false);

        var canvas = Make("Canvas");
        gm.gamepanel = Make("GamePanel", canvas);
        gm.endpanel = Make("EndPanel", canvas);
        var restart = Make("RestartButton", gm.endpanel);
        gm.reviveButton = Make("ReviveButton", gm.endpanel);
        // Status reads the revive count back through this text object.
        gm.reviveButton.AddComponent<ReviveButtonScript>().text = Add<TextMeshProUGUI>("Count", gm.reviveButton).gameObject;
        gm.reviveButton.SetActive(false);
        // The end panel and its revive button, like the rate panel below, start hidden; Do refuses
        // taps on their buttons until the game shows them.
        gm.endpanel.SetActive(false);
        gm.tutorial = Make("Tutorial", canvas);
        gm.progress = Make("Progress", canvas);
        gm.scoreText = Add<TextMeshProUGUI>("Score", canvas);
        gm.bestText = Add<TextMeshProUGUI>("Best", canvas);
        gm.currentLevel = Add<TextMeshProUGUI>("CurrentLevel", canvas);
        gm.nextLevel = Add<TextMeshProUGUI>("NextLevel", canvas);

        scripts.AddComponent<AdManager>();
        var rate = scripts.AddComponent<RateUs>();
        rate.RateUsPanel = Make("RatePanel", canvas);
        rate.androidPopUp = Make("AndroidPopUp", rate.RateUsPanel);
        rate.androidTitle = Add<Text>("Title", rate.androidPopUp);
        rate.androidBody = Add<Text>("Body", rate.androidPopUp);
        rate.androidYes = Add<Text>("Yes", rate.androidPopUp);
        rate.androidNo = Add<Text>("No", rate.androidPopUp);
        rate.androidLater = Add<Text>("Later", rate.androidPopUp);
        rate.iosPopUp = Make("IosPopUp", rate.RateUsPanel);
        rate.androidPopUp.SetActive(false);
        rate.iosPopUp.SetActive(false);
        rate.RateUsPanel.SetActive(false);

        var security = scripts.AddComponent<SecurityManager>();
        security.scriptsGameObject = scripts;
        security.appIdentifier = Identifier;

        buttons = new Dictionary<string, (GameObject, Action)>
        {
            ["restart"] = (restart, gm.clickedRestart),
            ["revive"] = (gm.reviveButton, gm.clickedRevive),
            ["yes"] = (rate.androidYes.gameObject, () => rate.OnRatePopUpClose(1)),
            ["no"] = (rate.androidNo.gameObject, () => rate.OnRatePopUpClose(-1)),
            ["later"] = (rate.androidLater.gameObject, () => rate.OnRatePopUpClose(0)),
        };
        // Awake and OnEnable run here for every active script, in tree order from each root
        // object; Start waits for the first Host.Frame.
        Host.Load();
    }

    /// <summary>
    /// Runs one command and returns what the screen then shows.
    /// </summary>
    public static string Do(string command)
    {
        // Runs of spaces are dropped. An empty line therefore gives no first word and falls to the
        // help text, as does an unknown word or an argument that does not parse.
        var words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string arg = words.Length > 1 ? words[1] : "";
        switch (words.FirstOrDefault())
        {
            // A drag takes seven frames: press, five moves of dx / 5 each, then release.
            // Input.wasHeld trails held by one frame, so the first frame reads as a button-down
            // and the last as a button-up. The mouse x is never reset, so drags add up: drag 100
            // followed by drag -40 leaves it 60 from where it began.
            case "drag" when float.TryParse(arg, out float dx):
                Input.held = true;
                Host.Frame();
                for (int i = 0; i < 5; i++)
                {
                    Input.mousePosition.x += dx / 5;
                    Host.Frame();
                }
                Input.held = false;
                Host.Frame();
                break;
            case "wait" when float.TryParse(arg, out float seconds):
                // The frame count is seconds / 0.02, rounded to even. So wait 1 runs 50 frames,
                // wait 0.01 rounds 0.5 down to 0 frames, and a negative wait runs none.
                for (int i = 0; i < Math.Round(seconds / Time.deltaTime); i++)
                {
                    Host.Frame();
                }
                break;
            case "tap" when buttons.TryGetValue(arg, out var button):
                // A known button that is hidden returns this message in place of the status.
                if (!button.button.activeInHierarchy)
                {
                    return "The " + arg + " button is not showing.";
                }
                button.press();
                break;
            default:
                return "Commands: drag DX (pixels), wait S (seconds), tap restart|revive|yes|no|later";
        }
        return Status();
    }

    /// <summary>
    /// Joins what is on screen with " | ". The level and score always come first, the best text
    /// only while it is shown, then the ball's height and turn, then a word for each panel or
    /// prompt that is active in the hierarchy.
    /// </summary>
    static string Status()
    {
        var gm = GameManager.instance;
        var shown = new List<string> { "level " + gm.currentLevel.text, "score " + gm.scoreText.text };
        if (gm.bestText.gameObject.activeInHierarchy)
        {
            shown.Add(gm.bestText.text);
        }
        shown.Add($"ball y {gm.ball.transform.position.y:0.00}");
        // The angle is wrapped into 0–360 because C# % keeps the sign: -30 gives (-30 + 360) % 360
        // = 330.
        shown.Add($"turn {(gm.ballRotater.transform.localEulerAngles.y % 360 + 360) % 360:0}");
        if (gm.tutorial.activeInHierarchy)
        {
            shown.Add("tutorial");
        }
        if (gm.endpanel.activeInHierarchy)
        {
            shown.Add("end panel");
        }
        if (gm.reviveButton.activeInHierarchy)
        {
            shown.Add("revive " + gm.reviveButton.GetComponent<ReviveButtonScript>().text.GetComponent<TextMeshProUGUI>().text);
        }
        if (RateUs.instance.RateUsPanel.activeInHierarchy)
        {
            shown.Add("rate prompt");
        }
        return string.Join(" | ", shown);
    }

    /// <summary>
    /// A ring of six slots round the pipe, each a part turned about the tower's axis with its box at
    /// the ball's distance; slot 3, half a turn from the ball's start, is the gap. The first slots
    /// are death parts, and may swing; the last child is the score trigger under the ring.
    /// </summary>
    static GameObject Floor(string name, GameObject prefabs, int deaths, int movingType, GameManager gm)
    {
        var floor = Make(name, prefabs);
        var moving = new List<GameObject>();
        for (int slot = 0; slot < 6; slot++)
        {
            // Slot 3 gets no part, so every ring has five parts and a gap.
            if (slot == 3)
            {
                continue;
            }
            // Death parts fill the lowest slots; with the three at most that Load asks for, they
            // never reach the gap.
            bool death = slot < deaths;
            var part = Make("Part", floor, default, death ? "death" : "safeFloor");
            part.transform.localEulerAngles = new Vector3(0, slot * 60, 0);
            Paint(part, death ? gm.deathMat : gm.safeMat);
            var box = part.AddComponent<BoxCollider>();
            // Centring the box at local z -2 places it 2 out from the axis in its slot's
            // direction, the same distance as the ball.
            box.center = new Vector3(0, 0, -2);
            box.size = new Vector3(2, 0.5f, 1.6f);
            if (death)
            {
                moving.Add(part);
            }
        }
        // The trigger sits 1 below the ring and spans 6 by 6, so it covers the ball's distance of
        // 2. Because it is a trigger, Step lets the ball pass through it and sends OnTriggerEnter
        // instead of pushing the ball out.
        var trigger = Make("Trigger", floor, new Vector3(0, -1, 0), "scoreTrigger");
        Paint(trigger, gm.safeMat);
        var area = trigger.AddComponent<BoxCollider>();
        area.isTrigger = true;
        area.size = new Vector3(6, 0.2f, 6);
        // Type 0 floors get no MovingObject. The mover's list holds only the death parts.
        if (movingType > 0)
        {
            var mover = floor.AddComponent<MovingObject>();
            mover.type = movingType;
            mover.movingParts = moving;
        }
        return floor;
    }

    /// <summary>
    /// The parent is set before the local position, so the position passed in is taken relative to
    /// the parent.
    /// </summary>
    static GameObject Make(string name, GameObject parent = null, Vector3 localPosition = default, string tag = "Untagged")
    {
        var o = new GameObject(name) { tag = tag };
        o.transform.parent = parent?.transform;
        o.transform.localPosition = localPosition;
        return o;
    }

    static T Add<T>(string name, GameObject parent) where T : Component => Make(name, parent).AddComponent<T>();

    /// <summary>
    /// Returns the material it assigns, or a fresh one when none is given; passing safeMat or
    /// deathMat makes many renderers share one Material.
    /// </summary>
    static Material Paint(GameObject o, Material material = null) => o.AddComponent<MeshRenderer>().sharedMaterial = material ?? new Material();
}
