using System;
using UnityEngine;

// Eventos como assets: Raise llama a cada oyente registrado.
public class GameEventSO : ScriptableObject
{
    public event Action OnEventRaised;

    public void Raise()
    {
        OnEventRaised?.Invoke();
    }
}
