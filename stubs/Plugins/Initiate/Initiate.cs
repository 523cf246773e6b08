// Stand-in for the "Initiate" scene-fade asset: nothing is drawn, so the fade ends at once and
// the scene loads at the end of the frame.
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Initiate
{
    public static void Fade(string scene, Color col, float multiplier)
    {
        SceneManager.LoadScene(scene);
    }
}
