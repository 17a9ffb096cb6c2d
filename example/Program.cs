/*
 * Reads typed commands from standard input, one per line, and turns each into a call on the loaded
 * scene: wait plays frames, click and press feed in the host's input, and volume and sound go
 * straight to the SoundController instance. After each accepted command the screen is printed
 * again; a malformed or unknown command prints the help instead.
 */
using System;
using System.Globalization;
using UnityEngine;

// Does Unity's part: loads the scene, runs its frames and takes the player's input as typed commands.
public static class Program
{
    const string Help = "Commands: wait S | click X Z | press N (1 to 8) | volume master|music|sfx V (0 to 1) | sound NAME | quit";

    public static void Main()
    {
        var scene = Scene.Load();
        // One frame runs first, so the scripts' Awake and Start have run before the legend and the
        // screen are read.
        scene.Play(Scene.FrameTime);
        Console.WriteLine(Help);
        Console.Write(scene.Legend() + scene.Screen());
        string line;
        // The loop ends at the end of input or on a line that is just quit.
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                continue;
            if (Run(scene, words))
                Console.Write(scene.Screen());
            else
                Console.WriteLine("? " + Help);
        }
    }

    static bool Run(Scene scene, string[] words)
    {
        float a = 0, b = 0;
        // A missing word is parsed as the empty string and fails. InvariantCulture means decimals
        // take a dot, as in 0.5.
        bool Number(int i, out float value) =>
            float.TryParse(i < words.Length ? words[i] : "", NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        var sound = SoundController.instance;
        switch (words[0])
        {
            case "wait" when Number(1, out a) && a >= 0:
                scene.Play(a);
                return true;
            case "click" when Number(1, out a) && Number(2, out b):
                scene.Click(a, b);
                return true;
            // The last test turns away fractions: 2.5 fails because (int)2.5 is 2.
            case "press" when Number(1, out a) && a >= 1 && a <= 8 && a == (int)a:
                scene.Press((int)a);
                return true;
            case "volume" when words.Length == 3 && Number(2, out a) && a >= 0 && a <= 1:
                if (words[1] == "master")
                    sound.SetMasterVolume(a);
                else if (words[1] == "music")
                    sound.SetMusicVolume(a);
                else if (words[1] == "sfx")
                    sound.SetSFXVolume(a);
                else
                    return false;
                Console.WriteLine($"Volume: master {sound.masterVolume:0.00}, music {sound.musicVolume:0.00}, sfx {sound.sfxVolume:0.00}");
                return true;
            case "sound" when words.Length == 2 && Config.soundEffects.ContainsKey(words[1]):
                sound.PlayOneShot(words[1]);
                return true;
        }
        return false;
    }
}
