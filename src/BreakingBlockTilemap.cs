/*
 * Crumbles breakable tiles over time. TriggerBreakBlock starts a 0.45-second countdown for a cell
 * holding breakingBlockTile, and Update moves each counting cell through the crack and crumble
 * tiles before clearing it, playing a crumble sound on each change.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using System.Collections.Generic;

public class BreakingBlockTilemap : MonoBehaviour
{
    public Tile breakingBlockTile;
    public Tile breakingBlockTileCrack;
    public Tile breakingBlockTileCrumble;

    Tilemap tilemap;

    Dictionary<Vector2Int, float> currentBlocks = new Dictionary<Vector2Int, float>();
    float breakTime = 0.45f;

    void Awake()
    {
        tilemap = GetComponent<Tilemap>();
    }

    public void TriggerBreakBlock(Vector2Int cellPos)
    {
        // A cell that is already counting keeps its timer, so repeated triggers cannot restart it.
        if (currentBlocks.ContainsKey(cellPos))
        {
            return;
        }

        if (tilemap.GetTile((Vector3Int)cellPos) == breakingBlockTile)
            currentBlocks[cellPos] = breakTime;
    }

    void Update()
    {
        if (currentBlocks.Count == 0)
            return;

        // Keys are copied because the loop writes back to currentBlocks, which would invalidate a
        // live enumeration of its keys.
        List<Vector2Int> keys = new List<Vector2Int>(currentBlocks.Keys);
        List<Vector2Int> toRemove = new List<Vector2Int>();

        AudioManager audioManager = AudioManager.Singleton;

        foreach (var pos in keys)
        {
            float timeLeft = currentBlocks[pos];
            timeLeft -= Time.deltaTime;
            // Progress uses the already-decremented time: after 0.2 seconds, timeLeft 0.25 gives
            // progress of about 0.44, the crack stage; past 0.66 the tile crumbles.
            float progress = 1f - (timeLeft / breakTime);

            Vector3Int cell = new Vector3Int(pos.x, pos.y, 0);

            if (progress > 0.66f)
            {
                // The sound plays only when the stage changes, not every frame.
                if (tilemap.GetTile(cell) != breakingBlockTileCrumble)
                {
                    audioManager.Play("Gameboy_RockCrumble");
                }

                tilemap.SetTile(cell, breakingBlockTileCrumble);
            }
            else if (progress > 0.33f)
            {
                if (tilemap.GetTile(cell) != breakingBlockTileCrack)
                {
                    audioManager.Play("Gameboy_RockCrumble");
                }

                tilemap.SetTile(cell, breakingBlockTileCrack);
            }

            if (timeLeft <= 0f)
            {
                audioManager.Play("Gameboy_RockCrumble");
                tilemap.SetTile(cell, null);
                toRemove.Add(pos);
            }
            else
            {
                currentBlocks[pos] = timeLeft;
            }
        }

        // Removal waits until after the loop for the same enumeration reason.
        foreach (var r in toRemove)
        {
            currentBlocks.Remove(r);
        }
    }
}
