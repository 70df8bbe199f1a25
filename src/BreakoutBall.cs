/*
 * Handles the ball's collisions: hitting a tilemap clears the struck cell and reports its row,
 * hitting a StoneBlocker cracks it, and anything else plays the paddle sound.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using Unity.VisualScripting;

public class BreakoutBall : MonoBehaviour
{
    public Tilemap breakableTilemap;

    void OnCollisionEnter2D(Collision2D collision)
    {
        Tilemap tilemap = collision.collider.GetComponent<Tilemap>();

        if (tilemap != null)
        {
            Vector2 point = collision.contacts[0].point;
            Vector2 normal = collision.contacts[0].normal;

            // Offsetting the contact point 0.01 units against the normal moves it off the tile
            // boundary before it is converted to a cell.
            Vector2 inside = point - normal * 0.01f;

            Vector3Int cellPos = breakableTilemap.WorldToCell(inside);

            AudioManager.Singleton.Play("BreakoutLevel0");
            breakableTilemap.SetTile(cellPos, null);

            // The cell's y is passed as the layer; BreakoutGame only reacts to rows 1 and 2.
            GetComponentInParent<BreakoutGame>().CommunicateLayerHasBeenHit(cellPos.y);
        }
        else if(collision.collider.GetComponent<StoneBlocker>() != null)
        {
            collision.collider.GetComponent<StoneBlocker>().HitBlock();
            GetComponentInParent<BreakoutGame>().IncrementStoneCrack();
            AudioManager.Singleton.Play("BreakoutLevel0");
        }
        else
        {
            AudioManager.Singleton.Play("BreakoutPaddle");
        }
    }
}
