// Stand-in for VRUiKits' CardItem: one entry of a card list; a click on its Button raises
// OnCardClicked with its card.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace VRUiKits.Utils
{
    public class CardItem : MonoBehaviour
    {
        public Card card;

        public event Action<Card> OnCardClicked;

        private void Start()
        {
            var button = GetComponent<Button>();
            if (button != null)
            {
                button.onClick.AddListener(() => OnCardClicked?.Invoke(card));
            }
        }
    }
}
