// Stand-in for VRUiKits' CardListManager: PopulateList makes one child item (a Button with a Text
// and a CardItem) per card of cardList; Reset removes them.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace VRUiKits.Utils
{
    public class CardListManager : MonoBehaviour
    {
        public List<Card> cardList = new List<Card>();
        private readonly List<GameObject> items = new List<GameObject>();

        public void PopulateList()
        {
            foreach (var card in cardList)
            {
                var item = new GameObject(card.title);
                item.transform.SetParent(transform, false);
                item.AddComponent<Text>().text = card.title;
                item.AddComponent<Button>();
                item.AddComponent<CardItem>().card = card;
                items.Add(item);
            }
        }

        public void Reset()
        {
            foreach (var item in items)
            {
                Destroy(item);
            }
            items.Clear();
        }
    }
}
