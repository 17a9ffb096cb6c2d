using System.Collections.Generic;

public static class Config
{
    // Effect names and their index into SoundController.audio.
    public static Dictionary<string, int> soundEffects = new Dictionary<string, int>
    {
        { "correct", 0 },
        { "wrong", 1 },
    };
}
