/*
 * When a GameboyPlayer enters this trigger, the camera of its parent ComputerMonitor moves to this
 * room's position.
 */
using UnityEngine;

public class ComputerGameRoom : MonoBehaviour
{
    public void OnTriggerEnter2D(Collider2D collision)
    {
        if(collision.GetComponent<GameboyPlayer>())
        {
            collision.gameObject.GetComponentInParent<ComputerMonitor>().MoveCameraToRoom(transform.position);
        }
    }
}
