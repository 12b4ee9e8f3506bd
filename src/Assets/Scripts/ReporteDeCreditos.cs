/*
 * Lists the branch's clients who have outstanding credit, in pages of elementosPorPagina rows, and
 * shows the total credit used. SolicitarDeudaClientesPorSucursalActual raises the loading event
 * and sends the request. ListaDeudasRecibidas then takes DataManager.Instance.ClientesConDeuda,
 * sums cupoUtilizado, rebuilds the Paginacion and draws the page through ActualizarPagina. The
 * next/previous buttons call ActualizarPagina too, after moving the Paginacion. The paginacion
 * field stays null until ListaDeudasRecibidas or LimpiarFormulario runs.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

public class ReporteDeCreditos : MonoBehaviour
{
    [Header("Paginacion Creditos")]
    [Space]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private UnityEngine.UI.Button botonPaginaSiguiente;
    [SerializeField] private UnityEngine.UI.Button botonPaginaAnterior;
    [SerializeField] private int elementosPorPagina = 10;
    private Paginacion paginacion;

    private List<ClienteDeudorCreditoViewModel> ClientesConDeudaResults = new List<ClienteDeudorCreditoViewModel>();


    public GameEventSO OnCargaScreen;
    public GameEventSO OffCargaScreen;


    public UnityEngine.Color oddColor;
    public UnityEngine.Color evenColor;
    public Transform ColumnTransform;

    public FilaDeudaCredito filaDeudaCredito;

    [SerializeField] private TMP_Text DeudasCredito_OutText;
    [SerializeField] private TMP_Text TotalDeCreditos;

    private void OnEnable()
    {
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
    }


    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    public void SolicitarDeudaClientesPorSucursalActual()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ConsultarClientesConDeudaPorSucursal(DataManager.Instance.sucursalActual.id);
    }

    public void ListaDeudasRecibidas()
    {
        // Clearing first leaves the total at "$0" and the counters at zero when the result is
        // empty.
        LimpiarFormulario();

        if (DataManager.Instance.ClientesConDeuda.Count == 0)
        {
            DeudasCredito_OutText.text = "No hay movimientos de Credito.";
        }

        else
        {
            DeudasCredito_OutText.text = "";

            // This shares the DataManager list by reference. LimpiarFormulario replaces the field
            // with a new list, so the shared list is never emptied.
            ClientesConDeudaResults = DataManager.Instance.ClientesConDeuda;
            // The total covers every client, not just the visible page; for example, 150000 and
            // 50000 give $200,000 under an English culture.
            decimal totalCreditos = ClientesConDeudaResults.Sum(c => c.cupoUtilizado);
            TotalDeCreditos.text = string.Format("${0:N0}", totalCreditos);

        }

        InicializarPaginacion(ClientesConDeudaResults.Count);
        ActualizarPagina();

        
    }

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
        paginacion = new Paginacion(totalElementos: total, elementosPorPagina: elementosPorPagina, primeraPagina: 1);
        totalElementosText.text = total.ToString();
    }

    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    public void ActualizarPagina()
    {
        // An empty list draws nothing and resets the counters and buttons through
        // LimpiarFormulario.
        if (ClientesConDeudaResults.Count == 0)
        {
            LimpiarFormulario();
            return;
        }

        LimpiarLista(ColumnTransform);

        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        // The end index is capped at the list size, so a partial last page stops at the final
        // client.
        for (int i = paginacion.ObtenerIndiceInicio(); i < Mathf.Min(paginacion.ObtenerIndiceFinal(), ClientesConDeudaResults.Count); i++)
        {
            var deuda = ClientesConDeudaResults[i];
            FilaDeudaCredito fila = Instantiate(filaDeudaCredito, ColumnTransform);
            // i + 1 is the position in the whole list, so the second page continues numbering from
            // the first.
            int posicionEnPagina = i + 1;
            PopulateDatosCredito(posicionEnPagina, fila, deuda);

            fila.Background.color = (i % 2 == 0) ? evenColor : oddColor;

        }

        ActualizarTextoPaginacion();

    }
    private void PopulateDatosCredito(int pos, FilaDeudaCredito f, ClienteDeudorCreditoViewModel h)
    {

        // This only ever enables the credit button; with a null RUT, the button keeps the state it
        // has in the prefab.
        if(h.rutCliente != null)
        {
            f.SetRutCliente(h.rutCliente);
            f.VerCreditoButton.interactable = true;
        }

        f.SetDocumentoId(h.idDocumento);
        f.Numero.text = pos.ToString();
        f.Cliente.text = h.nombreCliente;
        f.RutCliente.text = h.rutCliente;
        f.CreditoUtilizado.text = $"{h.cupoUtilizado:0}";
        f.UltimoCredio.text = $"{h.montoUltimoUso:0}";
        f.Fecha.text = $"{h.fechaUltimoUso:dd-MM-yyyy}";
        f.Dias.text = $"{h.diasDesdeUltimoUso}";

        f.Cajero.text = h.nombreCajero;
    }

    public void LimpiarFormulario()
    {
        LimpiarLista(ColumnTransform);
        // A new list is used instead of Clear(), so the DataManager list is left untouched.
        ClientesConDeudaResults = new List<ClienteDeudorCreditoViewModel>();
        LimpiarDatosPaginacion();
    }
    public void LimpiarDatosPaginacion()
    {
        paginacion = new Paginacion(totalElementos: 0, elementosPorPagina: elementosPorPagina, primeraPagina: 1);
        paginaActualText.text = "0";
        TotalPaginasText.text = "0";
        totalElementosText.text = "0";
        TotalDeCreditos.text = "$0";
        botonPaginaSiguiente.interactable = false;
        botonPaginaAnterior.interactable = false;
    }

    public void LimpiarLista(Transform content)
    {

        // Child 0 of the container is kept. Unity defers the other children's destruction to later
        // in the frame, so childCount doesn't shrink mid-loop.
        if (content.childCount > 1)
        {
            for (int i = 1; i < content.childCount; i++)
            {
                Destroy(content.GetChild(i).gameObject);
            }
        }
    }
}
