/*
 * Reads a whole file into one array in chunks of up to 2097152 bytes per Update, then hands the
 * array to onComplete.
 */
using UnityEngine;
using System.IO;

public class T70L_ReadAllBytesAsync : T70L_Loader<byte[], T70L_ReadAllBytesAsync> {

	private string path;
	private int offset;
	private int length;
	private FileStream stream;

	public T70L_ReadAllBytesAsync (string path, System.Action<byte[]> onComplete) {
		// An empty path never starts the routine, so onComplete never runs.
		if (string.IsNullOrEmpty (path)) {
			Debug.LogWarning ("Path should not be null or empty!");
			return;
		}
		this.path = path;
		this.onComplete = onComplete;
		StartRoutine ();
	}

	protected override void Start () {
		offset = 0;
		stream = File.OpenRead (path);
		length = (int)stream.Length;
		dataT = new byte[length];
		base.Start ();
	}

	internal override void Update () {
		if (offset == length) {
			stream.Close ();
			EndRoutine ();
			// EndRoutine has already passed dataT to onComplete, so clearing the field here does
			// not affect the callback.
			dataT = null;
			stream = null;

			return;
		}

		var amount = Mathf.Min (length - offset, 2097152); //magic number 2M
		offset += stream.Read (dataT, offset, amount);
	}
}
