/*
 * Shows a paginated table of credit payments for the current branch, requested either for a month
 * or for a single day. The Solicitar methods set the heading and call ApiController.
 * ListaAbonosRecibidas then takes DataManager.Instance.AbonosCredito, writes the sum, rebuilds the
 * Paginacion and draws the current page. ActualizarPagina is the only drawing path: the
 * next/previous buttons, wired in OnEnable, move the Paginacion and redraw from the same list.
 * paginacion stays null until ListaAbonosRecibidas or LimpiarFormulario has run, so the page
 * buttons rely on one of them running first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

public class ReporteDeAbonos : MonoBehaviour
{
    
    [Header("Paginacion Creditos")]
    [Space]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private UnityEngine.UI.Button botonPaginaSiguiente;
    [SerializeField] private UnityEngine.UI.Button botonPaginaAnterior;
    /// <summary>
    /// Page size passed to every new Paginacion, including the empty one built on reset.
    /// </summary>
    [SerializeField] private int elementosPorPagina = 10;
    private Paginacion paginacion;

    /// <summary>
    /// Source of every drawn row; LimpiarFormulario replaces it with a new empty list.
    /// </summary>
    private List<HistorialCreditoResult> AbonosConsultados = new List<HistorialCreditoResult>();


    public GameEventSO OnCargaScreen;
    public GameEventSO OffCargaScreen;


    public UnityEngine.Color oddColor;
    public UnityEngine.Color evenColor;
    public Transform ColumnTransform;

    public FilaAbonoCredito filaAbonoCredito;

    [SerializeField] private TMP_Text AbonosCredito_OutText;
    [SerializeField] private TMP_Text TotalDeAbonos;
    [SerializeField] private TMP_Text Titulo_TotalDeAbonos;

    public DatePicker MesDate;
    public DatePicker DiaDate;


    public void SolicitarAbonosMes()
    {
        // The month name comes from the es-CL culture, so the heading is in Spanish. Only the
        // heading is set here; the table is built later by ListaAbonosRecibidas.
        Titulo_TotalDeAbonos.text = "Total Abonos del mes " +  MesDate.GetSelectedDate().ToString("MMMM",new CultureInfo("es-CL")) + ":";
        ApiController.Instance.ObtenerAbonosCreditoPorMes(DataManager.Instance.sucursalActual.id, MesDate.GetSelectedMonth(), MesDate.GetSelectedYear());
    }

    public void SolicitarAbonosDia()
    {
        // Same as the monthly request, but it sends the full selected date and shows the day plus
        // the Spanish month name.
        Titulo_TotalDeAbonos.text = "Total Abonos del día " + DiaDate.GetSelectedDate().ToString("dd 'de' MMMM",new CultureInfo("es-CL")) + ":";
        ApiController.Instance.ObtenerAbonosCreditoPorDia(DataManager.Instance.sucursalActual.id, DiaDate.GetSelectedDate());
    }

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

    public void ListaAbonosRecibidas()
    {
        // Clearing first resets the rows, the pagination texts and the total to "$0", so an empty
        // result leaves those zero values on screen.
        LimpiarFormulario();

        if (DataManager.Instance.AbonosCredito.Count == 0)
        {
            AbonosCredito_OutText.text = "No hay movimientos de Credito.";
        }

        else
        {
            AbonosCredito_OutText.text = "";

            // This assigns the reference, so both names share one list. LimpiarFormulario later
            // swaps in a new list instead of clearing it, which leaves the DataManager list
            // intact.
            AbonosConsultados = DataManager.Instance.AbonosCredito;
            decimal totalAbonos = AbonosConsultados.Sum(c => c.Monto);
            // N0 rounds to whole units and groups thousands with the current culture's separator;
            // for example, 1234567.4 becomes $1,234,567 under an English culture.
            TotalDeAbonos.text = string.Format("${0:N0}", totalAbonos);

        }

        // This runs in both branches. With an empty list, ActualizarPagina falls back to
        // LimpiarFormulario, which resets the counters again.
        InicializarPaginacion(AbonosConsultados.Count);
        ActualizarPagina();



    }


    public void ActualizarPagina()
    {
        if (AbonosConsultados.Count == 0)
        {
            LimpiarFormulario();
            return;
        }

        LimpiarLista(ColumnTransform);

        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        // The Paginacion end index is capped at the list size so a shorter last page doesn't read
        // past the end; the loop treats that index as exclusive.
        for (int i = paginacion.ObtenerIndiceInicio(); i < Mathf.Min(paginacion.ObtenerIndiceFinal(), AbonosConsultados.Count); i++)
        {
            var abono = AbonosConsultados[i];
            FilaAbonoCredito fila = Instantiate(filaAbonoCredito, ColumnTransform);
            // The number is the index in the full list plus one, so numbering continues across
            // pages instead of restarting at 1.
            int posicionEnPagina = i + 1;
            PopulateDatosCredito(posicionEnPagina, fila, abono);

            // The colour follows the list index, so index 0 gets evenColor and colours alternate
            // by absolute position.
            fila.Background.color = (i % 2 == 0) ? evenColor : oddColor;

        }

        ActualizarTextoPaginacion();

    }
    private void PopulateDatosCredito(int pos, FilaAbonoCredito f, HistorialCreditoResult h)
    {

        // Each row is a fresh prefab instance, so both buttons are set explicitly either way: a
        // missing RUT disables the credit button and a missing document id disables the document
        // button.
        if(h.RutCliente != null)
        {
            f.SetRutCliente(h.RutCliente);
            f.VerCreditoButton.interactable = true;
        }
        else { f.VerCreditoButton.interactable = false; }

        if(h.IdDocumento != null)
        {
            f.SetDocumentoId((int)h.IdDocumento);
            f.VerDocumentoButton.interactable = true;
        }
        else { f.VerDocumentoButton.interactable = false; }

        f.Numero.text = pos.ToString();
        f.Cliente.text = h.NombreCliente;
        f.RutCliente.text = h.RutCliente;
        f.MontoAbono.text = $"{h.Monto:0}";
        f.Comentario.text = h.Comentario;
        f.Fecha.text = h.Fecha.ToString("dd-MM-yyyy");
        f.Cajero.text = h.CajeroNombre;
    }

    public void LimpiarFormulario()
    {
        LimpiarLista(ColumnTransform);
        // A new list is used rather than Clear(), because the old one may be the list held by
        // DataManager.
        AbonosConsultados = new List<HistorialCreditoResult>();
        LimpiarDatosPaginacion();
    }
    public void LimpiarDatosPaginacion()
    {
        paginacion = new Paginacion(totalElementos: 0, elementosPorPagina: elementosPorPagina, primeraPagina: 1);
        paginaActualText.text = "0";
        TotalPaginasText.text = "0";
        totalElementosText.text = "0";
        TotalDeAbonos.text = "$0";
        botonPaginaSiguiente.interactable = false;
        botonPaginaAnterior.interactable = false;
    }

    public void LimpiarLista(Transform content)
    {

        // The container's first child is never destroyed. Unity defers Destroy until later in the
        // frame, so childCount stays fixed while the loop runs.
        if (content.childCount > 1)
        {
            for (int i = 1; i < content.childCount; i++)
            {
                Destroy(content.GetChild(i).gameObject);
            }
        }
    }
}
