/*
 * Pages through numbered intro sprites from Resources, showing Prev and Next only where another
 * page exists, while Back loads the main scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class intro : MonoBehaviour {
	/// <summary>
	/// Stays between 1 and 3, because each end hides the button that would step past it; Start
	/// expects page 1 to be on screen.
	/// </summary>
	private int currentId = 1;
	public Image image;

	public Button bPrev;
	public Button bNext;
	public Button bBack;

	void Start () {
		bPrev.onClick.AddListener(OnPrevClick);
		bNext.onClick.AddListener(OnNextClick);
		bBack.onClick.AddListener(OnBackClick);
		bPrev.gameObject.SetActive(false);
	}
	
	/// <summary>
	///上一个点击响应
	/// </summary>
	void OnPrevClick() {
		currentId--;
		// The number is appended to the path, so page 2 loads intro/Intro002.
		image.overrideSprite = Resources.Load<Sprite>("intro/Intro00" + currentId);
		bNext.gameObject.SetActive(true);		
		if (currentId == 1) {
			bPrev.gameObject.SetActive(false);
		}
	}

	void OnNextClick() {
		currentId++;
		image.overrideSprite = Resources.Load<Sprite>("intro/Intro00" + currentId);
		bPrev.gameObject.SetActive(true);		
		if(currentId == 3)
		{
			bNext.gameObject.SetActive(false);
		}
	}
	
	void OnHelpClick() {
		Application.OpenURL("http://www.helpcenter.example");
	}
    void OnBackClick()
    {
        Application.LoadLevel("main");
    }
    
}
