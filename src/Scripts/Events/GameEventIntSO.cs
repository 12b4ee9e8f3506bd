/*
 * Raise hands one int to each subscriber, or does nothing when there are none.
 */
using System;
using UnityEngine;

public class GameEventIntSO : ScriptableObject
{
    public event Action<int> OnEventRaised;

    public void Raise(int valor)
    {
        OnEventRaised?.Invoke(valor);
    }
}
