using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

// The stand-in's scene is one for the whole process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays example/'s scene as the player would: frames, clicks and presses.
public class GameTests
{
    Scene scene;
    /// <summary>
    /// A property rather than a copy, so after a test assigns a new scene, state reads that scene's
    /// GameState.
    /// </summary>
    GameState state => scene.state;

    public GameTests()
    {
        // Debug.Log writes to standard error, so a null writer keeps the log quiet;
        // PerformanceIsLoggedEachFrame installs its own writer to read it.
        Console.SetError(TextWriter.Null);
        scene = Scene.Load();
    }

    Guest[] Guests() => scene.guests.GetComponentsInChildren<Guest>();

    /// <summary>
    /// The first guest stops at (0, 0, -5) within three seconds, so clicking there after two
    /// seconds and playing 1.5 more walks the host to it.
    /// </summary>
    void Meet()
    {
        scene.Play(2);
        scene.Click(0, -5);
        scene.Play(1.5f);
    }

    // The enabled button (1 to 8) whose greeting is right, or wrong, for the guest met; 0 if none.
    int Button(bool right)
    {
        // n counts buttons from 1, so its slot in the arrays is n - 1; FirstOrDefault over ints
        // yields 0 when no button qualifies.
        var correct = state.currentCharacter.CorrectGreetings();
        return Enumerable.Range(1, 8).FirstOrDefault(n => state.greetingMenuButtons[n - 1].interactable
            && correct.Contains(state.greetingMenuText[n - 1].text) == right);
    }

    [Fact]
    public void StartingARoundGivesEachCategoryADistinctGreeting()
    {
        // One frame is enough to start the round: eight categories 0 to 7, each with its own
        // greeting, every mod sprite on some image, and two right greetings until the next unlock.
        scene.Play(Scene.FrameTime);
        Assert.Equal(8, state.featurePresetInfo.Select(f => f.greeting).Distinct().Count());
        Assert.Equal(Enumerable.Range(0, 8), state.featurePresetInfo.Select(f => f.mod_category).OrderBy(c => c));
        Assert.Equal(state.ModUISprites.OrderBy(s => s.name), state.ModUIImages.Select(i => i.sprite).OrderBy(s => s.name));
        Assert.Equal("Score: 0", state.scoreText.text);
        Assert.Equal("Strikes: 0", state.strikeText.text);
        Assert.False(state.Portrait.activeSelf);
        Assert.Equal(2, state.greetingsTillNew);

        // With too few greetings, each is used before one is reused.
        scene = Scene.Load();
        // Cut to three greetings before the first frame, the eight categories share them, and all
        // three are used.
        state.greetings = state.greetings.Take(3).ToList();
        scene.Play(Scene.FrameTime);
        Assert.Equal(3, state.featurePresetInfo.Select(f => f.greeting).Distinct().Count());
        Assert.Subset(state.greetings.ToHashSet(), state.featurePresetInfo.Select(f => f.greeting).ToHashSet());
    }

    [Fact]
    public void GuestsArriveAndTheirCountdownShrinks()
    {
        // After one second the guest is still walking in; by three it stands at (0, 0, -5); the x
        // scale of child 0 is its countdown bar; by eight seconds a second guest has come.
        scene.Play(1);
        var guest = Assert.Single(Guests());
        Assert.InRange(guest.transform.position.z, -9, -6);
        scene.Play(2);
        Assert.Equal(new Vector3(0, 0, -5), guest.transform.position);
        var bar = guest.transform.GetChild(0).localScale.x;
        scene.Play(1);
        Assert.True(guest.transform.GetChild(0).localScale.x < bar);
        scene.Play(5);
        Assert.Equal(2, Guests().Length);
    }

    [Fact]
    public void AClickOnTheFloorMovesTheHost()
    {
        // The marker jumps to the click at once, while the host is walking after 0.5 seconds and
        // has arrived after 1.5.
        scene.Click(3, 2);
        Assert.Equal(new Vector3(3, 0, 2), scene.host.marker.transform.position);
        scene.Play(0.5f);
        Assert.True(scene.host.GetComponent<Animator>().GetBool("walking"));
        scene.Play(1);
        Assert.Equal(new Vector3(3, 0, 2), scene.host.transform.position);

        // With canMove false a click moves neither the marker nor the host.
        scene.host.canMove = false;
        scene.Click(-3, -2);
        scene.Play(1);
        Assert.Equal(new Vector3(3, 0, 2), scene.host.marker.transform.position);
        Assert.Equal(new Vector3(3, 0, 2), scene.host.transform.position);

        scene.host.DisableCollisions();
        Assert.False(scene.host.GetComponent<BoxCollider>().enabled);
        scene.host.EnableCollisions();
        Assert.True(scene.host.GetComponent<BoxCollider>().enabled);
    }

