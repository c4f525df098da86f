/*
 * Serializable loader settings; the Range attributes bound Inspector values, e.g. maxLoaders from
 * 0 to 20 and maxRetry from 0 to 10.
 */
using UnityEngine;
using System;

[Serializable]
public class T70L_Config
{
	#region Configurable fields

	[Range(0, 20)]
	public int maxLoaders = 5;
	[Range(0, 10)]
	public int maxRetry = 3;
	[Range(0, 60)]
	public int retryDelay = 1;
	[Range(0, 40)]
	public int timeOut = 30;

	public bool clearEditorCache;
	public bool showGUI;
	public T70L_URLConfig urlConfig;

	#endregion
}
