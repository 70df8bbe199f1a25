/*
 * Owns the room grid and moves the player between rooms. Awake keys each child GridCell by its
 * rounded local position and gives it fresh save data. Start loads the save, picks the room and
 * then tells the map and the menu. A move is started with BeginTraverseRoom, and TraverseRoom then
 * updates the arrows, the live room instance, the map and the win stars for the current
 * coordinate.
 */
using System.Collections.Generic;
using UnityEngine;

public class GridManager : MonoBehaviour
{
	public RoomTypes roomTypes;

	public Transform worldGridParent;

	/// <summary>
	/// Keyed by each cell's local position rounded to whole numbers.
	/// </summary>
	public Dictionary<Vector2Int, GridCell> gridDictionary = new Dictionary<Vector2Int, GridCell>();

	/// <summary>
	/// Coordinates whose rooms are currently instantiated, replaced by each LoadSurroundingRooms
	/// call.
	/// </summary>
	private HashSet<Vector2Int> loadedRooms = new HashSet<Vector2Int>();

	public Vector2Int currentRoomCoordinate;

	public Vector2 roomSpacing;

	public SpriteRenderer roomBackgroundColourToChange;

	public static GridManager Singleton;

	public bool loadSave;

	/// <summary>
	/// Set by BeginTraverseRoom and read by the next TraverseRoom.
	/// </summary>
	private bool loadAsCompleteIfPossible;

	public GameObject leftRoomArrow;

	public GameObject rightRoomArrow;

	private void Awake()
	{
		Singleton = this;
		bool firstCell = true;
		foreach (GridCell gridCell in transform.GetComponentsInChildren<GridCell>())
		{
			Vector3 localPosition = gridCell.transform.localPosition;
			// A cell at local (1.4, 0) and one at (0.6, 0) both round to (1, 0).
			Vector2Int key = new Vector2Int(Mathf.RoundToInt(localPosition.x), Mathf.RoundToInt(localPosition.y));
			if (!gridDictionary.ContainsKey(key))
			{
				gridDictionary[key] = gridCell;
			}
			else
			{
				// On a duplicate key the first cell keeps the key, and the lines below reset that
				// cell's save data again.
				Debug.LogWarning($"Duplicate cell at position {key}");
			}
			// Four win slots, none completed, with latestWinIndex at -1.
			gridDictionary[key].saveData = new RoomSaveData();
			gridDictionary[key].saveData.latestWinIndex = -1;
			gridDictionary[key].saveData.winsCompleted = new bool[4];
			for (int j = 0; j < gridDictionary[key].saveData.winsCompleted.Length; j++)
			{
				gridDictionary[key].saveData.winsCompleted[j] = false;
			}
			// Only the first cell found is explicitly unlocked here.
			if (firstCell)
			{
				gridDictionary[key].saveData.locked = false;
				firstCell = false;
			}
		}
	}

	public void Start()
	{
		LoadSave();
	}

	public void LoadSave()
	{
		int furthestUnlockedX = 0;
		SaveRoomArgument saveRoomArgument = SaveManager.Load(Utility.instance.savePath);
		// An empty loaded save is replaced by writing the fresh grid.
		if (saveRoomArgument.gridDictionary.Count <= 0)
		{
			SaveManager.Save(Utility.instance.savePath, gridDictionary, currentRoomCoordinate);
		}
		else
		{
			foreach (KeyValuePair<Vector2Int, RoomSaveData> item in saveRoomArgument.gridDictionary)
			{
				Vector2Int key = item.Key;
				RoomSaveData value = item.Value;
				// The save's furthest unlocked x becomes the starting room, on row 0. Each saved
				// key must match a cell here, since the dictionary indexer throws for an unknown
				// key.
				if (!value.locked && item.Key.x > furthestUnlockedX)
				{
					furthestUnlockedX = item.Key.x;
				}
				gridDictionary[key].saveData = value;
			}
		}
		currentRoomCoordinate.x = furthestUnlockedX;
		currentRoomCoordinate.y = 0;
		// The camera's previousCell, the map and the menu all get the chosen coordinate only after
		// it is set.
		Object.FindFirstObjectByType<CameraMovement>().previousCell = currentRoomCoordinate;
		GeneratedMap.Singleton.StartAfterSaveLoaded();
		GameMenuManager.Singleton.StartAfterSaveLoaded();
		print("Reloaded save");
	}

	public void EvaluateWinConditions()
	{
		if (gridDictionary[currentRoomCoordinate].loadedObject != null && gridDictionary[currentRoomCoordinate].loadedObject.GetComponentInChildren<WinConfigurations>() != null)
		{
			gridDictionary[currentRoomCoordinate].loadedObject.GetComponentInChildren<WinConfigurations>().EvaluateWinConditions();
		}
	}

	private void Update()
	{
		if (GeneratedMap.Singleton.mapOpen)
		{
			WinStars.Singleton.HideWinAnimator();
		}
		else if (!(GameMenuManager.Singleton.GetCurrentMenu() != CurrentMenu.Map && GeneratedMap.Singleton.mapOpen) && Utility.instance.DEBUG_MODE)
		{
			if (Input.GetKeyDown(KeyCode.LeftArrow))
			{
				BeginTraverseRoom(new Vector2Int(-1, 0));
			}
			if (Input.GetKeyDown(KeyCode.RightArrow))
			{
				BeginTraverseRoom(new Vector2Int(1, 0));
			}
		}
	}

