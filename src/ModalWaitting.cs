/*
 * Shows a waiting message on its panel until ClosePanel hides it. Instance searches the scene and
 * gives null when there is none.
 */
using UnityEngine;
using UnityEngine.UI;

//等待提示框
public class ModalWaitting : MonoBehaviour
{
	public Text question;
	public GameObject modalPanelObject;

	public static ModalWaitting Instance()
	{
		return FindObjectOfType<ModalWaitting>();
	}

	public void Show(string text)
	{
		modalPanelObject.SetActive(true);
		question.text = text;
	}

	public void ClosePanel()
	{
		modalPanelObject.SetActive(false);
	}
}
