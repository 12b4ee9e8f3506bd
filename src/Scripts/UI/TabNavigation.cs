/*
 * Each Tab press moves focus to the next registered input field, wrapping from the last field to
 * the first. Destroyed fields are dropped first, and nothing moves unless a registered field has
 * focus.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

// Con Tab el foco pasa al siguiente campo de la lista registrada.
public class TabNavigation : MonoBehaviour
{
    private readonly List<TMP_InputField> inputs = new List<TMP_InputField>();

    public void AgregarInputFields(TMP_InputField[] nuevos)
    {
        inputs.RemoveAll(i => i == null);
        inputs.AddRange(nuevos);
    }

    private void Update()
    {
        if (!Input.GetKeyDown(KeyCode.Tab)) return;

        inputs.RemoveAll(i => i == null);
        int actual = inputs.FindIndex(i => i.isFocused);
        if (actual >= 0 && inputs.Count > 0)
        {
            inputs[(actual + 1) % inputs.Count].Select();
        }
    }
}
