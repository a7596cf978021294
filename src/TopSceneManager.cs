/*
 * Counts down from 10 once per second from Start via InvokeRepeating, updating the label; at zero
 * it shows webview and cancels the repeat.
 */
using UnityEngine;
using UnityEngine.UI;
public class TopSceneManager : MonoBehaviour {

    int countDown = 10;
    public GameObject webview;
    public Text countDownText;
    void Start()
    {
        InvokeRepeating("Show", 1, 1f);
    }

    void Show()
    {
        countDown--;
        countDownText.text =  "Show web view in " + countDown + "s";
        if (countDown == 0)
        {
            webview.SetActive(true);
            CancelInvoke();
        }    
    }
}
