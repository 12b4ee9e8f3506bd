/*
 * One document row that stores the document's id and raises the SeleccionarVoucher event with it
 * when selected.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaDocumento : MonoBehaviour
{
    public TMP_Text Numero, Tipo, Fecha, RutCliente, NombreCliente, Vendedor, Total;

    [SerializeField]
    public Image Background;
    [SerializeField]
    private GameEventIntSO SeleccionarVoucher;

    /// <summary>
    /// Set through SetId; before that, selecting raises 0.
    /// </summary>
    int idVoucher;

    public void SetId(int _id)
    {
        idVoucher = _id;
    }

    public void Seleccionar()
    {
        SeleccionarVoucher.Raise(idVoucher);
    }

}
