/*
 * Raise hands one string to each subscriber, or does nothing when there are none.
 */
using System;
using UnityEngine;

public class GameEventStringSO : ScriptableObject
{
    public event Action<string> OnEventRaised;

    public void Raise(string valor)
    {
        OnEventRaised?.Invoke(valor);
    }
}
