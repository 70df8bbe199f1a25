/*
 * Makes this object chase the player once the player enters its trigger, settling beside the
 * player at an offset whose X side mirrors with the player's facing.
 */
using UnityEngine;

public class Hammer : MonoBehaviour
{
    public float moveSpeed;
    public bool attached;
    GameboyPlayer target;
    public float playerOffsetY;
    public float playerOffsetX;

    public void OnTriggerEnter2D(Collider2D collision)
    {

        if(collision.GetComponent<GameboyPlayer>() == null)
        {

            return;

        }

        attached = true;

    }

    private void FixedUpdate()
    {
     
        // The player is looked up again on every physics step, and Update uses the latest result.
        target = GameObject.FindFirstObjectByType<GameboyPlayer>();
    
    }

    // Update is called once per frame
    void Update()
    {

        if(attached == false)
        {

            return;

        }

        float dir = -1;

        if(target.GetFlipped() == true)
        {

            dir = 1;

        }

        Vector3 flipSpecificOffset = new Vector3(dir * playerOffsetX, playerOffsetY, 0);

        // The step is moveSpeed times the remaining gap times deltaTime, so the motion eases in:
        // with moveSpeed 5 at 0.02 s per frame, each frame closes 10% of the gap.
        transform.position = Vector3.MoveTowards(transform.position, target.transform.position + flipSpecificOffset, moveSpeed * Vector3.Distance(transform.position, target.transform.position + flipSpecificOffset) * Time.deltaTime);

    }
}
