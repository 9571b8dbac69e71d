/*
 * Shows a level as two digit sprites, hiding the tens digit when it is zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class CruciballNumberDisplayManager : MonoBehaviour
{
    public GameObject DigitOne;
    public GameObject DigitTwo;
    public Sprite[] NumberSprites;

    private Image DigitImageOne;
    private Image DigitImageTwo;

    void OnEnable()
    {
        DigitImageOne = DigitOne.GetComponent<Image>();
        DigitImageTwo = DigitTwo.GetComponent<Image>();
    }

    public void UpdateDisplay(int level)
    {
        // Only the last two digits are shown. For example, 7 gives tens 0 (hidden) and ones 7,
        // while 123 gives 2 and 3. NumberSprites needs ten entries.
        int tensDigit = (level / 10) % 10;
        int onesDigit = level % 10;
        DigitOne.SetActive(tensDigit > 0);
        DigitImageOne.sprite = NumberSprites[tensDigit];
        DigitImageTwo.sprite = NumberSprites[onesDigit];
    }
}
