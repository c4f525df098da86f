/*
 * Holds one static change callback for each event type TEvent.
 */
using System;
using UnityEngine;

[Serializable]
public class PlayerT<TEvent>
{
    public static Action<TEvent> onChange;
}
