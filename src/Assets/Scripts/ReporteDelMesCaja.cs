/*
 * Shows daily collection totals for the current cash register over a chosen month, one paginated
 * row per day. It also shows column totals by payment method and a net figure after withdrawals.
 * SolicitarListaVentas raises the loading event and requests the per-day totals.
 * ActualizarListaVentas then requests the month's withdrawals, takes
 * DataManager.Instance.importesDelMesPorDia, and draws the list and the totals.
 * SumarTotalEnRetiros redraws and adds the withdrawal figures from
 * DataManager.Instance.retirosDelMes. Amounts use es-ES N0, which rounds to whole units and groups
 * thousands with dots.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Button = UnityEngine.UI.Button;
using System.Linq;
using System.Globalization;
using UnityEngine.UI;

using System;

public class ReporteDelMesCaja : MonoBehaviour
{

    public GameEventSO OnCargaScreen;


    [SerializeField] private TMP_Text OutConsultaText;


    public FilaVentaMes filaVenta;


    [Header("Textos Totales")]
    [Space]
    [SerializeField] private TMP_Text TotalGeneral;
    [SerializeField] private TMP_Text TotalCredito;
    [SerializeField] private TMP_Text TotalDebito;
    [SerializeField] private TMP_Text TotalEfectivo;
    [SerializeField] private TMP_Text TotalCtaCorriente;
    [SerializeField] private TMP_Text TotalCheque;
    [SerializeField] private TMP_Text TotalTranferencias;
    [SerializeField] private TMP_Text TotalRetiros;
    [SerializeField] private TMP_Text TotalDiario;



    [Header("Paginacion Ventas")]
    [Space]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private UnityEngine.UI.Button botonPaginaSiguiente;
    [SerializeField] private UnityEngine.UI.Button botonPaginaAnterior;
    [SerializeField] private int elementosPorPagina = 10;
    private Paginacion paginacion;

    /// <summary>
    /// After ActualizarListaVentas both lists are the same object taken from DataManager; all
    /// drawing and totals read importesActuales.
    /// </summary>
    public List<TotalesRecaudadosPorDiaViewModel> importesRegistrados = new List<TotalesRecaudadosPorDiaViewModel>();
    public List<TotalesRecaudadosPorDiaViewModel> importesActuales = new List<TotalesRecaudadosPorDiaViewModel>();

    public UnityEngine.Color oddColor;
    public UnityEngine.Color evenColor;
    public Transform ventasTransform;

    public DatePicker date;
    private decimal Retiros;


    private void OnEnable()
    {
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
        Retiros = 0;
    }

    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    public void LimpiarListaVentas()
    {
        
        // Keeps the container's first child and destroys the rest. Unity defers Destroy until
        // later in the frame, so the loop bound stays fixed during iteration.
        if (ventasTransform.childCount > 1)
        {
            for (int i = 1; i < ventasTransform.childCount; i++)
            {
                Destroy(ventasTransform.GetChild(i).gameObject);
            }
        }
    }

    
    public void SumarTotalEnRetiros()
    {
        // Order matters: CalcularTotalesConRetiros runs last, so its TotalGeneral, TotalRetiros
        // and TotalDiario values are the ones left on screen.
        ListarVentas();
        CalcularYActualizarTotales();
        CalcularTotalesConRetiros();

    }

    public void CalcularTotalesConRetiros()
    {
        decimal ventasConTotales;
        ventasConTotales = 0;
        
        foreach(TotalesRecaudadosPorDiaViewModel v in importesActuales)
        {
            // Adds TotalRecaudado for every day in the list, not only the visible page.
            ventasConTotales = ventasConTotales + v.TotalRecaudado;

        }

        // Uses whatever retirosDelMes holds at call time; a null list makes SumarMontos throw in
        // its foreach.
        decimal totalRetiros = SumarMontos(DataManager.Instance.retirosDelMes);
        // Net amount; for example, 500000 collected minus 120000 withdrawn gives 380000, shown as
        // 380.000.
        decimal totalDiario = ventasConTotales - totalRetiros;


        TotalGeneral.text = ventasConTotales.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
        TotalRetiros.text = totalRetiros.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
        TotalDiario.text = totalDiario.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));

    }

    public void SolicitarListaVentas()
    {
        OnCargaScreen.Raise();
        // Month and year come from the date picker; the branch and register come from DataManager.
        ApiController.Instance.ObtenerTotalesRecaudadosPorDiaYCaja(
            DataManager.Instance.sucursalActual.id, 
            date.GetSelectedMonth(), 
            date.GetSelectedYear(), 
            DataManager.Instance.CajaActual.Id
            );
    }

    public void ActualizarListaVentas()
    {
        // The withdrawals request is issued before the sales are drawn; withdrawal totals are
        // written only by CalcularTotalesConRetiros.
        SolicitarRetirosMes();

        importesRegistrados = DataManager.Instance.importesDelMesPorDia;
        // Both fields get the same reference, so no separate copy is kept.
        importesActuales = importesRegistrados;

        
        ListarVentas();

        // This leaves TotalRetiros and TotalDiario unchanged; they change only through
        // CalcularTotalesConRetiros.
        CalcularYActualizarTotales();



    }

    public void SolicitarRetirosMes()
    {
        ApiController.Instance.TraerRetirosPorMesYCaja(
            DataManager.Instance.sucursalActual.id,
            DataManager.Instance.CajaActual.Id,
            date.GetSelectedMonth(), 
            date.GetSelectedYear()
            );
    }



    public void ListarVentas()
    {
        LimpiarListaVentas();

        if (importesActuales.Count == 0)
        {
            // With no days, the counters are set to zero and both buttons are disabled here, since
            // this path doesn't call ActualizarPagina.
            RespuestaConsulta($"0 Ventas encontradas.");
            InicializarPaginacion(0);
            paginaActualText.text = TotalPaginasText.text = "0";
            botonPaginaAnterior.interactable = botonPaginaSiguiente.interactable = false;
        }

        else
        {
            OutConsultaText.text = "";

            InicializarPaginacion(importesActuales.Count);
            ActualizarPagina();
        }
    }
    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(totalElementos: total, elementosPorPagina: elementosPorPagina, primeraPagina: 1);
        totalElementosText.text = total.ToString();
    }

    public void ActualizarPagina()
    {

        LimpiarListaVentas();

        // Only shows the message and returns; counters and buttons keep their previous values.
        if (importesActuales.Count == 0)
        {
            RespuestaConsulta("No hay Ventas disponibles.");
            return;
        }

        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        int indiceInicio = paginacion.ObtenerIndiceInicio();
        int indiceFinal = paginacion.ObtenerIndiceFinal();
        // Caps the end index at the list size, so the last page may hold fewer than
        // elementosPorPagina rows.
        indiceFinal = Mathf.Min(indiceFinal, importesActuales.Count);

        for (int i = indiceInicio; i < indiceFinal; i++)
        {
            var venta = importesActuales[i];
            FilaVentaMes fila = Instantiate(filaVenta, ventasTransform);
            // The row number is the list index plus one, so numbering carries on across pages.
            int posicionEnPagina = i + 1;
            PopularDatosVenta(posicionEnPagina, fila, venta);

            // Alternation follows the list index: index 0 takes evenColor.
            if (i % 2 == 0) { fila.Background.color = evenColor; }
            else { fila.Background.color = oddColor; }
        }

        ActualizarTextoPaginacion();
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

    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    private void PopularDatosVenta(int pos, FilaVentaMes f, TotalesRecaudadosPorDiaViewModel p)
    {
        
            f.Numero.text = $"{pos}";
            // The date shows the day and the abbreviated month name from the es-ES culture.
            f.Fecha.text = p.Fecha.ToString("dd MMM", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
            f.TotalEfectivo.text = p.Efectivo.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
            f.TotalDebito.text = p.TarjetaDebito.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
            f.TotalCredito.text = p.TarjetaCredito.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
            f.TotalTranferencias.text = p.TransferenciaBancaria.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
            f.TotalCtaCorriente.text = p.CuentaCorriente.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
            f.TotalCheque.text = p.Cheque.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
            f.TotalGeneral.text = p.TotalRecaudado.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
        
    }


    public void RespuestaConsulta(string _string)
    {
        // The message is also written to the Unity console.
        Debug.Log("RespuestaConsulta " + _string);
        OutConsultaText.text = _string;
    }


    public void CalcularYActualizarTotales()
    {

        decimal totalGeneral = 0;
        decimal totalEfectivo = 0;
        decimal totalCredito = 0;
        decimal totalDebito = 0;
        decimal totalTransferencia = 0;
        decimal totalCheque = 0;
        decimal totalCtaCte = 0;


        foreach (var pago in importesActuales)
        {
            // TotalGeneral adds each day's TotalRecaudado as reported, not the sum of the method
            // columns.
            totalGeneral += pago.TotalRecaudado;
            totalEfectivo += pago.Efectivo;
            totalCredito += pago.TarjetaCredito;
            totalDebito += pago.TarjetaDebito;
            totalTransferencia += pago.TransferenciaBancaria;
            totalCheque += pago.Cheque;
            totalCtaCte += pago.CuentaCorriente;

        }


        TotalGeneral.text = totalGeneral.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
        TotalEfectivo.text = totalEfectivo.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
        TotalCredito.text = totalCredito.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
        TotalDebito.text = totalDebito.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
        TotalTranferencias.text = totalTransferencia.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
        TotalCheque.text = totalCheque.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
        TotalCtaCorriente.text = totalCtaCte.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));

    }

    public decimal SumarMontos(List<RetiroResultViewModel> retiros)
    {
        // An empty list returns 0.
        decimal total = 0;

        foreach(RetiroResultViewModel r in retiros)
        {
            total += r.Monto;
            
        }

        return total;

    }



  
}
