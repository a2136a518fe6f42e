/*
 * Each frame writes preText plus the formatted playerCash into the label. Nothing changes while no
 * gameManager is assigned.
 */
using System;
using UnityEngine;
using UnityScript;
using UnityScript.Lang;
[Serializable]
public class UpdatePlayerCash : MonoBehaviour
{
	public GameManager gameManager;
	public UILabel label;
	public string preText;
	public UpdatePlayerCash()
	{
		preText = "Your Cash Balance: ";
	}
	public virtual void Update()
	{
		if(gameManager)
		{
			label.text = preText + Globals.FormatPrice(gameManager.playerCash);
		}
	}

	public virtual void Main()
	{
	}

}
