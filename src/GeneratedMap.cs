using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GeneratedMap : MonoBehaviour
{
	[Header("Pan")]
	public float panSpeed = 1f;

	public float outOfBoundsResistance = 0.5f;

	public float returnSmoothTime = 0.15f;

	public float sliderEdgeInset = 0.02f;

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

	private float panOnTransitionDelay = 4f;

	private bool onAllowedDrag = true;

	private Vector3 lastMousePosition;

	private float contentMinWorldX;

	private float contentMaxWorldX;

	private float minPanX;

	private float maxPanX;

	private float velX;

	private Dictionary<Vector2Int, MapCell> mapCells;

	public static GeneratedMap Singleton;

	public float popInSpeed;

	public float popInDelay;

	private bool _animateCells;

	private bool panningBlocked;

	public Slider mapSlider;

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
		foreach (KeyValuePair<Vector2Int, GridCell> item in GridManager.Singleton.gridDictionary)
		{
			GameObject gameObject = Object.Instantiate(mapMarkerPrefab, generatedMapNodesParent);
			gameObject.transform.localPosition = new Vector3((float)item.Key.x * cellSpacing, (float)item.Key.y * cellSpacing);
			MapCell mapCell = new MapCell
			{
				go = gameObject,
				mapNode = gameObject.GetComponent<MapNode>(),
				button = gameObject.GetComponent<WorldUIButton>(),
				popInTracked = 0f
			};
			mapCells[item.Key] = mapCell;
			UpdateMapMarkerVisual(item.Key, item.Value);
		}
		RecalculatePanBounds();
		// Toggles mapOpen from its starting value and runs the pop-in and pan setup; bounds must
		// be computed first so the camera clamp uses the real range.
		ToggleMap();
		UpdateSliderFromCamera();
	}

	private void OnMapSliderChanged(float t)
	{
		if (!_suppressSliderCallback)
		{
			Camera main = Camera.main;
			if (!(main == null))
			{
				// The inset is capped below 0.5 so that the two lerp ends never cross. With inset
				// 0.02, slider 0 maps to 2% and slider 1 to 98% of the pan range.
				float num = Mathf.Clamp(sliderEdgeInset, 0f, 0.49f);
				float t2 = Mathf.Lerp(num, 1f - num, Mathf.Clamp01(t));
				float x = Mathf.Lerp(minPanX, maxPanX, t2);
				main.transform.position = new Vector3(x, main.transform.position.y, main.transform.position.z);
			}
		}
	}

	public void UpdateMapMarkerVisual(Vector2Int coordinate, GridCell cellData)
	{
		if (!mapCells.TryGetValue(coordinate, out var value) || value == null || value.go == null)
		{
			return;
		}
		value.go.transform.localPosition = new Vector3((float)coordinate.x * cellSpacing, (float)coordinate.y * cellSpacing);
		if (value.mapNode != null)
		{
			value.mapNode.SetOriginalPosition(value.go.transform.localPosition, new Vector2Int(coordinate.x, coordinate.y));
		}
		if (value.button != null)
		{
			value.button.disabled = cellData.saveData.locked;
			value.button.targets[0].restColour = Utility.instance.roomTypes.types[(int)cellData.roomType].mapCenter;
			value.button.targets[0].hoverColour = Utility.instance.roomTypes.types[(int)cellData.roomType].mapCenter_hovered;
			value.button.targets[1].restColour = Utility.instance.roomTypes.types[(int)cellData.roomType].mapBackground;
			value.button.targets[1].hoverColour = Utility.instance.roomTypes.types[(int)cellData.roomType].mapBackground_hovered;
			// Any single completed win switches the marker from room-type colours to pool colours.
			for (int i = 0; i < cellData.saveData.winsCompleted.Length; i++)
			{
				if (cellData.saveData.winsCompleted[i])
				{
					// Completed rooms take colours from a pool chosen by column, so neighbouring
					// columns cycle through the pool; x must be non-negative or the modulo gives a
					// negative index.
					int num = coordinate.x % Utility.instance.mapMarkerColourPool.Length;
					value.button.targets[0].restColour = Utility.instance.mapMarkerColourPool[num].center_mainCol;
					value.button.targets[0].hoverColour = Utility.instance.mapMarkerColourPool[num].center_highlightCol;
					value.button.targets[1].restColour = Utility.instance.mapMarkerColourPool[num].mainCol;
					value.button.targets[1].hoverColour = Utility.instance.mapMarkerColourPool[num].highlightCol;
					break;
				}
			}
		}
	}

	private void UpdateSliderFromCamera()
	{
		if (!(mapSlider == null) && !panningBlocked)
		{
			Camera main = Camera.main;
			if (!(main == null))
			{
				// When the pan range has collapsed to one point, the slider sits in the middle and
				// no divide by a zero range happens.
				float num = (Mathf.Approximately(minPanX, maxPanX) ? 0.5f : Mathf.InverseLerp(minPanX, maxPanX, main.transform.position.x));
				float num2 = Mathf.Clamp(sliderEdgeInset, 0f, 0.49f);
				// Inverse of the mapping in OnMapSliderChanged, so setting the slider and reading
				// it back give the same camera x.
				float value = Mathf.InverseLerp(num2, 1f - num2, num);
				// Prevents the slider's change event from moving the camera back while it is only
				// being synced to it.
				_suppressSliderCallback = true;
				mapSlider.value = value;
				_suppressSliderCallback = false;
			}
		}
	}

	public void RecomputeCellPopIn()
	{
		Vector2Int currentRoomCoordinate = GridManager.Singleton.currentRoomCoordinate;
		if (mapCells.TryGetValue(currentRoomCoordinate, out var value))
		{
			// The current room starts fully popped in, so only its neighbours animate outward from
			// it.
			value.popInTracked = 1f;
		}
		int num = 1;
		while (true)
		{
			Vector2Int key = currentRoomCoordinate + new Vector2Int(-num, 0);
			if (!mapCells.TryGetValue(key, out var value2))
			{
				break;
			}
			value2.playSound = true;
			// Negative start values stagger the pop-in: a cell num steps away waits num *
			// popInDelay of progress before it becomes visible. With popInDelay 0.2, the third
			// cell left starts at -0.6.
			value2.popInTracked = (0f - popInDelay) * (float)num;
			num++;
		}
		// Counts up from 1 and stops at the first missing coordinate to the right, so a gap in the
		// row ends the chain just as on the left side.
		for (num = 1; num > 0; num++)
		{
			Vector2Int key2 = currentRoomCoordinate + new Vector2Int(num, 0);
			if (!mapCells.TryGetValue(key2, out var value3))
			{
				break;
			}
			value3.playSound = true;
			value3.popInTracked = (0f - popInDelay) * (float)num;
		}
		// Passing subtract: false applies the starting scales at once without advancing the
		// timers, so staggered cells begin at scale zero.
		UpdateAnimatedCells(subtract: false);
	}

	public void UpdateAnimatedCells(bool subtract = true)
	{
		_animateCells = false;
		bool flag = false;
		float num = 0f;
		foreach (KeyValuePair<Vector2Int, MapCell> mapCell in mapCells)
		{
			MapCell value = mapCell.Value;
			if (value == null || value.go == null)
			{
				continue;
			}
			if (subtract)
			{
				// Advances every cell by the same amount each frame, so the stagger set in
				// RecomputeCellPopIn is kept as a fixed delay.
				value.popInTracked += popInSpeed * Time.deltaTime;
			}
			float num2 = Mathf.Clamp(value.popInTracked, 0f, 1f);
			if (num2 > 0f && value.playSound)
			{
				flag = true;
				value.playSound = false;
				// Volume falls by 0.1 per column away from the current room; the loudest cell that
				// popped in this frame sets the one sound played. A cell 3 columns away gives 0.7.
				float num3 = 1f - 0.1f * Mathf.Abs(mapCell.Key.x - GridManager.Singleton.currentRoomCoordinate.x);
				if (num3 > num)
				{
					num = num3;
				}
			}
			// Keeps animating until every cell reaches exactly 1; values above 1 also count as
			// unfinished, because popInTracked is never clamped when stored.
			if (value.popInTracked != 1f)
			{
				_animateCells = true;
			}
			// The clamped 0..1 progress is eased, so the marker scale can briefly pass 1 before it
			// settles.
			float num4 = Utility.EaseOutBack(num2, 1f);
			value.go.transform.localScale = Vector3.one * num4;
		}
		if (flag && mapOpen)
		{
			AudioManager.Singleton.Play("UI_Map_Propogate", Vector3.zero, num, 1f);
		}
	}

	private void Update()
	{
		if (GameMenuManager.Singleton.GetCurrentMenu() != CurrentMenu.Map || !mapOpen)
		{
			// While the map is closed the input delay is re-armed each frame and the highlight
			// follows the current room.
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
		// After the map opens, input is ignored for panOnTransitionDelay frames (not seconds), so
		// the click that opened it does not start a drag.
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
			// Zero marks "no previous sample"; the first dragged frame only records the mouse,
			// avoiding a jump from the stale position.
			if (lastMousePosition != Vector3.zero)
			{
				Vector3 vector = Utility.instance.GetMousePosition() - lastMousePosition;
				float num;
				if (main.orthographic)
				{
					// Converts pixels to world units: the orthographic view width (size * aspect *
					// 2) spread over the screen width. Max(1, …) avoids dividing by a zero width.
					num = main.orthographicSize * main.aspect * 2f / (float)Mathf.Max(1, Screen.width);
				}
				else
				{
					float num2 = 1f;
					num = num2 / (float)Mathf.Max(1, Screen.width);
				}
				float num3 = main.transform.position.x - vector.x * num * panSpeed;
				float num4 = Mathf.Clamp(num3, minPanX, maxPanX);
				if (!Mathf.Approximately(num3, num4))
				{
					// Past the bounds only part of the drag is applied: resistance 0.5 keeps the
					// camera halfway between the raw and the clamped position, giving a
					// rubber-band feel.
					num3 = Mathf.Lerp(num3, num4, 1f - Mathf.Clamp01(outOfBoundsResistance));
				}
				main.transform.position = new Vector3(num3, main.transform.position.y, main.transform.position.z);
			}
			lastMousePosition = Utility.instance.GetMousePosition();
		}
		else
		{
			if (Input.GetMouseButtonUp(0) && onAllowedDrag)
			{
				lastMousePosition = Vector3.zero;
			}
			float num5 = main.transform.position.x;
			float num6 = Mathf.Clamp(num5, minPanX, maxPanX);
			if (!Mathf.Approximately(num5, num6))
			{
				// When not dragging, an out-of-bounds camera eases back to the nearest bound over
				// returnSmoothTime.
				float num7 = Mathf.SmoothDamp(num5, num6, ref velX, returnSmoothTime);
				main.transform.position = new Vector3(num7, main.transform.position.y, main.transform.position.z);
			}
			else
			{
				// Clears leftover velocity so the next return starts from rest.
				velX = 0f;
			}
		}
		UpdateSliderFromCamera();
	}

	public void SetCurrentMapNode(int coordX, int coordY)
	{
		currentRoomWhiteBackground.localPosition = new Vector3((float)coordX * cellSpacing, (float)coordY * cellSpacing);
	}

	public void ToggleMapZoom()
	{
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
		// The pop-in timers are reset on every open or close, before mapOpen changes, so the sound
		// check reads the old state.
		RecomputeCellPopIn();
		mapOpen = state;
		mapStateAfterTransition = mapOpen;
		bool active = !mapOpen;
		bool active2 = mapOpen;
		for (int i = 0; i < disableWhenMapOpen.Length; i++)
		{
			disableWhenMapOpen[i].SetActive(active);
		}
		for (int j = 0; j < enableWhenMapOpen.Length; j++)
		{
			enableWhenMapOpen[j].SetActive(active2);
		}
		if (mapOpen)
		{
			RecalculatePanBounds();
			Camera main = Camera.main;
			if (main != null && currentRoomWhiteBackground != null)
			{
				float num = currentRoomWhiteBackground.position.x;
				num = Mathf.Clamp(num, minPanX, maxPanX);
				// The camera is moved onto the current room only when the map menu is the active
				// one; the bounds are still recalculated either way.
				if (GameMenuManager.Singleton.GetCurrentMenu() == CurrentMenu.Map)
				{
					main.transform.position = new Vector3(num, main.transform.position.y, main.transform.position.z);
				}
			}
			lastMousePosition = Vector3.zero;
			velX = 0f;
		}
		UpdateSliderFromCamera();
	}

	public void RecalculatePanBounds()
	{
		if (mapCells == null || mapCells.Count == 0)
		{
			contentMinWorldX = (contentMaxWorldX = 0f);
		}
		else
		{
			bool flag = true;
			float num = 0f;
			float num2 = 0f;
			foreach (KeyValuePair<Vector2Int, MapCell> mapCell in mapCells)
			{
				if (mapCell.Value != null && !(mapCell.Value.go == null))
				{
					float x = mapCell.Value.go.transform.position.x;
					if (flag)
					{
						num = (num2 = x);
						flag = false;
						continue;
					}
					if (x < num)
					{
						num = x;
					}
					if (x > num2)
					{
						num2 = x;
					}
				}
			}
			// Adds half a cell on each side, scaled by the parent's world scale, so the outer
			// markers are fully in view and not cut at their centres.
			float num3 = Mathf.Abs(generatedMapNodesParent.lossyScale.x) * (cellSpacing * 0.5f);
			contentMinWorldX = num - num3;
			contentMaxWorldX = num2 + num3;
		}
		Camera main = Camera.main;
		// Non-orthographic cameras use the fixed viewHalfWidth, because no frustum width is
		// computed here.
		float num4 = ((main != null && main.orthographic) ? (main.orthographicSize * main.aspect) : Mathf.Max(0f, viewHalfWidth));
		float num5 = contentMinWorldX - boundsPadding;
		float num6 = contentMaxWorldX + boundsPadding;
		// If the content fits in the view, both pan limits are set to its centre and the camera is
		// locked there instead of given an inverted range.
		if (num6 - num5 <= 2f * num4 + 0.0001f)
		{
			float num7 = 0.5f * (num5 + num6);
			minPanX = (maxPanX = num7);
		}
		else
		{
			minPanX = num5 + num4;
			maxPanX = num6 - num4;
		}
		if (main != null && GameMenuManager.Singleton.GetCurrentMenu() == CurrentMenu.Map)
		{
			float x2 = main.transform.position.x;
			float num8 = Mathf.Clamp(x2, minPanX, maxPanX);
			if (!Mathf.Approximately(x2, num8))
			{
				main.transform.position = new Vector3(num8, main.transform.position.y, main.transform.position.z);
			}
		}
		velX = 0f;
		UpdateSliderFromCamera();
	}

	private void OnDestroy()
	{
		if (mapSlider != null)
		{
			mapSlider.onValueChanged.RemoveListener(OnMapSliderChanged);
		}
	}

	[System.Serializable]
	private class MapCell
	{
		public bool playSound;

		public float popInTracked;

		public GameObject go;

		public MapNode mapNode;

		public WorldUIButton button;
	}
}
