/*
 * Asks for a rating at most once per session. The prompt shows only at the first game over, only
 * from the third launch on, and only if no earlier answer set the saved isRate flag.
 * OnRatePopUpClose closes the dialog and records the answer.
 */
using UnityEngine;
using UnityEngine.UI;

public class RateUs : MonoBehaviour
{
    public GameObject RateUsPanel;
    public GameObject androidPopUp;
    public GameObject iosPopUp;

    public Text androidTitle;
    public Text androidBody;
    public Text androidYes;
    public Text androidNo;
    public Text androidLater;

    public Text iosTitle;
    public Text iosBody;
    public Text iosYes;
    public Text iosNo;
    public Text iosLater;

    string androidUrl = "https://play.google.com/store/apps/details?id=com.raldetia.helixjump";
    int openCount;
    int gameOverCount;

    public static RateUs instance;
    void Awake()
    {
        instance = this;
    }
    // Start is called before the first frame update
    void Start()
    {
        gameOverCount = 0;
        // The launch count is saved across sessions; it is incremented once per Start.
        openCount = PlayerPrefs.GetInt("gameOpenCount", 0);
        openCount++;
        PlayerPrefs.SetInt("gameOpenCount", openCount);
    }

    public void GameOver()
    {
        gameOverCount++;
        // gameOverCount is reset only in Start, so later deaths in the same session never show the
        // prompt.
        if (gameOverCount > 1)
        {
            return;
        }
        if (openCount > 2 && PlayerPrefs.GetInt("isRate", 0) == 0)
        {
            androidTitle.text = "Like this game?";
            androidBody.text = "Please rate us to support future updates!";
            androidLater.text = "LATER";
            androidNo.text = "NO";
            androidYes.text = "YES";
            androidPopUp.SetActive(true);
            RateUsPanel.SetActive(true);
        }
    }

    /// <summary>
    /// Results -1 and 1 both set isRate so the prompt never returns. Result 1 also opens the store
    /// page. Result 0 records nothing, so the prompt can appear again on a later launch.
    /// </summary>
    public void OnRatePopUpClose(int result)
    {
        RateUsPanel.SetActive(false);
        androidPopUp.SetActive(false);
        iosPopUp.SetActive(false);
        switch (result)
        {
            case -1:
                PlayerPrefs.SetInt("isRate", 1);
                break;
            case 0:
                break;
            case 1:
                PlayerPrefs.SetInt("isRate", 1);
                if (!string.IsNullOrEmpty(androidUrl))
                {
                    Application.OpenURL(androidUrl);
                }
                break;
        }
    }


}
