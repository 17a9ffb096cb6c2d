/*
 * Shows the game-over screen and stops game time by setting timeScale to zero.
 */
using UnityEngine;

public class UIController : MonoBehaviour
{
    public GameObject gameOverScreen;

    public void GameOver()
    {
        gameOverScreen.SetActive(true);
        Time.timeScale = 0;
    }
}
