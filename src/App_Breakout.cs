/*
 * Gives each enable of this app a fresh breakout game by instantiating the prefab as a child, and
 * destroys that copy on disable.
 */
using UnityEngine;

public class App_Breakout : MonoBehaviour
{
    public GameObject breakoutPrefab;
    public GameObject activeBreakoutGame;

    public void OnEnable()
    {
        activeBreakoutGame = Instantiate(breakoutPrefab, transform);
    }

    public void OnDisable()
    {
        if(activeBreakoutGame != null)
        {
            Destroy(activeBreakoutGame);
        }
    }
}
