/*
 * A one-button prompt. ChoiceOne shows the panel, sets the question and button text, and resets
 * the button so a click hides the panel, then runs the given action. Instance searches the scene
 * and gives null when there is none.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

//单按钮提示框
public class ModalPanel : MonoBehaviour
{
	public Text question;
	public Button button1;
	public Text button1Text;
	public GameObject modalPanelObject;

	public static ModalPanel Instance()
	{
		return FindObjectOfType<ModalPanel>();
	}

	//先关闭, 再执行回调 (回调可以再次打开提示框)
	public void ChoiceOne(string text, string buttonText, UnityAction action)
	{
		modalPanelObject.SetActive(true);
		// Without the reset, a callback from an earlier prompt would fire again on the next click.
		button1.onClick.RemoveAllListeners();
		button1.onClick.AddListener(ClosePanel);
		button1.onClick.AddListener(action);
		question.text = text;
		button1Text.text = buttonText;
	}

	public void ClosePanel()
	{
		modalPanelObject.SetActive(false);
	}
}
