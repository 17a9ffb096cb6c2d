/*
 * Builds the scene in code and drives it for Program: Load creates the objects, components and
 * inspector references the scripts expect, Play and Click advance the engine in fixed frames, and
 * Press calls a greeting button's handlers directly. Screen and Legend read the scene back as text
 * from the objects Load wired up, so Load must run before any of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Audio;
using UnityEngine.UI;

// The game's scene, laid out in code as a Unity scene file would hold it, and played as Unity would.
public class Scene
{
    public const float FrameTime = 0.02f;
    /// <summary>
    /// The mask 1 &lt;&lt; 8 = 256 given to the host selects only objects on this layer in
    /// Physics.Raycast's layer test.
    /// </summary>
    public const int FloorLayer = 8;

    public GameState state;
    public Player host;
    public SeatAllocator seats;
    public SoundController sound;
    public UIController ui;
    public Transform guests;

    /// <summary>
    /// Nothing runs while the objects are built: Awake and Start wait for the first Engine.Frame,
    /// so the scripts' FindObjectOfType calls see the finished scene whatever the order here.
    /// </summary>
    public static Scene Load()
    {
        // Drops any scene loaded before and resets time, so a second Load starts from nothing.
        Engine.Clear();
        var scene = new Scene();
        var camera = Make("Main Camera", 0, 0);
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0, 20, 0);
        camera.AddComponent<Camera>();
        // The floor is a 40 by 40 box from -20 to 20 in x and z, with its top at y 0, so it ends
        // beyond 20 either way.
        var floor = Box(Make("Floor", 0, 0), false, new Vector3(0, -0.5f, 0), new Vector3(40, 1, 40));
        floor.gameObject.layer = FloorLayer;

        var host = Make("Host", 0, 0);
        host.tag = "Player";
        Box(host, false, new Vector3(0, 1, 0), new Vector3(1, 2, 1));
        host.AddComponent<Rigidbody>();
        host.AddComponent<Animator>();
        host.AddComponent<NavMeshAgent>();
        scene.host = host.AddComponent<Player>();
        scene.host.marker = Make("Marker", 0, 0);
        scene.host.layer = 1 << FloorLayer;

        var state = scene.state = Make("GameState", 0, 0).AddComponent<GameState>();
        state.scoreText = Make("Score", 0, 0).AddComponent<Text>();
        state.strikeText = Make("Strikes", 0, 0).AddComponent<Text>();
        state.greetings = new List<string> { "Nice hat!", "Lovely glasses!", "Great scarf!", "What a tie!",
            "Cool earrings!", "Fancy watch!", "Sharp bow tie!", "Splendid moustache!", "Neat gloves!", "Love the flower!" };
        state.failureMessages = new List<string> { "Oh dear.", "That was awkward.", "The guest frowns." };
        state.characterSpawnLocation = Make("Spawn location", 0, -10);
        state.greetingMenuButtons = new List<Button>();
        state.greetingMenuText = new List<Text>();
        // The button and text for greeting i share one object at index i - 1, which is how Press
        // and Screen reach them.
        for (int i = 1; i <= 8; i++)
        {
            var button = Make("Greeting " + i, 0, 0);
            state.greetingMenuButtons.Add(button.AddComponent<Button>());
            state.greetingMenuText.Add(button.AddComponent<Text>());
        }
        state.greetingsTillNewList = new List<int> { 2, 3, 4 };
        state.Sprite00Body = Sprites("body", 2);
        state.Sprite01Suit = Sprites("suit", 2);
        state.Sprite02Eyes = Sprites("eyes", 2);
        state.Sprite03Hair = Sprites("hair", 2);
        state.SpriteMods1 = Sprites("mod 1", 2);
        state.SpriteMods2 = Sprites("mod 2", 2);
        state.SpriteMods3 = Sprites("mod 3", 2);
        state.SpriteMods4 = Sprites("mod 4", 2);
        state.SpriteMods5 = Sprites("mod 5", 2);
        state.SpriteMods6 = Sprites("mod 6", 2);
        state.SpriteMods7 = Sprites("mod 7", 2);
        state.SpriteMods8 = Sprites("mod 8", 2);
        state.Portrait = Make("Portrait", 0, 0);
        state.Body = Image("Body", state.Portrait);
        state.Suit = Image("Suit", state.Portrait);
        state.Eyes = Image("Eyes", state.Portrait);
        state.Hair = Image("Hair", state.Portrait);
        state.Mods = new List<Image> { Image("Mod 1", state.Portrait), Image("Mod 2", state.Portrait), Image("Mod 3", state.Portrait) };
        state.ModUISprites = Sprites("legend", 8);
        var legend = Make("Legend", 0, 0);
        state.ModUIImages = Enumerable.Range(1, 8).Select(i => Image("Legend " + i, legend)).ToList();
        state.successIndicator = Make("Success indicator", 0, 0).AddComponent<Text>();
        state.successIndicator.gameObject.SetActive(false);
        state.newIndicator = Make("New greeting indicator", 0, 0);
        state.newIndicator.SetActive(false);
        // The stub evaluates this curve in a straight line and clamps it, so 5 attempts give 0.5
        // and 15 give 0.8.
        state.successRateRequiredByAttempts = new AnimationCurve(new Keyframe(0, 0.2f), new Keyframe(10, 0.8f));

        scene.guests = Make("Guests", 0, 0).transform;
        // Guests are spawned under this parent, which is where Screen looks for them.
        Make("SpawnTest", 0, 0).AddComponent<SpawnTest>().spawnParent = scene.guests;
        var spawner = Make("CharacterSpawner", 0, 0).AddComponent<CharacterSpawner>();
        spawner.waitingPoint = Make("Waiting point", 0, -5);
        // The prefab stays out of play under an inactive holder.
        var prefabs = Make("Prefabs", 0, 0);
        prefabs.SetActive(false);
        // Under the inactive holder, the prefab's scripts get no frames. Its clones are parented
        // elsewhere and keep its own active flag, so they play.
        var guest = Make("Guest", 0, 0, prefabs.transform);
        // This trigger box's bottom sits at y 0, so it only touches the floor's top. Overlaps
        // doesn't count touching, so no trigger fires with the floor.
        Box(guest, true, new Vector3(0, 1, 0), new Vector3(1, 2, 1));
        guest.AddComponent<NavMeshAgent>();
        var anim = guest.AddComponent<Animator>();
        // The bar must stay the guest's first child, since Screen reads its x scale through
        // GetChild(0).
        Make("Countdown bar", 0, 0, guest.transform);
        // Instantiate points each clone's anim at the clone's own Animator.
        guest.AddComponent<Guest>().anim = anim;
        spawner.guestPrefab = guest;

        scene.seats = Make("SeatAllocator", 0, 0).AddComponent<SeatAllocator>();
        // Four chairs stand at z 6, with x = 4i - 6 giving -6, -2, 2 and 6.
        scene.seats.chairs = Enumerable.Range(0, 4).Select(i => Make("Chair " + (i + 1), 4 * i - 6, 6)).ToArray();
        scene.seats.exitPositions = new[] { Make("Exit 1", -12, -10), Make("Exit 2", 12, -10) };
        foreach (var exit in scene.seats.exitPositions)
        {
            exit.tag = "Death";
            Box(exit, true, new Vector3(0, 1, 0), new Vector3(1, 2, 1));
        }

        scene.ui = Make("UIController", 0, 0).AddComponent<UIController>();
        scene.ui.gameOverScreen = Make("Game over", 0, 0);
        scene.ui.gameOverScreen.SetActive(false);

        var sound = Make("SoundController", 0, 0);
        sound.AddComponent<AudioSource>();
        sound.AddComponent<AudioSource>();
        scene.sound = sound.AddComponent<SoundController>();
        scene.sound.mixer = new AudioMixer { name = "Mixer" };
        foreach (var parameter in new[] { "Master_Vol", "Music_Vol", "SFX_Vol" })
            scene.sound.mixer.SetFloat(parameter, 0);
        scene.sound.audio = Config.soundEffects.Keys.Select(name => new AudioClip { name = name }).ToArray();
        return scene;
    }

    /// <summary>
    /// Every object starts at y 0. The parent is set after the position, and since positions are
    /// world positions, it leaves the position as it is.
    /// </summary>
    static GameObject Make(string name, float x, float z, Transform parent = null)
    {
        var o = new GameObject(name);
        o.transform.position = new Vector3(x, 0, z);
        o.transform.parent = parent;
        return o;
    }

    static BoxCollider Box(GameObject o, bool trigger, Vector3 center, Vector3 size)
    {
        var box = o.AddComponent<BoxCollider>();
        box.isTrigger = trigger;
        box.center = center;
        box.size = size;
        return box;
    }

    static Image Image(string name, GameObject parent) => Make(name, 0, 0, parent.transform).AddComponent<Image>();

    /// <summary>
    /// Names run a, b, c, and so on: Sprites("legend", 8) gives legend a to legend h.
    /// </summary>
    static List<Sprite> Sprites(string kind, int count) =>
        Enumerable.Range(1, count).Select(i => new Sprite { name = kind + " " + (char)('a' + i - 1) }).ToList();

    public void Play(float seconds)
    {
        // Seconds are rounded to whole frames of 0.02: 1 plays 50 frames, while 0.01 gives 0.5,
        // which Math.Round takes to 0, so nothing runs.
        for (int i = 0; i < Math.Round(seconds / FrameTime); i++)
            Engine.Frame(FrameTime);
    }

    // The player clicks the floor at a world point.
    public void Click(float x, float z)
    {
        // With the camera at (0, 20, 0), the point (3, 4) becomes screen (3, 4, 20), and
        // ScreenPointToRay turns that back into a ray from (3, 20, 4) pointing down.
        Input.Press(Camera.main.WorldToScreenPoint(new Vector3(x, 0, z)));
        // The press becomes GetMouseButtonDown in this frame only, because Input.NextFrame clears
        // it in the next frame.
        Engine.Frame(FrameTime);
    }

    // The player clicks greeting button n. As in Unity, a disabled button does nothing and an
    // exception in its handler is logged while play goes on.
    public void Press(int n)
    {
        var button = state.greetingMenuButtons[n - 1];
        try
        {
            // No frame runs here, so Screen shows the handler's direct changes at once, while
            // changes made in Update wait for the next wait or click.
            if (button.interactable)
                button.onClick.Invoke();
        }
        catch (Exception e)
        {
            Debug.Log(e);
        }
    }

    public string Legend() => "Legend: " + string.Join(", ", state.ModUIImages.Select(i => i.sprite.name)) + "\n";

    public string Screen()
    {
        var s = new StringBuilder();
        s.AppendLine($"{state.scoreText.text}   {state.strikeText.text}");
        s.AppendLine($"Host at {host.transform.position}");
        foreach (var guest in guests.GetComponentsInChildren<Guest>())
        {
            // The countdown is the bar's x scale. Greeted wins; otherwise a bar above 0, such as
            // 0.5, shows "waiting, countdown 0.50", and 0 or less shows "leaving".
            var bar = guest.transform.GetChild(0).localScale.x;
            var status = guest.greeted ? "greeted" : bar > 0 ? $"waiting, countdown {bar:0.00}" : "leaving";
            s.AppendLine($"Guest at {guest.transform.position}: {status}");
        }
        if (state.Portrait.activeInHierarchy)
        {
            var mods = state.Mods.Where(m => m.gameObject.activeInHierarchy).Select(m => m.sprite.name);
            s.AppendLine($"Portrait: {state.Body.sprite.name}, {state.Suit.sprite.name}, {state.Eyes.sprite.name}, {state.Hair.sprite.name}; mods: {string.Join(", ", mods)}");
        }
        for (int i = 0; i < 8; i++)
        {
            if (state.greetingMenuText[i].text != "")
                s.AppendLine($"  [{i + 1}] {state.greetingMenuText[i].text}{(state.greetingMenuButtons[i].interactable ? "" : " (disabled)")}");
        }
        if (state.successIndicator.gameObject.activeInHierarchy)
            s.AppendLine($"Greeting said: {state.successIndicator.text}");
        if (state.newIndicator.activeInHierarchy)
            s.AppendLine("NEW GREETING");
        if (ui.gameOverScreen.activeInHierarchy)
            s.AppendLine("GAME OVER");
        return s.ToString();
    }
}