    [Fact]
    public void MeetingAGuestOpensThePortraitAndMenu()
    {
        Meet();
        var guest = Assert.Single(Guests());
        Assert.Same(guest, state.currentCharacter);
        Assert.True(state.Portrait.activeSelf);
        // Only the first category is unlocked at the start, so only the first menu slot has text
        // and is enabled.
        Assert.Contains(state.Body.sprite, state.Sprite00Body);
        Assert.Equal(guest.modsSprites.Count, state.Mods.Count(m => m.gameObject.activeSelf));
        Assert.Equal(state.featurePresetInfo[0].greeting, state.greetingMenuText[0].text);
        Assert.True(state.greetingMenuButtons[0].interactable);
        Assert.Equal("", state.greetingMenuText[1].text);

        // Met again, the guest keeps its looks.
        var looks = (guest.Body, guest.Hair, guest.modsSprites);
        // The host walks off to (0, 0) and back; the tuple compares the list of mod sprites by
        // reference, so the guest must keep the very same list.
        scene.Click(0, 0);
        scene.Play(1.5f);
        scene.Click(0, -5);
        scene.Play(1.5f);
        Assert.Equal(looks, (guest.Body, guest.Hair, guest.modsSprites));
        Assert.Same(guest, state.currentCharacter);
    }

    [Fact]
    public void ARightGreetingScoresAndSeatsTheGuest()
    {
        Meet();
        var guest = state.currentCharacter;
        // A right greeting adds one to the score, shows the greeting as the success text, closes
        // the portrait, disables the button and brings the next guest.
        scene.Press(Button(true));
        Assert.Equal("Score: 1", state.scoreText.text);
        Assert.Equal(state.featurePresetInfo[0].greeting, state.successIndicator.text);
        Assert.False(state.Portrait.activeSelf);
        Assert.False(state.greetingMenuButtons[0].interactable);
        Assert.Equal(2, Guests().Length);
        // Four seconds later the guest sits in chair 0; after leaveTime it has left, and chair 0
        // is the first one free again.
        scene.Play(4);
        Assert.Equal(scene.seats.chairs[0].transform.position, guest.transform.position);
        Assert.False(state.successIndicator.gameObject.activeSelf);
        scene.Play(state.leaveTime);
        Assert.NotEqual(scene.seats.chairs[0].transform.position, guest.transform.position);
        Assert.Equal(0, scene.seats.AssignSeat());

        // With every seat taken, the guest still scores and leaves by an exit.
        scene = Scene.Load();
        Meet();
        guest = state.currentCharacter;
        // AssignSeat gives -1 once no chair is free, so this loop takes every seat.
        while (scene.seats.AssignSeat() >= 0) { }
        scene.Press(Button(true));
        Assert.Equal("Score: 1", state.scoreText.text);
        Assert.False(state.Portrait.activeSelf);
        // With no chair, the guest is gone four seconds after the greeting and no strike is given.
        scene.Play(4);
        Assert.True(guest == null);
        Assert.Equal("Strikes: 0", state.strikeText.text);
    }

    [Fact]
    public void AWrongGreetingStrikesAndSendsTheGuestOut()
    {
        // Two greetings unlocked and both greeted before, one mod a guest: one of the two is wrong.
        state.Chance2Mod = state.Chance3Mod = 0;
        // One frame first, so that featurePresetInfo exists before the two counters below override
        // the round's setup.
        scene.Play(Scene.FrameTime);
        state.noGreetings = 2;
        state.greetedMods = state.featurePresetInfo.Take(2).Select(f => f.mod_category).ToList();
        Meet();
        var guest = state.currentCharacter;
        // A wrong greeting gives one strike, shows one of the failure messages and sends the guest
        // away within four seconds.
        scene.Press(Button(false));
        Assert.Equal("Strikes: 1", state.strikeText.text);
        Assert.Contains(state.successIndicator.text, state.failureMessages);
        scene.Play(4);
        Assert.True(guest == null);
        Assert.Equal(1u, state.strikes);
    }

