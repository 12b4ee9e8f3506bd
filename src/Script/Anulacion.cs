/*
 * Lets a cashier ask for a document to be voided with a stated reason. PopularAnulacion fills the
 * cashier, customer and document labels from DataManager when the cash register, credentials and
 * consulted document are all present, and otherwise raises a modal message. SolicitarAnulacion
 * validates the reason and then invokes ModalAdmin; AnularPago later sends the document number and
 * the stored reason to ApiController. AnularPago uses motivo as left by the last validation, and
 * OnEnable resets it to empty.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Anulacion : MonoBehaviour
{
    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;
    string warning;
    public UnityEvent ModalAdmin;

    private string motivo = "";

    [SerializeField]
    private TMP_Text NDocumento, Cliente, NombreCajero;
    [SerializeField]
    private Campo MotivoAnulacion_field;

    private void OnEnable()
    {
        motivo = "";
        MotivoAnulacion_field.LimpiarInput();
    }
    public void PopularAnulacion()
    {
        if (DataManager.Instance.CajaActual != null &&
            DataManager.Instance.Credenciales != null &&
            DataManager.Instance.documentoConsultado != null)
        {
            NombreCajero.text = DataManager.Instance.Credenciales.nombre;
            Cliente.text = DataManager.Instance.documentoConsultado.NombreReceptor;
            NDocumento.text = DataManager.Instance.documentoConsultado.NumeroDocumento.ToString();
            return;
        }

        Modal.Raise("Debe contar con credenciales para solicitar anulacion.");
    }

    public void AnularPago()
    {
        ApiController.Instance.AnularPago(DataManager.Instance.documentoConsultado.NumeroDocumento, motivo);
    }

    public void SolicitarAnulacion()
    {
        if (ValidarAnulacion())
        {
            ModalAdmin.Invoke();
        }
        else
        {
            // Only trailing commas are trimmed here, so a trailing space would sit before the
            // period.
            warning = warning.TrimEnd(',') + ".";
            Modal.Raise(warning);
        }
    }

    public bool ValidarAnulacion()
    {
        bool valid = true;
        warning = "Revisar los siguientes valores : ";

        string comentario = MotivoAnulacion_field.GetValue();

        // Validar si el comentario está vacío
        if (comentario != "")
        {
            motivo = comentario;
            // The reason is appended with no separator, and each successful validation appends it
            // again to the consulted document's comments.
            DataManager.Instance.documentoConsultado.Comentarios += motivo;
        }
        else
        {
            valid = false;
            warning += " Debe ingresar el motivo de la Anulacion";
        }

        return valid;
    }

}
