/*
 * Lists sales documents in pages of rows, with their type shown as text. The Solicitar methods
 * raise the loading screen and ask ApiController for the current branch's documents of given type
 * ids. ActualizarListaDocumentos then takes DataManager.Instance.documentos and lists them.
 * Paging, row colouring and filtering work as a rebuild-and-redraw cycle around one Paginacion
 * object. The nested TipoDocumentoParser turns a type id into its display name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DocumentosHandler : MonoBehaviour
{
    [SerializeField]
    private TMP_Text TituloText;
    public GameEventSO OnCargaScreen;

    public Color oddColor;
    public Color evenColor;

    [Header("Paginacion Voucher")]
    [Space]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;
    [SerializeField] int elementosPorPagina = 50;
    private Paginacion paginacion;

    public FilaDocumento filaDocumento;
    public Transform ColumnTransform;

    /// <summary>
    /// Points to the DataManager list itself or to a filtered copy.
    /// </summary>
    private List<Documento> documentosActuales = new List<Documento>();
    private Documento documentoConsultado = new Documento();

    [Header("Inputs Busqueda")]
    [Space]
    public TMP_InputField searchNombre;
    public TMP_InputField searchNDocumento;
    public TMP_InputField searchNRut;
    public TMP_InputField searchCodInterno;

    /// <summary>
    /// Paired with OnDisable so the paging buttons hold each listener at most once.
    /// </summary>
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

    public void SolicitarDocumentosBoletaYFacturas()
    {
        OnCargaScreen.Raise();
        // Ids 1 and 2, named Factura and Boleta by TipoDocumentoParser.
        ApiController.Instance.ObtenerDocumentosPorTipos(DataManager.Instance.sucursalActual.id, new List<int> { 1, 2 });
    }
    public void SolicitarDocumentosBoletaYFacturasAnulados()
    {
        OnCargaScreen.Raise();
        // Id 17, named "Anulado" by TipoDocumentoParser.
        ApiController.Instance.ObtenerDocumentosPorTipos(DataManager.Instance.sucursalActual.id, new List<int> { 17 });
    }

    public void SolicitarVouchersAnulados()
    {
        OnCargaScreen.Raise();
        // Id 16, named "Voucher Anulado" by TipoDocumentoParser.
        ApiController.Instance.ObtenerDocumentosPorTipos(DataManager.Instance.sucursalActual.id, new List<int> { 16 });
    }

    public void SolicitarDocumentos()
    {
        OnCargaScreen.Raise();
        // Sends the same request as SolicitarDocumentosBoletaYFacturas.
        ApiController.Instance.ObtenerDocumentosPorTipos(DataManager.Instance.sucursalActual.id, new List<int> { 1, 2 });
    }

    public void ActualizarListaDocumentos()
    {
        documentosActuales = DataManager.Instance.documentos;
        ListarDocumentos();
    }

    public void ListarDocumentos()
    {
        LimpiarLista();
        // On an empty list the previous paging object and labels stay in place, since the early
        // return skips InicializarPaginacion.
        if (documentosActuales.Count == 0)
        {
            TituloText.text = "0 Documentos encontrados.";
            return;
        }
        InicializarPaginacion(documentosActuales.Count);
        ActualizarPagina();
    }

    public void ActualizarPagina()
    {
        LimpiarLista();

        if (documentosActuales.Count == 0)
        {
            TituloText.text = "0 Documentos encontradas.";
            return;
        }

        TituloText.text = ".";
        // Depends on paginacion having been built by an earlier non-empty ListarDocumentos call.
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        int indiceInicio = paginacion.ObtenerIndiceInicio();
        int indiceFinal = paginacion.ObtenerIndiceFinal();

        Debug.Log("Listar Documentos");
        for (int i = indiceInicio; i < indiceFinal; i++)
        {
            var r = documentosActuales[i];

            var vouchericon = Instantiate(filaDocumento, ColumnTransform);
            int pos = i + 1;

            PopularDatosVoucher(pos, vouchericon, r);

            // Alternation follows the document's index in the whole list, so index 0 is drawn with
            // evenColor.
            if (i % 2 == 0)
            {
                vouchericon.Background.color = evenColor;
            }
            else
            {
                vouchericon.Background.color = oddColor;
            }

        }
        ActualizarTextoPaginacion();
    }

    private void PopularDatosVoucher(int pos, FilaDocumento f, Documento o)
    {

        // Both FechaEmision and Id are read with Value, so a null in either throws.
        DateTime fecha = o.FechaEmision.Value;

        f.Numero.text = o.NumeroDocumento.ToString();
        // Unknown ids show as "Desconocido".
        f.Tipo.text = TipoDocumentoParser.ObtenerNombreTipoDocumento(o.IdTipoDocumento);
        f.Fecha.text = fecha.ToString("dd-MM-yyyy HH:mm");
        f.RutCliente.text = o.RutReceptor;
        f.NombreCliente.text = o.NombreReceptor;
        f.Vendedor.text = o.NombreVendedor;
        // N0 with es-ES gives no decimals and dot grouping, so 12500 reads "12.500".
        f.Total.text = o.Total.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.SetId(o.Id.Value);
    }

    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    public void LimpiarLista()
    {
        // Keeps the first child. The rest are destroyed at the end of the frame, so childCount
        // does not shrink while the loop runs.
        if (ColumnTransform.childCount > 1)
        {
            for (int i = 1; i < ColumnTransform.childCount; i++)
            {
                Destroy(ColumnTransform.GetChild(i).gameObject);
            }
        }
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
        // Each listing replaces the paging state with one built from the new total.
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();

    }

    #region Clase Anidada
    /// <summary>
    /// Ids 9 to 12 and any id above 17 or below 1 fall through to the default name.
    /// </summary>
    public static class TipoDocumentoParser
    {
        public static string ObtenerNombreTipoDocumento(int idTipoDocumento)
        {
            switch (idTipoDocumento)
            {
                case 1:
                    return "Factura";
                case 2:
                    return "Boleta";
                case 3:
                    return "Guía de despacho";
                case 4:
                    return "Cotización";
                case 5:
                    return "Voucher - Venta de Sala";
                case 6:
                    return "Comprobante de pago";
                case 7:
                    return "Factura de Compra Guardada";
                case 8:
                    return "Factura de Compra Ingresada";
                case 13:
                    return "Voucher - Orden de trabajo";
                case 14:
                    return "Nota de Credito";
                case 15:
                    return "Reserva de Stock";
                case 16:
                    return "Voucher Anulado";
                case 17:
                    return "Anulado";
                default:
                    return "Desconocido";
            }
        }

    }
    #endregion


    public void AplicarFiltrosVoucher()
    {
        string filtroNombre = searchNombre.text.Trim().ToLower();
        string filtroNDocumento = searchNDocumento.text.Trim();
        string filtroNRut = searchNRut.text.Trim().ToLower();
        string filtroCodInterno = searchCodInterno.text.Trim().ToLower();

        // Every filter is reapplied to the full DataManager list, and an empty field places no
        // limit.
        var documentosFiltrados = DataManager.Instance.documentos
       .Where(doc =>
           (string.IsNullOrEmpty(filtroNombre) ||
               (!string.IsNullOrEmpty(doc.NombreEmisor) && doc.NombreEmisor.ToLower().Contains(filtroNombre)) ||
               (!string.IsNullOrEmpty(doc.NombreReceptor) && doc.NombreReceptor.ToLower().Contains(filtroNombre))
           ) &&
           (string.IsNullOrEmpty(filtroNDocumento) || doc.NumeroDocumento.ToString().Contains(filtroNDocumento)) &&
           (string.IsNullOrEmpty(filtroNRut) ||
               (!string.IsNullOrEmpty(doc.RutEmisor) && doc.RutEmisor.ToLower().Contains(filtroNRut)) ||
               (!string.IsNullOrEmpty(doc.RutReceptor) && doc.RutReceptor.ToLower().Contains(filtroNRut))
           ) &&
           (string.IsNullOrEmpty(filtroCodInterno) ||
               (doc.ListaItem.Items != null && doc.ListaItem.Items.Any(i =>
                   !string.IsNullOrEmpty(i.CodigoInterno) && i.CodigoInterno.ToLower().Contains(filtroCodInterno)
               ))
           )
       )
       .ToList();

        documentosActuales = documentosFiltrados;
        ListarDocumentos();
    }
    public void LimpiarFiltrosVoucher()
    {
        // Vaciar inputs
        searchNombre.text = "";
        searchNDocumento.text = "";
        searchNRut.text = "";
        // The internal-code field is cleared too, so no filter survives the reset.
        searchCodInterno.text = "";

        // Restaurar lista original
        documentosActuales = DataManager.Instance.documentos;

        // Recrear paginación con toda la lista y mostrar
        ListarDocumentos();
    }
}
