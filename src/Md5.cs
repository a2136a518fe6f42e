/*
 * An empty component with no state and no behaviour.
 */
using Boo.Lang;
using System;
using UnityEngine;
[Serializable]
public class Md5 : MonoBehaviour
{
	public Md5()
	{
	}
	public virtual void Main()
	{
	}
}
