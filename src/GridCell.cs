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
		SpriteRenderer component = GetComponent<SpriteRenderer>();
		if (component == null)
		{
			return;
		}
		GridManager componentInParent = GetComponentInParent<GridManager>();
		if (!(componentInParent == null) && !(componentInParent.roomTypes == null) && componentInParent.roomTypes.types != null)
		{
			if ((int)roomType >= componentInParent.roomTypes.types.Length)
			{
				Debug.LogWarning("roomType index out of bounds");
			}
			else
			{
				component.color = componentInParent.roomTypes.types[(int)roomType].mapCenter;
			}
		}
	}
}