    [Fact]
    public void AnUnlockBringsAGuestWithTheNewGreeting()
    {
        Meet();
        // Two right greetings use up the countdown of two, unlocking the second category, and the
        // guest met next carries it.
        scene.Press(Button(true));
        scene.Play(1.5f);
        scene.Press(Button(true));
        scene.Play(1.5f);
        Assert.Equal(2, state.noGreetings);
        Assert.Contains(state.featurePresetInfo[1], state.currentCharacter.modsInfo);
        // Only the newly unlocked greeting is enabled, and the new indicator shows until its
        // button, number 2, is pressed.
        Assert.Equal(new[] { false, true }, state.greetingMenuButtons.Take(2).Select(b => b.interactable));
        Assert.True(state.newIndicator.activeSelf);
        scene.Press(2);
        Assert.False(state.newIndicator.activeSelf);
    }

    [Fact]
    public void AGuestLeftWaitingLeavesWithAStrike()
    {
        // Left unmet for 7.5 seconds, the guest's bar has reached zero; four seconds later it is
        // gone with a strike.
        scene.Play(7.5f);
        var guest = Assert.Single(Guests());
        Assert.Equal(0, guest.transform.GetChild(0).localScale.x);
        scene.Play(4);
        Assert.True(guest == null);
        Assert.Equal("Strikes: 1", state.strikeText.text);
    }

    [Fact]
    public void PerformanceIsLoggedEachFrame()
    {
        // The log is captured only here; after one frame, its last line is checked, and a full
        // performancePeriod clears the success count.
        var log = new StringWriter();
        Console.SetError(log);
        Meet();
        scene.Press(Button(true));
        scene.Play(Scene.FrameTime);
        Assert.EndsWith("1, (1/1) : okay", log.ToString().Trim());
        scene.Play(state.performancePeriod);
        Assert.Equal(0, state.noSuccessInPeriod);
    }

    [Fact]
    public void PerformanceScoreWeighsSuccessAgainstTheRequiredRate()
    {
        // No guest leaves, so every attempt counted is one of this test's.
        state.greetTime = 1000;
        scene.Play(Scene.FrameTime);
        Assert.Equal(1f, state.PerformanceScore());
        state.successRateRequiredByAttempts = new AnimationCurve(new Keyframe(0, 0.5f));
        state.AddFailInPerformance();
        for (int i = 0; i < 3; i++)
            state.AddSuccessInPerformance();
        Assert.Equal(0.5f, state.PerformanceScore());
        for (int i = 0; i < 3; i++)
            state.AddFailInPerformance();
        Assert.Equal(0f, state.PerformanceScore());
        // A full period resets both counters.
        scene.Play(state.performancePeriod);
        Assert.Equal((0, 0), (state.noAttemptedInPeriod, state.noSuccessInPeriod));
    }

    [Fact]
    public void TheGameEndsAtTheStrikeLimit()
    {
        // Missed guests keep adding strikes; at 40 seconds the game is not yet over, and by 45
        // five strikes have ended it.
        scene.Play(40);
        Assert.False(scene.ui.gameOverScreen.activeSelf);
        scene.Play(5);
        Assert.Equal(5u, state.strikes);
        Assert.True(scene.ui.gameOverScreen.activeSelf);
        // After the game ends, the last guest stays where it was for the next second.
        var guest = Guests().Last().transform.position;
        scene.Play(1);
        Assert.Equal(guest, Guests().Last().transform.position);
    }

    [Fact]
    public void VolumesSetTheMixerAndReadBackAndEffectsPlayByName()
    {
        scene.Play(Scene.FrameTime);
        var mixer = scene.sound.mixer;
        // A master volume of 0.5 is stored as -20 under "Master_Vol"; a sound effect is found
        // through Config.soundEffects and played on the second AudioSource.
        scene.sound.SetMasterVolume(0.5f);
        scene.sound.SetMusicVolume(0.25f);
        scene.sound.SetSFXVolume(1);
        mixer.GetFloat("Master_Vol", out var master);
        Assert.Equal(-20f, master);
        SoundController.instance.PlayOneShot("wrong");
        Assert.Equal(scene.sound.audio[Config.soundEffects["wrong"]], scene.sound.GetComponents<AudioSource>()[1].playedClip);

        // A new scene given the same mixer reads all three volumes back from it on its first
        // frame.
        scene = Scene.Load();
        scene.sound.mixer = mixer;
        scene.Play(Scene.FrameTime);
        Assert.Equal((0.5f, 0.25f, 1f), (scene.sound.masterVolume, scene.sound.musicVolume, scene.sound.sfxVolume));
    }

    [Fact]
    public void SeatsAreAssignedInOrderAndFreed()
    {
        scene.Play(Scene.FrameTime);
        var seats = scene.seats;
        // Seats are handed out in order 0 to 3 and -1 once all four are taken; AssignSeatPosition
        // takes chair 1 and gives its position.
        Assert.Equal(0, seats.AssignSeat());
        Assert.Equal(seats.chairs[1].transform.position, seats.AssignSeatPosition());
        Assert.Equal(new[] { 2, 3, -1 }, new[] { seats.AssignSeat(), seats.AssignSeat(), seats.AssignSeat() });
        // Freeing -1 is accepted; freeing seat 1 makes it the next one assigned.
        seats.UnAssignSeat(-1);
        seats.UnAssignSeat(1);
        Assert.Equal(1, seats.AssignSeat());
    }

