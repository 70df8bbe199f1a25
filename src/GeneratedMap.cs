/*
 * Builds one map marker per grid cell that GridManager holds, placed at its coordinate times
 * cellSpacing, and keeps them in mapCells, a dictionary that the colouring, pop-in animation and
 * pan-bound code all read. StartAfterSaveLoaded creates that dictionary, so it has to run before
 * the other public methods that read it. While the map menu is current and mapOpen is set, Update
 * drags the camera horizontally inside bounds from RecalculatePanBounds and eases it back after
 * release. The slider and the camera mirror each other both ways, and a flag stops that from
 * looping.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GeneratedMap : MonoBehaviour
{
	[Header("Pan")]
	public float panSpeed = 1f;

	/// <summary>
	/// During a drag the overshoot past a bound is scaled by this value, clamped to 0..1: 0.5
	/// halves an overshoot of 2 to 1, 0 snaps to the bound, and 1 leaves it unchanged.
	/// </summary>
	public float outOfBoundsResistance = 0.5f;

	public float returnSmoothTime = 0.15f;

	/// <summary>
	/// The slider's ends map to this fraction in from each end of the pan range, clamped to
	/// 0..0.49.
	/// </summary>
	public float sliderEdgeInset = 0.02f;

	/// <summary>
	/// Half view width used only when the main camera is missing or not orthographic.
	/// </summary>
	public float viewHalfWidth = 5f;

	public float boundsPadding;

	[Header("Layout")]
	public float cellSpacing;

	public bool mapOpen;

	public GameObject[] disableWhenMapOpen;

	public GameObject[] enableWhenMapOpen;

	public GameObject mapMarkerPrefab;

	public Transform generatedMapNodesParent;

	public Transform currentRoomWhiteBackground;

	/// <summary>
	/// Update subtracts 1 per frame, so after the map opens, mouse presses are ignored for four
	/// frames.
	/// </summary>
	private float panOnTransitionDelay = 4f;

	/// <summary>
	/// Set false whenever the map is not showing and set true only by a fresh press, so a press
	/// from before opening cannot drag.
	/// </summary>
	private bool onAllowedDrag = true;

	/// <summary>
	/// Vector3.zero serves as "no previous sample", so the first dragged frame only records the
	/// position.
	/// </summary>
	private Vector3 lastMousePosition;

	private float contentMinWorldX;

	private float contentMaxWorldX;

	/// <summary>
	/// minPanX and maxPanX bound the camera's centre X, not the content edges.
	/// </summary>
	private float minPanX;

	private float maxPanX;

	/// <summary>
	/// SmoothDamp velocity; it is zeroed whenever the camera is placed directly so stale momentum
	/// is not reused.
	/// </summary>
	private float velX;

	private Dictionary<Vector2Int, MapCell> mapCells;

	public static GeneratedMap Singleton;

	public float popInSpeed;

	public float popInDelay;

	/// <summary>
	/// True while any cell's popInTracked differs from exactly 1; Update only steps the animation
	/// while it is set.
	/// </summary>
	private bool _animateCells;

	private bool panningBlocked;

	public Slider mapSlider;

	/// <summary>
	/// Raised while code writes the slider value, so OnMapSliderChanged does not move the camera
	/// back.
	/// </summary>
	private bool _suppressSliderCallback;

	private bool dragging;

	private bool mapStateAfterTransition;

	private float panOnTransitionDelayTracked;

	public void SetMapStateAfterTransition(bool state)
	{
		mapStateAfterTransition = state;
	}

	public bool GetMapStateAfterTransition()
	{
		return mapStateAfterTransition;
	}

	public void SetPanningBlocked(bool blocked)
	{
		panningBlocked = blocked;
		// Blocking clears the drag sample and velocity, so unblocking starts without a jump.
		if (blocked)
		{
			lastMousePosition = Vector3.zero;
			velX = 0f;
		}
	}

	private void Awake()
	{
		Singleton = this;
	}

	public void StartAfterSaveLoaded()
	{
		panningBlocked = false;
		mapCells = new Dictionary<Vector2Int, MapCell>();
		if (mapSlider != null)
		{
			mapSlider.minValue = 0f;
			mapSlider.maxValue = 1f;
			mapSlider.wholeNumbers = false;
			mapSlider.onValueChanged.AddListener(OnMapSliderChanged);
		}
		foreach (KeyValuePair<Vector2Int, GridCell> cell in GridManager.Singleton.gridDictionary)
		{
			GameObject marker = Object.Instantiate(mapMarkerPrefab, generatedMapNodesParent);
			// Position is set again in UpdateMapMarkerVisual, which also passes it to the MapNode.
			marker.transform.localPosition = new Vector3(cell.Key.x * cellSpacing, cell.Key.y * cellSpacing);
			MapCell mapCell = new MapCell
			{
				go = marker,
				mapNode = marker.GetComponent<MapNode>(),
				button = marker.GetComponent<WorldUIButton>(),
				popInTracked = 0f
			};
			mapCells[cell.Key] = mapCell;
			UpdateMapMarkerVisual(cell.Key, cell.Value);
		}
		// Bounds are computed after all markers exist, then ToggleMap flips mapOpen from its
		// current value and applies it.
		RecalculatePanBounds();
		ToggleMap();
		UpdateSliderFromCamera();
	}

	private void OnMapSliderChanged(float t)
	{
		if (!_suppressSliderCallback)
		{
			Camera main = Camera.main;
			if (main != null)
			{
				float inset = Mathf.Clamp(sliderEdgeInset, 0f, 0.49f);
				// Example: inset 0.02, min 0, max 10; slider 0 gives panT 0.02 and camera X 0.2,
				// and slider 1 gives X 9.8.
				float panT = Mathf.Lerp(inset, 1f - inset, Mathf.Clamp01(t));
				float x = Mathf.Lerp(minPanX, maxPanX, panT);
				main.transform.position = new Vector3(x, main.transform.position.y, main.transform.position.z);
			}
		}
	}

	public void UpdateMapMarkerVisual(Vector2Int coordinate, GridCell cellData)
	{
		// Coordinates without a marker, or with a destroyed one, are ignored.
		if (!mapCells.TryGetValue(coordinate, out var mapCell) || mapCell == null || mapCell.go == null)
		{
			return;
		}
		mapCell.go.transform.localPosition = new Vector3(coordinate.x * cellSpacing, coordinate.y * cellSpacing);
		if (mapCell.mapNode != null)
		{
			mapCell.mapNode.SetOriginalPosition(mapCell.go.transform.localPosition, coordinate);
		}
		if (mapCell.button != null)
		{
			// targets[0] takes the centre colours and targets[1] the background colours, picked by
			// the cell's room type.
			mapCell.button.disabled = cellData.saveData.locked;
			mapCell.button.targets[0].restColour = Utility.instance.roomTypes.types[(int)cellData.roomType].mapCenter;
			mapCell.button.targets[0].hoverColour = Utility.instance.roomTypes.types[(int)cellData.roomType].mapCenter_hovered;
			mapCell.button.targets[1].restColour = Utility.instance.roomTypes.types[(int)cellData.roomType].mapBackground;
			mapCell.button.targets[1].hoverColour = Utility.instance.roomTypes.types[(int)cellData.roomType].mapBackground_hovered;
			// Any single completed win switches the mapCell from room-type colours to pool colours.
			for (int i = 0; i < cellData.saveData.winsCompleted.Length; i++)
			{
				if (cellData.saveData.winsCompleted[i])
				{
					// The pool is picked by column, so each x cycles through it: x 7 with a pool
					// of 3 uses entry 1.
					int poolIndex = coordinate.x % Utility.instance.mapMarkerColourPool.Length;
					mapCell.button.targets[0].restColour = Utility.instance.mapMarkerColourPool[poolIndex].center_mainCol;
					mapCell.button.targets[0].hoverColour = Utility.instance.mapMarkerColourPool[poolIndex].center_highlightCol;
					mapCell.button.targets[1].restColour = Utility.instance.mapMarkerColourPool[poolIndex].mainCol;
					mapCell.button.targets[1].hoverColour = Utility.instance.mapMarkerColourPool[poolIndex].highlightCol;
					break;
				}
			}
		}
	}

	private void UpdateSliderFromCamera()
	{
		if (mapSlider != null && !panningBlocked)
		{
			Camera main = Camera.main;
			if (main != null)
			{
				// InverseLerp clamps, so a camera outside the range reads as 0 or 1; a collapsed
				// range reads as the middle. Example: inset 0.02, camera at 0.2 of 0..10 gives
				// cameraT 0.02 and slider 0.
				float cameraT = (Mathf.Approximately(minPanX, maxPanX) ? 0.5f : Mathf.InverseLerp(minPanX, maxPanX, main.transform.position.x));
				float inset = Mathf.Clamp(sliderEdgeInset, 0f, 0.49f);
				float sliderValue = Mathf.InverseLerp(inset, 1f - inset, cameraT);
				_suppressSliderCallback = true;
				mapSlider.value = sliderValue;
				_suppressSliderCallback = false;
			}
		}
	}

	/// <summary>
	/// Sets pop-in start values only for the unbroken run of markers left and right of the current
	/// room in its row; the walk stops at the first missing coordinate, and cells beyond it keep
	/// their values.
	/// </summary>
	public void RecomputeCellPopIn()
	{
		Vector2Int currentRoomCoordinate = GridManager.Singleton.currentRoomCoordinate;
		if (mapCells.TryGetValue(currentRoomCoordinate, out var currentCell))
		{
			// The current room is fully shown at once and is not flagged for sound.
			currentCell.popInTracked = 1f;
		}
		int steps = 1;
		while (true)
		{
			Vector2Int leftKey = currentRoomCoordinate + new Vector2Int(-steps, 0);
			if (!mapCells.TryGetValue(leftKey, out var leftCell))
			{
				break;
			}
			leftCell.playSound = true;
			// Negative start values stagger the pop-in: a cell that many steps away waits steps *
			// popInDelay of progress before it becomes visible. With popInDelay 0.2, the third
			// cell left starts at -0.6.
			leftCell.popInTracked = -popInDelay * steps;
			steps++;
		}
		// Same walk to the right; the loop exits only through the break at the first gap.
		for (steps = 1; steps > 0; steps++)
		{
			Vector2Int rightKey = currentRoomCoordinate + new Vector2Int(steps, 0);
			if (!mapCells.TryGetValue(rightKey, out var rightCell))
			{
				break;
			}
			rightCell.playSound = true;
			rightCell.popInTracked = -popInDelay * steps;
		}
		// Applies scales for the new start values without advancing time.
		UpdateAnimatedCells(subtract: false);
	}

	public void UpdateAnimatedCells(bool subtract = true)
	{
		_animateCells = false;
		bool playPopSound = false;
		float popVolume = 0f;
		foreach (KeyValuePair<Vector2Int, MapCell> mapCell in mapCells)
		{
			MapCell cell = mapCell.Value;
			if (cell == null || cell.go == null)
			{
				continue;
			}
			if (subtract)
			{
				// Progress grows by popInSpeed per second.
				cell.popInTracked += popInSpeed * Time.deltaTime;
			}
			float progress = Mathf.Clamp(cell.popInTracked, 0f, 1f);
			if (progress > 0f && cell.playSound)
			{
				playPopSound = true;
				cell.playSound = false;
				// Nearer cells are louder: a cell three columns from the current room gives 0.7,
				// and only the loudest cell that appeared this frame sets the volume.
				float volume = 1f - 0.1f * Mathf.Abs(mapCell.Key.x - GridManager.Singleton.currentRoomCoordinate.x);
				if (volume > popVolume)
				{
					popVolume = volume;
				}
			}
			if (cell.popInTracked != 1f)
			{
				_animateCells = true;
			}
			// Cells still below 0 get progress 0, so they stay at zero scale until their delay has
			// run out.
			float scale = Utility.EaseOutBack(progress, 1f);
			cell.go.transform.localScale = Vector3.one * scale;
		}
		if (playPopSound && mapOpen)
		{
			// At most one sound plays per frame, even when several cells appear together.
			AudioManager.Singleton.Play("UI_Map_Propogate", Vector3.zero, popVolume, 1f);
		}
	}

	private void Update()
	{
		// Off the map, drag state is reset every frame and the white background follows the
		// current room.
		if (GameMenuManager.Singleton.GetCurrentMenu() != CurrentMenu.Map || !mapOpen)
		{
			panOnTransitionDelayTracked = panOnTransitionDelay;
			onAllowedDrag = false;
			velX = 0f;
			SetCurrentMapNode(GridManager.Singleton.currentRoomCoordinate.x, GridManager.Singleton.currentRoomCoordinate.y);
			return;
		}
		if (_animateCells)
		{
			UpdateAnimatedCells();
		}
		Camera main = Camera.main;
		if (main == null)
		{
			return;
		}
		if (panOnTransitionDelayTracked > 0f)
		{
			panOnTransitionDelayTracked -= 1f;
		}
		else if (Input.GetMouseButtonDown(0))
		{
			lastMousePosition = Vector3.zero;
			onAllowedDrag = true;
			dragging = true;
		}
		else if (Input.GetMouseButtonUp(0))
		{
			dragging = false;
		}
		if (!onAllowedDrag)
		{
			return;
		}
		if (dragging)
		{
			// Needs a previous sample; otherwise the delta would be measured from the origin.
			if (lastMousePosition != Vector3.zero)
			{
				Vector3 mouseDelta = Utility.instance.GetMousePosition() - lastMousePosition;
				float worldPerPixel;
				if (main.orthographic)
				{
					// Full view width over screen width gives world units per pixel: size 5,
					// aspect 16/9 and 1920 px give about 0.0093, so a 100 px drag moves about 0.93
					// times panSpeed.
					worldPerPixel = main.orthographicSize * main.aspect * 2f / Mathf.Max(1, Screen.width);
				}
				else
				{
					worldPerPixel = 1f / Mathf.Max(1, Screen.width);
				}
				// The camera moves against the mouse, so the content appears to follow the
				// pointer.
				float targetX = main.transform.position.x - mouseDelta.x * worldPerPixel * panSpeed;
				float clampedX = Mathf.Clamp(targetX, minPanX, maxPanX);
				if (!Mathf.Approximately(targetX, clampedX))
				{
					targetX = Mathf.Lerp(targetX, clampedX, 1f - Mathf.Clamp01(outOfBoundsResistance));
				}
				main.transform.position = new Vector3(targetX, main.transform.position.y, main.transform.position.z);
			}
			lastMousePosition = Utility.instance.GetMousePosition();
		}
		else
		{
			if (Input.GetMouseButtonUp(0) && onAllowedDrag)
			{
				lastMousePosition = Vector3.zero;
			}
			float cameraX = main.transform.position.x;
			float clampedX = Mathf.Clamp(cameraX, minPanX, maxPanX);
			if (!Mathf.Approximately(cameraX, clampedX))
			{
				// After release the camera glides back inside the bounds over about
				// returnSmoothTime.
				float easedX = Mathf.SmoothDamp(cameraX, clampedX, ref velX, returnSmoothTime);
				main.transform.position = new Vector3(easedX, main.transform.position.y, main.transform.position.z);
			}
			else
			{
				velX = 0f;
			}
		}
		UpdateSliderFromCamera();
	}

	public void SetCurrentMapNode(int coordX, int coordY)
	{
		currentRoomWhiteBackground.localPosition = new Vector3(coordX * cellSpacing, coordY * cellSpacing);
	}

	public void ToggleMapZoom()
	{
		// Only the bounds are refreshed, since a zoom changes the visible half-width.
		RecalculatePanBounds();
	}

	public void ToggleMap()
	{
		mapOpen = !mapOpen;
		WinStars.Singleton.DisableWinStars();
		SetMapState(mapOpen);
	}

	public void SetMapState(bool state)
	{
		// Pop-in is reset on every open or close, before mapOpen takes the new state.
		RecomputeCellPopIn();
		mapOpen = state;
		mapStateAfterTransition = mapOpen;
		for (int i = 0; i < disableWhenMapOpen.Length; i++)
		{
			disableWhenMapOpen[i].SetActive(!mapOpen);
		}
		for (int j = 0; j < enableWhenMapOpen.Length; j++)
		{
			enableWhenMapOpen[j].SetActive(mapOpen);
		}
		if (mapOpen)
		{
			RecalculatePanBounds();
			Camera main = Camera.main;
			if (main != null && currentRoomWhiteBackground != null)
			{
				// The camera centres on the current room marker, limited to the pan range.
				float cameraX = currentRoomWhiteBackground.position.x;
				cameraX = Mathf.Clamp(cameraX, minPanX, maxPanX);
				// The camera is moved only when the map menu is current; the other state changes
				// apply regardless.
				if (GameMenuManager.Singleton.GetCurrentMenu() == CurrentMenu.Map)
				{
					main.transform.position = new Vector3(cameraX, main.transform.position.y, main.transform.position.z);
				}
			}
			lastMousePosition = Vector3.zero;
			velX = 0f;
		}
		UpdateSliderFromCamera();
	}

	public void RecalculatePanBounds()
	{
		// With no markers, the content is a single point at 0.
		if (mapCells == null || mapCells.Count == 0)
		{
			contentMinWorldX = (contentMaxWorldX = 0f);
		}
		else
		{
			bool firstCell = true;
			float minX = 0f;
			float maxX = 0f;
			foreach (KeyValuePair<Vector2Int, MapCell> mapCell in mapCells)
			{
				if (mapCell.Value != null && mapCell.Value.go != null)
				{
					// World X is used, so the parent's position and scale are included.
					float x = mapCell.Value.go.transform.position.x;
					if (firstCell)
					{
						minX = (maxX = x);
						firstCell = false;
						continue;
					}
					if (x < minX)
					{
						minX = x;
					}
					if (x > maxX)
					{
						maxX = x;
					}
				}
			}
			// Half a cell in world units, so the outermost markers stay fully visible: spacing 2
			// and parent scale 0.5 give 0.5.
			float halfCell = Mathf.Abs(generatedMapNodesParent.lossyScale.x) * (cellSpacing * 0.5f);
			contentMinWorldX = minX - halfCell;
			contentMaxWorldX = maxX + halfCell;
		}
		Camera main = Camera.main;
		float halfViewWidth = ((main != null && main.orthographic) ? (main.orthographicSize * main.aspect) : Mathf.Max(0f, viewHalfWidth));
		float left = contentMinWorldX - boundsPadding;
		float right = contentMaxWorldX + boundsPadding;
		// Content no wider than the view locks the camera to its centre: edges -3 and 3 with half
		// view 5 give 0. Edges -10 and 10 give a range of -5 to 5.
		if (right - left <= 2f * halfViewWidth + 0.0001f)
		{
			float centre = 0.5f * (left + right);
			minPanX = (maxPanX = centre);
		}
		else
		{
			minPanX = left + halfViewWidth;
			maxPanX = right - halfViewWidth;
		}
		// Pulls the camera inside the new range at once, without easing.
		if (main != null && GameMenuManager.Singleton.GetCurrentMenu() == CurrentMenu.Map)
		{
			float cameraX = main.transform.position.x;
			float clampedX = Mathf.Clamp(cameraX, minPanX, maxPanX);
			if (!Mathf.Approximately(cameraX, clampedX))
			{
				main.transform.position = new Vector3(clampedX, main.transform.position.y, main.transform.position.z);
			}
		}
		velX = 0f;
		UpdateSliderFromCamera();
	}

	private void OnDestroy()
	{
		if (mapSlider != null)
		{
			// Detaches the listener added in StartAfterSaveLoaded.
			mapSlider.onValueChanged.RemoveListener(OnMapSliderChanged);
		}
	}

	[System.Serializable]
	private class MapCell
	{
		public bool playSound;

		/// <summary>
		/// Pop-in progress: negative values are a waiting delay, 0 to 1 grows the scale, and 1
		/// means fully shown.
		/// </summary>
		public float popInTracked;

		public GameObject go;

		public MapNode mapNode;

		public WorldUIButton button;
	}
}
