/*
 * One row in a list of credit payments. It keeps a document id and a customer RUT given by whoever
 * fills the row. Its two actions raise ScriptableObject events carrying those values, so other
 * screens can open the document or the customer's credit.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaAbonoCredito : MonoBehaviour
{
    public TMP_Text Numero, Cliente, RutCliente, Comentario, MontoAbono, Fecha, Cajero;
    [SerializeField]
    public Image Background;

    /// <summary>
    /// Stays 0 and null until SetDocumentoId and SetRutCliente are called, and the Ver methods send
    /// whatever is held at that moment.
    /// </summary>
    private int idDocumento;
    private string rutCliente;

    [SerializeField]
    private GameEventIntSO VistaDocumento;
    [SerializeField]
    private GameEventStringSO VistaCredito;
    public Button VerCreditoButton;
    public Button VerDocumentoButton;

    public void SetDocumentoId(int _id)
    {
        idDocumento = _id;
    }
    public void SetRutCliente(string _rut)
    {
        rutCliente = _rut;
    }
    public void VerCreditoCliente()
    {
        VistaCredito.Raise(rutCliente);
    }
    public void VerDocumento()
    {
        VistaDocumento.Raise(idDocumento);
    }

}
