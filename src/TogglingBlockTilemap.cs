using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// Tiles that flip between solid and inactive; active tiles live on this tilemap and inactive ones
/// on inactiveTilemap.
/// </summary>
public class TogglingBlockTilemap : MonoBehaviour
{
    public Tile activeTile;
    public Tile inactiveTile;
    public bool togglesOnTimer = true;
    public float timeBetweenToggles = 2f;
    private float timeBetweenTogglesTracked;

    public Dictionary<Vector2Int, bool> tileToggleStates = new Dictionary<Vector2Int, bool>();

    public Tilemap inactiveTilemap;
    Tilemap tilemap;
    private void Awake()
    {
        tilemap = GetComponent<Tilemap>();

        // Initialize the tile states by iterating through the tilemap
        BoundsInt bounds = tilemap.cellBounds;
        // Only tiles matching activeTile or inactiveTile get tracked; all other tiles are never
        // toggled.
        for (int x = bounds.xMin; x < bounds.xMax; x++)
        {
            for (int y = bounds.yMin; y < bounds.yMax; y++)
            {
                Vector3Int cellPosition = new Vector3Int(x, y, 0);
                TileBase tile = tilemap.GetTile(cellPosition);

                if (tile == activeTile)
                {
                    tileToggleStates[new Vector2Int(x, y)] = true;
                }
                else if (tile == inactiveTile)
                {
                    tileToggleStates[new Vector2Int(x, y)] = false;
                }
            }
        }
    }

    public void TriggerToggle()
    {
        ToggleBlocks(false);
    }

    /// <summary>
    /// The first flip happens silently, so every block begins in the opposite state to how it was
    /// painted.
    /// </summary>
    private void Start()
    {
        ToggleBlocks(false);
    }
    private void Update()
    {
        if (!togglesOnTimer)
        {
            return;
        }
        timeBetweenTogglesTracked += Time.deltaTime;

        if (timeBetweenTogglesTracked >= timeBetweenToggles)
        {
            ToggleBlocks();
            // The timer resets to 0 rather than subtracting the interval, so any overshoot on a
            // slow frame is dropped.
            timeBetweenTogglesTracked = 0f;
        }
    }

    /// <summary>
    /// Check if a world position matches a toggling block
    /// </summary>
    /// <param name="inset">The value to inset the tile by, so blocks close to each other can be detected.</param>
    public bool IsTogglingBlockAtWorldPos(Vector3 worldPos, float inset = 0.15f)
    {
        Vector3Int cell = tilemap.WorldToCell(worldPos);
        Vector2Int key = new Vector2Int(cell.x, cell.y);

        // Check if the tile is in the dictionary and currently active
        if (tileToggleStates.ContainsKey(key) && tileToggleStates[key]) // Active tile
        {
            // Calculate tile's bounding box in world space
            Vector3 tileCenter = tilemap.GetCellCenterWorld(cell);
            Vector3 cellSize = tilemap.cellSize;

            // With a cell size of 1 and an inset of 0.15, the hit box is 0.7 wide, leaving 0.15 of
            // slack on each side.
            float halfWidth = (cellSize.x * 0.5f) - inset;
            float halfHeight = (cellSize.y * 0.5f) - inset;

            Rect tileBounds = new Rect(
                tileCenter.x - halfWidth,
                tileCenter.y - halfHeight,
                halfWidth * 2f,
                halfHeight * 2f
            );

            // Check if the world position is within the tile bounds
            if (tileBounds.Contains(new Vector2(worldPos.x, worldPos.y)))
            {
                return true;
            }
        }
        return false;
    }

    private void ToggleBlocks(bool playSound = true)
    {
        // Toggle each tile's state based on our manually tracked info
        foreach (Vector2Int pos in new List<Vector2Int>(tileToggleStates.Keys))
        {
            // Flip the state
            bool newState = !tileToggleStates[pos];
            tileToggleStates[pos] = newState; 
            Vector3Int cellPos = new Vector3Int(pos.x, pos.y, 0);

            // Simpler to just always set the correct tile
            
            if (newState) // We want an active tile
            {
                tilemap.SetTile(cellPos, activeTile);
                inactiveTilemap.SetTile(cellPos, null);
            }
            else // We want an inactive tile
            {
                tilemap.SetTile(cellPos, null);
                inactiveTilemap.SetTile(cellPos, inactiveTile);
            }
        }
        if (playSound)
        {
            AudioManager.Singleton.Play("Gameboy_ToggleBlock");
        }
    }
}
