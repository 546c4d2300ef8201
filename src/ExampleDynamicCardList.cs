using UnityEngine;
using VRUiKits.Utils;

public class ExampleDynamicCardList : MonoBehaviour
{
    //for test
    public CardListManager clm;
    // Start is called before the first frame update
    void Start()
    {
        UpdateList();
    }

    public void UpdateList()
    {
        clm.Reset();
        clm.cardList.Clear();
        // The inclusive bound gives six cards, titled "Test 0" through "Test 5".
        for (int i=0; i <= 5; i++)
        {
            Card card = new Card() {title = "Test "+i};
            clm.cardList.Add(card);
        }

        clm.PopulateList();
    }
}
