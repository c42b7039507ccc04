// Stand-in for the game's EnvMan, FejdStartup and TextInput: day and night, the start screen and the text box, all at rest.
using UnityEngine;

public class EnvMan : MonoBehaviour
{
    public static bool IsDay()
    {
        return true;
    }

    public static bool IsNight()
    {
        return false;
    }
}

public class FejdStartup : MonoBehaviour
{
    // Stays null: there is no start screen.
    public static FejdStartup instance;
}

public class TextInput : MonoBehaviour
{
    public static bool IsVisible()
    {
        return false;
    }
}