    [Fact]
    public void AClickOnAnyColliderSendsGoToPointsAgentThere()
    {
        // A bare walker with its own agent and marker, apart from the host.
        var walker = new GameObject("Walker");
        var goTo = walker.AddComponent<GoToPoint>();
        goTo.navmesh = walker.AddComponent<NavMeshAgent>();
        goTo.marker = new GameObject("Walker's marker");
        scene.Play(Scene.FrameTime);
        // One click moves both markers, the walker's at height 2 and the host's at 0; after five
        // seconds the walker stands at its marker.
        scene.Click(12, -10);
        Assert.Equal(new Vector3(12, 2, -10), goTo.marker.transform.position);
        Assert.Equal(new Vector3(12, 0, -10), scene.host.marker.transform.position);
        scene.Play(5);
        Assert.Equal(new Vector3(12, 2, -10), walker.transform.position);
    }

    [Fact]
    public void RandomModsPicksDistinctUnlockedCategories()
    {
        scene.Play(Scene.FrameTime);
        // With Chance3Mod at 1, a guest gets three distinct categories when eight are unlocked,
        // only two or one when fewer are, all drawn from the unlocked presets; RandomMods(true)
        // gives one mod fewer.
        state.Chance3Mod = 1;
        foreach (var (unlocked, count) in new[] { (8, 3), (2, 2), (1, 1) })
        {
            state.noGreetings = unlocked;
            var mods = state.RandomMods(false);
            Assert.Equal(count, mods.Select(m => m.mod_category).Distinct().Count());
            Assert.Subset(state.featurePresetInfo.Take(unlocked).ToHashSet(), mods.ToHashSet());
            Assert.Equal(count - 1, state.RandomMods(true).Count);
        }
        // With both chances at zero a guest carries one mod.
        state.Chance3Mod = 0;
        state.Chance2Mod = 0;
        Assert.Single(state.RandomMods(false));
    }

    [Fact]
    public void TheGreetingMenuEnablesOnlyANewGreetingAndBlanksSpareButtons()
    {
        scene.Play(Scene.FrameTime);
        var stale = false;
        state.greetingMenuButtons[7].onClick.AddListener(() => stale = true);
        var greets = state.featurePresetInfo.Take(3).ToList();
        // Given greets[2] as the new greeting, only slot 2 is enabled and slot 3 is blanked.
        state.CreateGreetingMenu(null, greets, greets[2]);
        Assert.Equal(new[] { false, false, true, false }, state.greetingMenuButtons.Take(4).Select(b => b.interactable));
        Assert.Equal(greets.Select(g => g.greeting).Append(""), state.greetingMenuText.Take(4).Select(t => t.text));
        // The listener added before the menu was built no longer runs, so building the menu clears
        // old listeners.
        state.greetingMenuButtons[7].onClick.Invoke();
        Assert.False(stale);
        // With no new greeting, all three greeting buttons are enabled.
        state.CreateGreetingMenu(null, greets, null);
        Assert.All(state.greetingMenuButtons.Take(3), b => Assert.True(b.interactable));
    }

    [Fact]
    public void UnlockingFollowsTheCountdownListAndStopsAtTheLastCategory()
    {
        scene.Play(Scene.FrameTime);
        var countdowns = new List<int>();
        for (int i = 0; i < 9; i++)
        {
            // The countdown is forced to zero each time; seven unlocks take the count from one to
            // eight categories, after which the countdown stays at zero.
            state.greetingsTillNew = 0;
            state.BeginNewGreeting(new GameObject().AddComponent<Guest>());
            countdowns.Add(state.greetingsTillNew);
        }
        Assert.Equal(new[] { 3, 4, 4, 4, 4, 4, 4, 0, 0 }, countdowns);
        Assert.Equal(8, state.noGreetings);
    }

    [Fact]
    public void ListShuffleLeavesItsInputUnchanged()
    {
        var list = Enumerable.Range(0, 20).ToList();
        // The shuffle returns a new list with the same twenty numbers and leaves the input in its
        // order.
        var shuffled = state.ListShuffle(list);
        Assert.Equal(Enumerable.Range(0, 20), list);
        Assert.Equal(list, shuffled.OrderBy(i => i));
    }
}
