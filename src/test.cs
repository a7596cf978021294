/*
 * Test screen: Start wires bTest to OnTestClick, which starts the Test coroutine. That coroutine
 * downloads an MP3 through WWW, waits for it, then hands the clip to aWord and plays it. Encode
 * renders text as a QR code image of the given size.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ZXing;
using ZXing.QrCode;

public class test : MonoBehaviour
{
    public Button bTest;
    public Text tTest;
    public AudioSource aWord;
    public GameObject sA;
    public Image iQcode;
    private Texture2D encoded;
    private string Lastresult;
    private int sec;
    private int Fixedsec;
    /// <summary>
    /// The result is the QR image as width × height Color32 pixels.
    /// </summary>
    private static Color32[] Encode(string textForEncoding, int width, int height)
    {
        var writer = new BarcodeWriter
        {
            //use qr
            Format = BarcodeFormat.QR_CODE,
            Options = new QrCodeEncodingOptions
            {
                Height = height,
                Width = width
            }
        };
        return writer.Write(textForEncoding);
    }

    int GetId()
    {
        return 100;
    }
    private void Start()
    {
        bTest.onClick.AddListener(OnTestClick);
    }
    void OnTestClick()
    {
        StartCoroutine("Test");
    }
    IEnumerator Test()
    {
        WWW www = new WWW("http://media-bucket.example/test/1_1.mp3");
        yield return www;
        aWord.clip = www.GetAudioClip();
        aWord.Play();
    }
    /// <summary>
    /// Loads a bundled clip from Resources and plays it at once; yield break ends the coroutine on
    /// its first step.
    /// </summary>
    IEnumerator LoadAudioFromNet(string url)
    {
        aWord.clip = Resources.Load<AudioClip>("audio/bridget/char/a");
        aWord.Play();
        yield break;
    }
    // Update is called once per frame
    void Update()
    {

    }
    void FixedUpdate()
    {
        
    }
}
