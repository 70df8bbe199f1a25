/*
 * Collects the star when the player enters or stays in its trigger: a CollectKey on it handles the
 * pickup, otherwise a star sound plays, and then Gameboy completes the level.
 */
using UnityEngine;

public class GameboyStar : MonoBehaviour
{
    private bool destroyed;

    public void OnTriggerEnter2D(Collider2D collision)
    {
        AttemptCollect(collision);
    }

    public void OnTriggerStay2D(Collider2D collision)
    {
        AttemptCollect(collision);
    }

    public void AttemptCollect(Collider2D col)
    {
        // Destroy is deferred, so this flag stops a second collect before the star is removed.
        if(destroyed)
        {
            return;
        }

        if(col.GetComponent<GameboyPlayer>() == null)
        {
            return;
        }

        CollectKey collectKey = GetComponent<CollectKey>();

        if (collectKey != null)
        {
            collectKey.Collect();
        }
        else
        {
            AudioManager.Singleton.Play("Gameboy_Star", new Vector3(), 1f, 1f);
        }

        FindFirstObjectByType<Gameboy>().CompleteLevel();
        destroyed = true;
        Destroy(gameObject);
    }
}
