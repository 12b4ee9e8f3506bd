/*
 * Shows a client's credit account and its paged movement history. SolicitarCreditoCliente raises
 * the loading event and asks ApiController for the credit by RUT. CreditoClienteRecibido then
 * reads the result from DataManager, requests the history for that credit id, toggles the enable
 * and disable buttons and fills the labels. HistorialCreditoRecibido takes the history list and
 * builds a Paginacion over it, and ActualizarPagina instantiates one row per entry of the current
 * page under ColumnTransform. AltaCredito and BajaCredito send the new credit state with the
 * Credenciales id and current branch id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class VistaClienteCredito : MonoBehaviour
{
    [Header("Datos del Cliente")]
    [Space]
    [SerializeField] private TMP_Text Rut;
    [SerializeField] private TMP_Text Nombre;
    [SerializeField] private TMP_Text ID_Cliente;
    [SerializeField] private TMP_Text Tipo_Cliente;
    [SerializeField] private TMP_Text Fecha_Alta;

    [Header("Datos del Credito")]
    [Space]
    [SerializeField] private TMP_Text Estado;
    [SerializeField] private TMP_Text Interez;
    [SerializeField] private TMP_Text DiaPago;
    [SerializeField] private TMP_Text CupoTotal;
    [SerializeField] private TMP_Text CupoDisponible;
    [SerializeField] private TMP_Text CupoUtilizado;

    [Header("Paginacion Historial Credio")]
    [Space]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;
    /// <summary>
    /// Page size handed to every Paginacion built here, both for a loaded history and for the empty
    /// reset.
    /// </summary>
    [SerializeField] private int elementosPorPagina = 10;
    [SerializeField] private FilaHistorialCredito filaHistorialCredito;
    public Transform ColumnTransform;
    [SerializeField] private TMP_Text HistorialCredito_OutText;
    /// <summary>
    /// Recreated on each history load and on each reset; the page button handlers call into it.
    /// </summary>
    private Paginacion paginacion;

    private List<HistorialCreditoResult> historialCreditoResults = new List<HistorialCreditoResult>();
    /// <summary>
    /// es-CL formatting groups thousands with a period, so 1234567 is shown as 1.234.567.
    /// </summary>
    private CultureInfo cultura = new CultureInfo("es-CL");

    public Color oddColor;
    public Color evenColor;

    public GameEventSO OnCargaScreen;

    private Cliente clienteSeleccionado;
    private CreditoCliente creditoCliente;
    [SerializeField] private TMP_Text OutConsultaText; 
    [SerializeField] private GameObject BotonAltaCredito;
    [SerializeField] private GameObject BotonBajaCredito;

    public UnityEvent ModalAdmin;
    public UnityEvent ModalAdminCupo;

    public void SolicitarAltaCredito()
    {
        ModalAdmin.Invoke();
    }
    public void SolicitarActualizarCupo()
    {
        ModalAdminCupo.Invoke();
    }
    /// <summary>
    /// Relies on clienteSeleccionado having been set earlier by
    /// SolicitarCreditoClienteSeleccionado, and re-requests that same client's credit.
    /// </summary>
    public void ActualizarDatosCreditoCliente()
    {
        SolicitarCreditoCliente(clienteSeleccionado.id_rut);
    }
    public void SolicitarCreditoCliente(string rutCliente)
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ConsultarCreditoPorRut(rutCliente);
    }

    /// <summary>
    /// Paired with OnDisable so each button holds a single listener however often the view is
    /// toggled.
    /// </summary>
    private void OnEnable()
    {
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
    }

    public void SolicitarCreditoClienteSeleccionado()
    {
        clienteSeleccionado = DataManager.Instance.clienteConsultado;
        SolicitarCreditoCliente(clienteSeleccionado.id_rut);
    }
    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    /// <summary>
    /// Moves the page in Paginacion, then rebuilds the rows; ActualizarPagina also refreshes the
    /// button states and page labels.
    /// </summary>
    public void SiguientePagina()
    {
        paginacion.SiguientePagina();
        ActualizarPagina();
    }

    public void PaginaAnterior()
    {
        paginacion.PaginaAnterior();
        ActualizarPagina();
    }

    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }


    /// <summary>
    /// Clearing first resets historialCreditoResults to an empty list. When DataManager has no
    /// entries, the pagination is built over zero items and ActualizarPagina just clears again. A
    /// non-empty list is held by reference, not copied.
    /// </summary>
    public void HistorialCreditoRecibido()
    {
        LimpiarFormulatio();

        if (DataManager.Instance.HistorialCredito.Count == 0)
        {
            HistorialCredito_OutText.text = "No hay movimientos de Credito.";
        }
        else 
        {
            HistorialCredito_OutText.text = "";
            historialCreditoResults = DataManager.Instance.HistorialCredito;
        }

        InicializarPaginacion(historialCreditoResults.Count);
        ActualizarPagina();
        
    }

    public void ActualizarPagina()
    {
        // Verificar si historialCreditoResults está vacío
        if (historialCreditoResults.Count == 0)
        {
            LimpiarFormulatio();
            return;
        }

        // Rows from the previous page are removed before the new ones are created.
        LimpiarLista(ColumnTransform);

        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        // The end index is clamped to the list size so a short last page stops early. Example:
        // with 23 entries and an end index of 30, the loop stops after index 22.
        for (int i = paginacion.ObtenerIndiceInicio(); i < Mathf.Min(paginacion.ObtenerIndiceFinal(), historialCreditoResults.Count); i++)
        {
            HistorialCreditoResult resultado = historialCreditoResults[i];
            FilaHistorialCredito elementSpwan = Instantiate(filaHistorialCredito, ColumnTransform);

            // Row numbers continue across pages because i indexes the whole list; index 10 is
            // shown as row 11.
            int numFila = i + 1;

            PopulateDatosHistorial(numFila,elementSpwan, resultado);
            // Colors alternate by the global zero-based index, so row 1 of the list gets
            // evenColor.
            elementSpwan.Background.color = (i % 2 == 0) ? evenColor : oddColor;
        }

        ActualizarTextoPaginacion();
    }

    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    private void PopulateDatosHistorial(int pos, FilaHistorialCredito f, HistorialCreditoResult h)
    {
        // Rows without a document id get a disabled view button; otherwise the id is handed to the
        // row.
        if (h.IdDocumento != null) 
        {
            f.SetIdDocumento((int)h.IdDocumento); // Parsechar el id de la factura
            f.verButton.interactable = true;
        } else
        {
            f.verButton.interactable = false;
        }
        f.Numero.text = pos.ToString();
        f.Fecha.text = h.Fecha.ToString("dd-MM-yyyy");
        f.Comentario.text = h.Comentario;
        f.NombreSucursal.text = h.SucursalNombre;
        f.NombreCajero.text = h.CajeroNombre;
        f.TipoMovimento.text = h.TipoMovimientoNombre;
        // Math.Round on a decimal rounds halves to even, so 2.5 shows as 2 and 3.5 as 4 before
        // formatting without decimals.
        f.Monto.text = Math.Round(h.Monto).ToString("N0", cultura);
    }
    

    /// <summary>
    /// Unlike LimpiarDatosPaginacion alone, this also discards the loaded history and its rows.
    /// </summary>
    public void LimpiarFormulatio()
    {
        LimpiarLista(ColumnTransform);

        historialCreditoResults = new List<HistorialCreditoResult>();

        LimpiarDatosPaginacion();

    }
    public void LimpiarDatosPaginacion()
    {
        // Reiniciar variables de paginación
        paginacion = new Paginacion(0, elementosPorPagina, 1);
        // Labels are set to zero directly rather than read from the new Paginacion.
        paginaActualText.text = "0";
        TotalPaginasText.text = "0";
        totalElementosText.text = "0";

        botonPaginaSiguiente.interactable = false;
        botonPaginaAnterior.interactable = false;
    }

    public void LimpiarLista(Transform content)
    {
        // Check if the content has more than 1 child
        if (content.childCount > 1)
        {
            // Iterate through the children of the content transform
            for (int i = 1; i < content.childCount; i++)
            {
                Transform child = content.GetChild(i);
                // Destroy each child
                Destroy(child.gameObject);
            }
        }
    }

    public void CreditoClienteRecibido()
    {
        ClearClientData();
        creditoCliente = DataManager.Instance.CreditoClienteConsultado;
        // The history request goes out before the labels are filled. The buttons then show only
        // the action that changes the current state: disable when the client has credit, enable
        // when not.
        ApiController.Instance.ConsultarHistorialCredito(creditoCliente.IdCredito);
        if (creditoCliente.ClientePoseeCredito)
        {
            BotonAltaCredito.SetActive(false);
            BotonBajaCredito.SetActive(true);
        }
        else
        { 
            BotonAltaCredito.SetActive(true);
            BotonBajaCredito.SetActive(false);
        }
        
        PopulateClientData();
    }

    public void ClearClientData()
    {
        Estado.text = "";
        Rut.text = "";
        Nombre.text = "";
        ID_Cliente.text = "";
        Tipo_Cliente.text = "";
        Fecha_Alta.text = "";
        Interez.text = "";
        DiaPago.text = "";
        CupoTotal.text = "";
        CupoUtilizado.text = "";
        CupoDisponible.text = "";
    }
    public void PopulateClientData()
    {
        // A client without credit is shown as blocked.
        Estado.text = creditoCliente.ClientePoseeCredito ? "Activo" : "Bloqueado";
        Rut.text = creditoCliente.RutPersona;
        Nombre.text = creditoCliente.NombreCompleto;
        ID_Cliente.text = creditoCliente.IdCliente.ToString();
        Tipo_Cliente.text = ParseTipoCliente(creditoCliente.ClienteIdTipoCliente);
        Fecha_Alta.text = creditoCliente.ClienteFechaAlta.ToString("dd-MM-yyyy");
        // A missing interest shows 0; the "0" format prints a whole number, e.g. 2.6 becomes 3.
        Interez.text = creditoCliente.Interez.HasValue ? creditoCliente.Interez.Value.ToString("0") : "0";
        DiaPago.text = creditoCliente.DiaPago.ToString();
        decimal cupo = creditoCliente.Cupo;
        decimal cupoUtilizado = creditoCliente.CupoUtilizado;
        // Available credit is derived here. For example, cupo 500000 and used 123456.7 give
        // 376543.3, shown as 376.543.
        decimal cupoDisponible = cupo - cupoUtilizado;
        CupoTotal.text = Math.Round(cupo).ToString("N0", cultura);
        CupoUtilizado.text = Math.Round(cupoUtilizado).ToString("N0", cultura);
        CupoDisponible.text = Math.Round(cupoDisponible).ToString("N0", cultura);

    }

    /// <summary>
    /// Casts the number to tipo_cliente; any value other than Empresa, Particular or Colaborador
    /// returns an empty string.
    /// </summary>
    public string ParseTipoCliente(int num)
    {
        string _retorno = "";

        switch ((tipo_cliente)num)
        {
            case tipo_cliente.Empresa:
                return "Empresa";
            
            case tipo_cliente.Particular:
                return "Particular";
                
            case tipo_cliente.Colaborador:
                return "Colaborador";

            default:                
                break;
        }

        return _retorno;
    }
    /// <summary>
    /// Requests enabling the credit for the loaded client, along with the Credenciales id and
    /// current branch id. BajaCredito differs only in sending false.
    /// </summary>
    public void AltaCredito()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ActualizarEstadoCreditoCliente(
            creditoCliente.IdCliente,
            true,
            DataManager.Instance.Credenciales.id,
            DataManager.Instance.sucursalActual.id);
    }
    public void BajaCredito()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ActualizarEstadoCreditoCliente(
            creditoCliente.IdCliente,
            false,
            DataManager.Instance.Credenciales.id,
            DataManager.Instance.sucursalActual.id);
    }



}