	public void BeginTraverseRoom(Vector2Int direction, bool loadAsCompleteIfPossible = true)
	{
		// The coordinate moves now, before the camera's shutter starts.
		currentRoomCoordinate += direction;
		Object.FindFirstObjectByType<CameraMovement>().TriggerShutter();
		this.loadAsCompleteIfPossible = loadAsCompleteIfPossible;
	}

	public void TraverseRoom(Vector2Int direction)
	{
		// While the map is open outside the map menu, the move is refused.
		if (GameMenuManager.Singleton.GetCurrentMenu() != CurrentMenu.Map && GeneratedMap.Singleton.mapOpen)
		{
			return;
		}
		currentRoomCoordinate += direction;
		// Each arrow shows only when a cell exists on its side. At x = 0 with cells at 0, 1 and 2,
		// left hides and right shows.
		if (gridDictionary.ContainsKey(currentRoomCoordinate + new Vector2Int(-1, 0)))
		{
			leftRoomArrow.SetActive(true);
		}
		else
		{
			leftRoomArrow.SetActive(false);
		}
		if (gridDictionary.ContainsKey(currentRoomCoordinate + new Vector2Int(1, 0)))
		{
			rightRoomArrow.SetActive(true);
		}
		else
		{
			rightRoomArrow.SetActive(false);
		}
		// The room must be loaded before the background colour, pickups and win setup below read
		// from its instance.
		LoadSurroundingRooms();
		Object.FindFirstObjectByType<GeneratedMap>().SetCurrentMapNode(currentRoomCoordinate.x, currentRoomCoordinate.y);
		roomBackgroundColourToChange.color = gridDictionary[currentRoomCoordinate].loadedObject.GetComponentInChildren<RoomConfiguration>().backgroundColour;
		Pickup[] pickups = gridDictionary[currentRoomCoordinate].loadedObject.transform.GetComponentsInChildren<Pickup>();
		for (int i = 0; i < pickups.Length; i++)
		{
			// Each pickup re-sorts its sprite layer by its y position.
			pickups[i].SortSpriteLayerByY(pickups[i].GetMovingSurfaceOffset());
		}
		if (gridDictionary[currentRoomCoordinate].loadedObject.GetComponentInChildren<WinConfigurations>() == null)
		{
			WinStars.Singleton.DisableWinStars();
			return;
		}
		// The stars start in their won state only when this move asked for it and the room has at
		// least one completed win.
		bool showWinStars = false;
		if (loadAsCompleteIfPossible)
		{
			for (int j = 0; j < gridDictionary[currentRoomCoordinate].saveData.winsCompleted.Length; j++)
			{
				if (gridDictionary[currentRoomCoordinate].saveData.winsCompleted[j])
				{
					showWinStars = true;
					break;
				}
			}
			if (showWinStars)
			{
				StartCoroutine(WinStars.Singleton.DelayWinStateGeneration());
			}
		}
		// The star count passed is the number of win configurations in the room.
		WinStars.Singleton.InitWinStars(gridDictionary[currentRoomCoordinate].saveData, gridDictionary[currentRoomCoordinate].loadedObject.GetComponentInChildren<WinConfigurations>().winConditions.Length, showWinStars);
	}

	public void LoadRoom(Vector2Int key)
	{
		// A room already instantiated is destroyed first, so entering a room always gives a fresh
		// copy of its prefab.
		if (gridDictionary[key].loaded || gridDictionary[key].loadedObject != null)
		{
			Object.Destroy(gridDictionary[key].loadedObject);
		}
		gridDictionary[key].loaded = true;
		gridDictionary[key].loadedObject = Object.Instantiate(gridDictionary[key].roomPrefab);
		gridDictionary[key].loadedObject.transform.parent = worldGridParent.transform;
		// Every room is placed at the world origin under worldGridParent.
		gridDictionary[key].loadedObject.transform.position = new Vector3(0f, 0f);
	}

	private void LoadSurroundingRooms()
	{
		HashSet<Vector2Int> roomsToKeep = new HashSet<Vector2Int>();
		// Both loops run once, so only the current coordinate is kept and loaded.
		for (int i = 0; i < 1; i++)
		{
			for (int j = 0; j < 1; j++)
			{
				int x = currentRoomCoordinate.x + i;
				int y = currentRoomCoordinate.y + j;
				Vector2Int coordinate = new Vector2Int(x, y);
				if (gridDictionary.ContainsKey(coordinate))
				{
					roomsToKeep.Add(coordinate);
					LoadRoom(coordinate);
				}
			}
		}
		// Rooms loaded before but not kept are destroyed and marked unloaded.
		foreach (Vector2Int loadedRoom in loadedRooms)
		{
			if (!roomsToKeep.Contains(loadedRoom) && gridDictionary.ContainsKey(loadedRoom))
			{
				GridCell gridCell = gridDictionary[loadedRoom];
				if (gridCell.loaded && gridCell.loadedObject != null)
				{
					Object.Destroy(gridCell.loadedObject);
				}
				gridCell.loaded = false;
				gridCell.loadedObject = null;
			}
		}
		loadedRooms = roomsToKeep;
	}
}
