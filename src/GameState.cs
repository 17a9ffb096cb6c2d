/*
 * Runs the greeting game. Start pairs each of the eight mod sprite categories with a greeting and
 * shuffles the pairs, and the first noGreetings pairs are the greetings unlocked so far. When the
 * player reaches a guest, BeginNewGreeting dresses the guest with random sprites and mods drawn
 * from the unlocked pairs, then fills the portrait and the greeting buttons. A button click calls
 * GreetingSelected, which adds to the score or the strikes and sends the guest to a seat or an
 * exit. Successes and attempts also feed a sliding-window performance score, and reaching
 * strikesTillGameOver ends the game.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GameState : MonoBehaviour
{
    public Text scoreText;
    public Text strikeText;
    public List<string> greetings;
    public List<string> failureMessages;
    public Text successIndicator;
    public float successIndicatorTime = 2f;
    public GameObject newIndicator;
    
    public GameObject characterSpawnLocation;

    public List<Button> greetingMenuButtons;
    public List<Text> greetingMenuText;
    /// <summary>
    /// Greetings required before each unlock, used in order; once the index reaches the end, the
    /// last value is reused for every later unlock.
    /// </summary>
    public List<int> greetingsTillNewList;

    [HideInInspector]
    public Guest currentCharacter;
    public List<FeatureInfo> featurePresetInfo;
    public uint strikesTillGameOver = 5;
    [HideInInspector]
    public int noGreetings = 1;
    [HideInInspector]
    public int greetingsAttempted = 0;
    [HideInInspector]
    public int greetingsTillNew;
    private int greetingsTillNew_idx = 0;

    [HideInInspector]
    public uint score = 0;
    [HideInInspector]
    public uint strikes = 0;

    // Sprites
    public List<Sprite> Sprite00Body;
    public List<Sprite> Sprite01Suit;
    public List<Sprite> Sprite02Eyes;
    public List<Sprite> Sprite03Hair;
    public GameObject Portrait;
    public Image Body;
    public Image Suit;
    public Image Eyes;
    public Image Hair;
    public List<Image> Mods;

    public List<Sprite> SpriteMods1;
    public List<Sprite> SpriteMods2;
    public List<Sprite> SpriteMods3;
    public List<Sprite> SpriteMods4;
    public List<Sprite> SpriteMods5;
    public List<Sprite> SpriteMods6;
    public List<Sprite> SpriteMods7;
    public List<Sprite> SpriteMods8;

    private CharacterSpawner characterSpawner;
    private SpawnTest spawnTester;

    public float greetTime = 5f;
    public float leaveTime = 10f;

    public float Chance3Mod = 0.3f;
    public float Chance2Mod = 0.5f;

    [HideInInspector]
    public List<int> greetedMods = new List<int>();

    //Performance
    public AnimationCurve successRateRequiredByAttempts;
    public float performancePeriod = 20f;
    public int noAttemptedInPeriod = 0;
    public int noSuccessInPeriod = 0;
    /// <summary>
    /// Scales the recent success rate against the rate the curve requires for that many attempts,
    /// clamped at zero. Example: 3 successes in 4 attempts with a required 0.5 gives (0.75 - 0.5) /
    /// (1 - 0.5) = 0.5. With no attempts the rate counts as 1.
    /// </summary>
    public float PerformanceScore()
    {
        var succ_rate =
            noAttemptedInPeriod == 0 ? 1f: ((float)noSuccessInPeriod/noAttemptedInPeriod);
        var req_rate = successRateRequiredByAttempts.Evaluate(noAttemptedInPeriod);
        return System.Math.Max(0, (succ_rate - req_rate) / (1f - req_rate));
    }

    /// <summary>
    /// Counts a failed attempt and schedules its removal by method name performancePeriod seconds
    /// later, so the counters only cover that recent window.
    /// </summary>
    public void AddFailInPerformance()
    {
        noAttemptedInPeriod += 1;
        Invoke("RemoveFailInPerformance", performancePeriod);
    }
    public void RemoveFailInPerformance()
    {
        noAttemptedInPeriod -= 1;
    }
    /// <summary>
    /// A success counts toward both counters, and the scheduled removal takes it out of both.
    /// </summary>
    public void AddSuccessInPerformance()
    {
        noSuccessInPeriod += 1;
        noAttemptedInPeriod += 1;
        Invoke("RemoveSuccessInPerformance", performancePeriod);
    }
    public void RemoveSuccessInPerformance()
    {
        noSuccessInPeriod -= 1;
        noAttemptedInPeriod -= 1;
    }

    /// <summary>
    /// Fisher–Yates shuffle on a copy, so the caller's list is left as is; integer Random.Range
    /// excludes its upper bound, so each slot swaps with itself or a later slot.
    /// </summary>
    public List<T> ListShuffle<T>(List<T> list)
    {
        List<T> copy = new List<T>(list);
        for (int idx = 0; idx < copy.Count; idx++)
        {
            var temp = copy[idx];
            var rand_idx = Random.Range(idx, list.Count);
            copy[idx] = copy[rand_idx];
            copy[rand_idx] = temp;
        }
        
        return copy;
    }

    /// <summary>
    /// The index in this list is the category number stored in FeatureInfo.mod_category; a new list
    /// is built on every call.
    /// </summary>
    public List<List<Sprite>> SpriteModsByCategories()
    {
        List<List<Sprite>> lists = new List<List<Sprite>>();
        lists.Add(SpriteMods1);
        lists.Add(SpriteMods2);
        lists.Add(SpriteMods3);
        lists.Add(SpriteMods4);
        lists.Add(SpriteMods5);
        lists.Add(SpriteMods6);
        lists.Add(SpriteMods7);
        lists.Add(SpriteMods8);
        return lists;
    }

    /// <summary>
    /// After Start, featurePresetInfo holds one entry per mod category, so this is the number of
    /// greetings that can ever be unlocked.
    /// </summary>
    public int TotalNoMods()
    {
        return featurePresetInfo.Count;
    }



    void updateScores()
    {
        scoreText.text = $"Score: {score}";
        strikeText.text = $"Strikes: {strikes}";
    }
    private void Awake()
    {
        spawnTester = FindObjectOfType<SpawnTest>();
        characterSpawner = FindObjectOfType<CharacterSpawner>();
    }

    public List<Sprite> ModUISprites;
    public List<Image> ModUIImages;
    

    void Start()
    {

        // ModUIImages needs at least as many entries as ModUISprites, since each shuffled sprite
        // goes to the image at the same index.
        var shuffledModUI = ListShuffle(ModUISprites);
        for (int i = 0; i < shuffledModUI.Count; i++)
        {
            ModUIImages[i].sprite = shuffledModUI[i];
        }

        updateScores();

        //Randomise Greetings List
        var greetings_shuffled = new List<string>(greetings);

        // One greeting per mod category, drawn without repeats while the copied list lasts; with
        // fewer greetings than categories, later categories reuse random greetings, so two entries
        // can share a text.
        featurePresetInfo = new List<FeatureInfo>();
        //Get a nessary amounts of greeting
        for (int i = 0; i < SpriteModsByCategories().Count; i++)
        {
            List<Sprite> mod = SpriteModsByCategories()[i];

            string greet;
            if (greetings_shuffled.Any())
            {
                var idx = Random.Range(0, greetings_shuffled.Count);
                greet = greetings_shuffled[idx];
                greetings_shuffled.RemoveAt(idx);
            }
            else
            {
                // This shouldn't really happen, but if it does just add one
                greet = greetings[Random.Range(0, greetings.Count)];
            }

            FeatureInfo f = new FeatureInfo();
            f.greeting = greet;
            f.mod_category = i;
            featurePresetInfo.Add(f);
        }

        // Shuffling the pairs makes the unlock order random, since unlocking only widens the range
        // taken from the front of this list.
        featurePresetInfo = ListShuffle(featurePresetInfo);
        // greetingsTillNewList must hold at least one value.
        greetingsTillNew = greetingsTillNewList[greetingsTillNew_idx];

        Portrait.SetActive(false);
    }

    /// <summary>
    /// The unlocked entries; GetRange stays in bounds because BeginNewGreeting never raises
    /// noGreetings past TotalNoMods.
    /// </summary>
    List<FeatureInfo> CurrentFeatureInfos()
    {
        return featurePresetInfo.GetRange(0, noGreetings);
    }

    /// <summary>
    /// Called from Guest.OnDestroy for a guest that was never greeted, costing a strike and a
    /// failed attempt.
    /// </summary>
    public void GuestLeftWithoutGreet()
    {
        strikes++;
        AddFailInPerformance();
        updateScores();
    }

    /// <summary>
    /// Hides the portrait and the new-greeting marker and disables every greeting button, so no
    /// click can reach a guest that is no longer current.
    /// </summary>
    public void EndGreeting()
    {
        Portrait.SetActive(false);
        CleanupNewIndicator();
        currentCharacter = null;
        for(var i = 0; i < greetingMenuButtons.Count; i++)
            greetingMenuButtons[i].interactable = false;
    }

    public void GreetingSelected(Guest guest, FeatureInfo greeting)
    {
        // Recorded before the correctness check, so a wrong pick still marks the category as
        // tried.
        greetedMods.Add(greeting.mod_category);
        greetedMods = greetedMods.Distinct().ToList();
        Debug.Log(greeting);
        guest.greeted = true;
        
        // The guest's modsInfo and the menu entries both come from featurePresetInfo, so a correct
        // pick matches one of the entries the guest was dressed with.
        bool success = currentCharacter.modsInfo.Any(x => x == greeting);
        if (success)
        {
            Debug.Log("correct");
            // Do good stuff
            score++;
            AddSuccessInPerformance();
            updateScores();
            
            // targetGuest is the guest last set by Guest.OnTriggerEnter, the one this menu was
            // built for.
            SeatAllocator.instance.targetGuest.GreetedCorrectly();
        } else {
            Debug.Log("bad");
            strikes++;
            AddFailInPerformance();
            updateScores();
            
            SeatAllocator.instance.targetGuest.GreetedIncorrectly();
        }
        IndicateSuccess(success, greeting.greeting);
        
        greetingsAttempted += 1;
        // Right or wrong, every greeting brings the next unlock one step closer.
        greetingsTillNew -= 1;


        // guest.greeted is already set above, so once every guest under the spawn parent is
        // greeted, the spawner's pending Invoke calls are cancelled and SpawnAndReset runs at
        // once.
        Guest[] guests = spawnTester.spawnParent.GetComponentsInChildren<Guest>();
        if (!guests.Any( x => !x.greeted)){
            characterSpawner.CancelInvoke();
            characterSpawner.SpawnAndReset();
        }
        
        EndGreeting();
    }
    /// <summary>
    /// On failure a random failureMessages entry is shown instead of the greeting; each call
    /// schedules its own hide after successIndicatorTime seconds.
    /// </summary>
    public void IndicateSuccess(bool success, string greetingChosen)
    {
        successIndicator.text = success ? greetingChosen : failureMessages[Random.Range(0, failureMessages.Count)];
        successIndicator.gameObject.SetActive(true);
        Invoke("CleanupSuccessIndicator", successIndicatorTime);
    }
    
    void CleanupSuccessIndicator()
    {
        successIndicator.gameObject.SetActive(false);
    }

    public void BeginNewGreeting(Guest guest)
    {
        // Only a guest's first meeting builds its look and mods; later meetings redraw the
        // portrait and menu from what the guest already holds.
        if (!guest.seen)
        {
            guest.seen = true;
            // Example with greetingsTillNewList [3, 5]: the count starts at 3, three greetings
            // bring it to 0, and the next unseen guest unlocks the second greeting and resets the
            // count to 5.
            bool newGreeting = greetingsTillNew == 0 && noGreetings != TotalNoMods();    
            if (newGreeting)
            {
                //Controlled new greeting added
                greetingsTillNew_idx++;
                noGreetings += 1;
                greetingsTillNew_idx = greetingsTillNew_idx < greetingsTillNewList.Count ? greetingsTillNew_idx : greetingsTillNewList.Count-1;
                greetingsTillNew = greetingsTillNewList[greetingsTillNew_idx];
                
                DoCharacterWithNewGreeting(guest);

            }
            else
            {
                guest.Body = Sprite00Body[Random.Range(0, Sprite00Body.Count)];
                guest.Suit = Sprite01Suit[Random.Range(0, Sprite01Suit.Count)];
                guest.Eyes = Sprite02Eyes[Random.Range(0, Sprite02Eyes.Count)];
                guest.Hair = Sprite03Hair[Random.Range(0, Sprite03Hair.Count)];
                guest.modsInfo = RandomMods(false);
                // One sprite per mod, picked at random from that mod's category list, so
                // modsSprites lines up index for index with modsInfo.
                guest.modsSprites = guest.modsInfo.Select(mod => {
                var sprites = SpriteModsByCategories()[mod.mod_category];
                return sprites[Random.Range(0, sprites.Count)];
                    }).ToList();
                DoCharacter(guest);
            }
        }
        else
        {
            DoCharacter(guest);
        }
    }

    public void CleanupGreetingMenu()
    {
        for(var i = 0; i < greetingMenuButtons.Count; i++)
            greetingMenuButtons[i].interactable = false;
    }

    /// <summary>
    /// Distinct drops repeated entries before the buttons are filled; greetingMenuButtons and
    /// greetingMenuText need at least as many items as the deduplicated list.
    /// </summary>
    public void CreateGreetingMenu(Guest guest, List<FeatureInfo> some_greets, FeatureInfo new_greet)
    {
        some_greets = some_greets.Distinct().ToList();
        
        CleanupGreetingMenu();
        
        for (int i = 0; i < some_greets.Count; i++)
        {
            var button = greetingMenuButtons[i];
            var this_greet = some_greets[i];
            // The interactable check below compares greeting text, so every entry sharing the new
            // greeting's text stays enabled.
            greetingMenuText[i].text = this_greet.greeting;
            // Clearing listeners first stops a button from also firing a previous guest's handler;
            // this_greet is a fresh variable on each pass, so each lambda keeps its own greeting.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => GreetingSelected(guest, this_greet));
            // If there is a new greeting make sure the greets menu only show the new greet and the old greets
            // This is to prevent the new greet to differentiated from the correct greeting just based on if the button is interactable
            button.interactable = new_greet == null || greetingMenuText[i].text == new_greet.greeting;
        }
        
        // Buttons past the last greeting are blanked and disabled.
        for (int i = some_greets.Count; i < greetingMenuButtons.Count; i++)
        {
            var button = greetingMenuButtons[i];
            greetingMenuText[i].text = "";
            button.onClick.RemoveAllListeners();
            button.interactable = false;
        }
    }

    public List<FeatureInfo> RandomMods(bool has_new)
    {
        int no_mods;
        // With the defaults Chance3Mod 0.3 and Chance2Mod 0.5, a roll below 0.2 gives one mod,
        // below 0.7 two, and otherwise three.
        var rand = Random.Range(0f, 1f);
        if (rand < 1f - Chance3Mod - Chance2Mod) no_mods = 1;
        else if (rand < 1f - Chance3Mod) no_mods = 2;
        else no_mods = 3;
        
        // Capped by the unlocked count, so the loop below always has enough distinct categories to
        // draw from.
        no_mods = Mathf.Min(noGreetings, no_mods);
        
        List<FeatureInfo> feature_infos = new List<FeatureInfo>();
        // With has_new, one slot is left for the new greeting that the caller appends, and the
        // random picks skip its category, the last one unlocked.
        for (int i = has_new ? 1 : 0; i < no_mods; i++)
        {
            FeatureInfo mod;
            // Redraws until the category is unused; each preset has its own category from Start,
            // so the picks are distinct entries. Example: noGreetings 2, has_new and two mods
            // gives one pick from index 0, plus the new entry the caller appends.
            do
            {
                mod = featurePresetInfo[Random.Range(0, has_new ? noGreetings - 1 : noGreetings)];
            } while (feature_infos.Any(x => x.mod_category == mod.mod_category));

            feature_infos.Add(mod);
        }
        
        
        return feature_infos;
    }
    
    
    /// <summary>
    /// Builds a guest that always carries the just unlocked greeting, the last entry of
    /// CurrentFeatureInfos, plus up to two older ones. It then shows the portrait, a menu where
    /// only that greeting is enabled, and the new-greeting marker.
    /// </summary>
    public void DoCharacterWithNewGreeting(Guest guest)
    {
        //Create a character specifricially so that they have the new greeting.
        guest.Body = Sprite00Body[Random.Range(0, Sprite00Body.Count)];
        guest.Suit = Sprite01Suit[Random.Range(0, Sprite01Suit.Count)];
        guest.Eyes = Sprite02Eyes[Random.Range(0, Sprite02Eyes.Count)];
        guest.Hair = Sprite03Hair[Random.Range(0, Sprite03Hair.Count)];
        guest.modsInfo = RandomMods(true);

        FeatureInfo newGreeting = CurrentFeatureInfos().Last();
        guest.modsInfo.Add(newGreeting);

        guest.modsSprites = guest.modsInfo.Select(mod => {
            var sprites = SpriteModsByCategories()[mod.mod_category];
            return sprites[Random.Range(0, sprites.Count)];
        }).ToList();
        
        CreateGreetingMenu(guest, CurrentFeatureInfos(), newGreeting);
        CreatePortrait(guest);
        setNewIndicator();
    }

    /// <summary>
    /// Finds the first unlocked greeting whose category is not in greetedMods and makes it the only
    /// enabled button; when every greeting has been tried, the result is null and all buttons stay
    /// enabled.
    /// </summary>
    public void DoCharacter(Guest guest)
    {
        CreatePortrait(guest);
        FeatureInfo newGreeting = CurrentFeatureInfos().Find(info => {
            return !greetedMods.Any(x => x == info.mod_category);
         });
        CreateGreetingMenu(guest, CurrentFeatureInfos(), newGreeting);
    }
    
    void setNewIndicator()
    {
        newIndicator.SetActive(true);
    }

    void CleanupNewIndicator()
    {
        newIndicator.SetActive(false);
    }

    /// <summary>
    /// Shows every mod image, hides those past the guest's mod count, then sets sprites in order,
    /// so Mods needs as many entries as a guest can have mods, at most three. Setting
    /// currentCharacter makes Guest.Update move the portrait with this guest.
    /// </summary>
    public void CreatePortrait(Guest guest)
    {
        Portrait.SetActive(true);
        Body.sprite = guest.Body;
        Suit.sprite = guest.Suit;
        Eyes.sprite = guest.Eyes;
        Hair.sprite = guest.Hair;
        foreach (var m in Mods)
        {
            m.gameObject.SetActive(true);
        }

        for (int i = guest.modsInfo.Count; i < Mods.Count; i++)
        {
            Mods[i].gameObject.SetActive(false);
        }
        
        for (int i = 0; i < guest.modsInfo.Count; i++)
        {
            Mods[i].sprite = guest.modsSprites[i];
        }

        currentCharacter = guest;
    }

    /// <summary>
    /// Once strikes reach strikesTillGameOver, GameOver is called again on every frame.
    /// </summary>
    private void Update()
    {
        Debug.Log(
            $"{PerformanceScore()}, ({noSuccessInPeriod}/{noAttemptedInPeriod}) : {(PerformanceScore() > 0 ? "okay" : "fail")}");
        if (strikes >= strikesTillGameOver)
        {
            FindObjectOfType<UIController>().GameOver();
        }
    }
}
