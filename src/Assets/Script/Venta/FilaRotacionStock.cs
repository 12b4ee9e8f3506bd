/*
 * Stock movement history row showing quantities before and after, the reason, the staff member and
 * the source document. VerDocumento raises VerFactura with the stored document id.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaRotacionStock : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text Ubicacion;
    public TMP_Text CantidadAntetior;
    public TMP_Text CantidadModificada;
    public TMP_Text CantidadTotal;
    public TMP_Text Operacion;
    public TMP_Text Motivo;
    public TMP_Text Colaborador;
    public TMP_Text Fecha;
    public TMP_Text TipoDocumento;
    public TMP_Text NumeroDocumento;
    public Button Ver;
    [SerializeField] public Image Background;

    [SerializeField] GameEventIntSO VerFactura;

    int idDocumento;

    public void SetId(int _id)
    {
        idDocumento = _id;
    }

    public void VerDocumento()
    {
        VerFactura.Raise(idDocumento);
    }

    /// <summary>
    /// Used for rows with no document to open, so the button cannot raise the event.
    /// </summary>
    public void DesabiltiarBotonDeBusqueda()
    {
        Ver.interactable = false;
    }
}
