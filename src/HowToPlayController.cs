/*
 * Runs a paged help modal. ShowModal opens it on the first page, and the next and previous
 * handlers move one page at a time. The OrClose variants close the modal instead when already on
 * the last or first page. _activePage is the only state. Every page change shows just that page,
 * rewrites the counter text and hides whichever arrow would lead past either end.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class HowToPlayController : MonoBehaviour
{
    public GameObject howToPlayContainer;
    public GameObject[] pages;
    public TMP_Text pageText;
    public GameObject prevButton;
    public GameObject nextButton;

    private int _activePage;

    public void ShowModal()
    {
        howToPlayContainer.SetActive(true);
        foreach (var page in pages)
        {
            page.SetActive(false);
        }
        // At least one page is required, since the first page is shown unconditionally.
        pages[0].SetActive(true);
        _activePage = 0;
        prevButton.SetActive(false);
        UpdatePageText();
        UpdateButtons();
    }

    public void NextButtonClicked()
    {
        if (_activePage < pages.Length - 1)
        {
            pages[_activePage].SetActive(false);
            _activePage++;
            pages[_activePage].SetActive(true);
            UpdatePageText();
            UpdateButtons();
        }
    }

    public void NextButtonOrClose()
    {
        if (_activePage >= pages.Length - 1)
        {
            CloseModal();
        }
        else
        {
            NextButtonClicked();
        }
    }
    
    public void PrevButtonClicked()
    {
        if (_activePage > 0)
        {
            pages[_activePage].SetActive(false);
            _activePage--;
            pages[_activePage].SetActive(true);
            UpdatePageText();
            UpdateButtons();
        }
    }

    public void PrevButtonOrClose()
    {
        if (_activePage <= 0)
        {
            CloseModal();
        }
        else
        {
            PrevButtonClicked();
        }
    }

    private void UpdatePageText()
    {
        // The counter is one-based, so with four pages the first reads 1/4 and the last 4/4.
        pageText.text = (_activePage + 1) + "/" + pages.Length;
    }
    
    private void UpdateButtons()
    {
        // With a single page both arrows are hidden, and both OrClose handlers close the modal.
        if (_activePage >= pages.Length - 1)
        {
            nextButton.SetActive(false); 
        }
        else
        {
            nextButton.SetActive(true);
        }

        if (_activePage == 0)
        {
            prevButton.SetActive(false);
        }
        else
        {
            prevButton.SetActive(true);
        }
    }

    public void CloseModal()
    {
        howToPlayContainer.SetActive(false);
    }
}
