/*
 * Raise hands two ints to each subscriber; with none subscribed, nothing happens.
 */
using System;
using UnityEngine;

public class GameEventIntIntSO : ScriptableObject
{
    public event Action<int, int> OnEventRaised;

    public void Raise(int valor1, int valor2)
    {
        OnEventRaised?.Invoke(valor1, valor2);
    }
}
