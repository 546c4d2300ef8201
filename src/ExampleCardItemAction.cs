/*
 * Subscribes to the sibling CardItem's click event in Start and copies the clicked card's title
 * and description into two Text fields.
 */
using UnityEngine;
using UnityEngine.UI;
using VRUiKits.Utils;

public class ExampleCardItemAction : MonoBehaviour
{
    //for test
    public Text title;
    public Text description;

    void Start()
    {
        GetComponent<CardItem>().OnCardClicked += ShowDescription;
    }

    void ShowDescription(Card card)
    {
        title.text = card.title;
        description.text = card.description;    
    }
}
