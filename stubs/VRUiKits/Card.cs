// Stand-in for VRUiKits' Card: the title and description that a card item shows.
namespace VRUiKits.Utils
{
    public class Card
    {
        public string title;
        public string description;
    }
}
