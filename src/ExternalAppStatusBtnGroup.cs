/*
 * Tracks whether the pointer is over this UI object: Unity's event system calls the enter and exit
 * handlers, which log and set mouseHoverFlag so that subscribers to the reactive property see each
 * change.
 */
using PublicScripts.Store;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ExternalAppStatusBtnGroup : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{

	public ReactiveProperty<bool> mouseHoverFlag = new BoolReactiveProperty(false);

	public void OnPointerEnter(PointerEventData eventData)
	{
		Debug.Log("mouse enter");
		mouseHoverFlag.Value = true;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		Debug.Log("mouse exit");
		mouseHoverFlag.Value = false;
	}
	
}
