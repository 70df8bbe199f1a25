/*
 * Marks one room on the grid. It holds the room's prefab and type, and GridManager uses the hidden
 * fields to track the room's live instance and save data. In the editor, its sprite takes the map
 * colour of its room type.
 */
using UnityEngine;

public class GridCell : MonoBehaviour
{
	public GameObject roomPrefab;

	public RoomTypeEnum roomType;

	[HideInInspector]
	public bool loaded;

	[HideInInspector]
	public GameObject loadedObject;

	[HideInInspector]
	public RoomSaveData saveData;

	private void OnValidate()
	{
		SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
		if (spriteRenderer == null)
		{
			return;
		}
		GridManager gridManager = GetComponentInParent<GridManager>();
		if (gridManager != null && gridManager.roomTypes != null && gridManager.roomTypes.types != null)
		{
			// A type whose index is past the end of the types array gets a warning and the colour
			// is left alone.
			if ((int)roomType >= gridManager.roomTypes.types.Length)
			{
				Debug.LogWarning("roomType index out of bounds");
			}
			else
			{
				spriteRenderer.color = gridManager.roomTypes.types[(int)roomType].mapCenter;
			}
		}
	}
}
