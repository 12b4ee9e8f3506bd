/*
 * Maps the dropdown's rows to option ids behind a leading "Seleccione" row. Row i gives
 * opciones[i-1].Id, while row 0 or any out-of-range row gives null, and each selection is
 * announced through OnValueChanged.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

// Dropdown de opciones con id. La primera entrada es "Seleccione" (sin selección, SelectedId null).
public class DropdownControllerWithSearch : MonoBehaviour
{
    [SerializeField] private TMP_Dropdown dropdown;
    [SerializeField] private GameObject listaOpciones;
    public UnityEvent<int?> OnValueChanged = new UnityEvent<int?>();

    private List<DropdownOption> opciones = new List<DropdownOption>();

    public int? SelectedId { get; private set; }

    private void Awake()
    {
        dropdown.onValueChanged.AddListener(Seleccionar);
    }

    public void SetOptions(List<DropdownOption> nuevas)
    {
        opciones = nuevas;
        dropdown.ClearOptions();
        dropdown.AddOptions(new List<string> { "Seleccione" }.Concat(opciones.Select(o => o.Nombre)).ToList());
        // If this assignment changes the value, the listener added in Awake also calls
        // Seleccionar; the direct call below makes sure listeners hear the reset even when the
        // value was already 0.
        dropdown.value = 0;
        Seleccionar(0);
    }

    public void Seleccionar(int indice)
    {
        SelectedId = indice > 0 && indice <= opciones.Count ? opciones[indice - 1].Id : null;
        OnValueChanged.Invoke(SelectedId);
    }

    public void CerrarDropdown()
    {
        listaOpciones.SetActive(false);
    }
}
