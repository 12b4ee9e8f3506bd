/*
 * One row of a customer's credit history that stores a document id and raises the verDocumento
 * event with it when asked to show the document.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaHistorialCredito : MonoBehaviour
{
    public TMP_Text Numero, Fecha, Comentario, NombreSucursal, NombreCajero, TipoMovimento, Monto;
    [SerializeField]
    public Image Background;
    [SerializeField]
    private GameEventIntSO verDocumento;

    /// <summary>
    /// Written only by SetIdDocumento, so VerDocumento sends 0 if it was never called.
    /// </summary>
    int idDocumento;
    public Button verButton;

    public void SetIdDocumento(int id)
    {
        idDocumento = id;
    }

    public void VerDocumento()
    {
        verDocumento.Raise(idDocumento);
    }
}
