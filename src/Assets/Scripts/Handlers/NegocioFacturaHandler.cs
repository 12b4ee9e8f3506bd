/*
 * Builds a paginated Unity price-loading screen where each product row takes freight,
 * legal-charge, credit, variation and margin inputs and ends with a final price sent through
 * ApiController. The product list comes either from the invoice in DataManager.documentoConsultado
 * or from DataManager.productosFiltradosIds. Whichever request method ran last sets
 * negociosDesdeFactura, which NegociosRecibidos reads after the last deals are fetched. Only the
 * current page exists as row objects. Typed values from other pages live in cacheFilas, keyed by
 * product id, and ValidadCargaNegocio merges both sources before CargarPreciosDeFacturaDeCompra
 * submits them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Logica.Negocio;
using Microsoft.Win32;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NegocioFacturaHandler : MonoBehaviour
{
    [Header("Porcentajes")] [Space] public TMP_InputField flete_porcentaje_Input;
    public TMP_InputField credito_porcentaje_Input;
    public TMP_InputField leyRep_porcentaje_Input;
    public TMP_InputField margen_porcentaje_Input;
    public TMP_InputField variacion_porcentaje_Input;
    [Header("Valores")] [Space] [SerializeField]
    private Campo Flete_field;
    [SerializeField] private Campo LeyRep_field;

    [SerializeField] private TMP_Text Titulo_Text;
    [SerializeField] private TMP_Text Output_Text;
    [SerializeField] private TMP_Text NumeroDocumento_Text;
    [SerializeField] private TMP_Text EmisorDocumento_Text;
    [SerializeField] private GameObject FacturaPanel;

    public FilaNegocioFactura filaNegocio;
    /// <summary>
    /// Rows instantiated for the current page only. The list is rebuilt on every page change, so it
    /// never holds rows from other pages.
    /// </summary>
    private List<FilaNegocioFactura> FilasUI = new();

    [Header("Paginacion Servicios")] [Space] [SerializeField]
    private TMP_Text paginaActualText;

    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;
    /// <summary>
    /// Created by InicializarPaginacion. ActualizarPagina, SiguientePagina and PaginaAnterior all
    /// dereference it, so they need that call first.
    /// </summary>
    private Paginacion paginacion;
    [SerializeField] private int elementosPorPagina = 50;
    /// <summary>
    /// Every item being priced across all pages, not just the visible one; pagination indexes into
    /// this list.
    /// </summary>
    private List<Item> itemsEnFactura = new();
    /// <summary>
    /// Rebuilt from scratch on each ValidadCargaNegocio call and then sent as the upload payload.
    /// </summary>
    private List<NegocioFacturaCargaViewModel> CargaDePrecios = new();
    public Transform ItemsTransform;
    private NegociosPorSucursalYProductosViewModel NegociosAConsultar = new(); 

    /// <summary>
    /// True when the items come from the invoice and false when they come from the filtered product
    /// ids; it picks the branch taken in NegociosRecibidos.
    /// </summary>
    private bool negociosDesdeFactura = true;


    [Header("Eventos")] [Space]
    public GameEventStringSO Modal;

    /// <summary>
    /// Built by ValidadCargaNegocio and shown through Modal when validation fails.
    /// </summary>
    private String warning;
    public GameEventSO OffCargaScreen;
    public GameEventSO OnCargaScreen;

    public Color oddColor;
    public Color evenColor;

    private void OnEnable()
    {
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
    }

    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
        // Clearing the cache here means values typed on other pages are lost once the component is
        // disabled.
        cacheFilas.Clear();
        FilasUI.Clear();
        LimpiarLista(ItemsTransform);
    }

    public void PopulateItemList()
    {
        // Replaces the working list with the consulted document's items. If the list is empty,
        // only an error is logged and no request or panel change happens.
        itemsEnFactura = DataManager.Instance.documentoConsultado.ListaItem.Items;
        NumeroDocumento_Text.text = DataManager.Instance.documentoConsultado.NumeroDocumento.ToString();
        EmisorDocumento_Text.text = DataManager.Instance.documentoConsultado.NombreEmisor.ToString();
        CargaDePrecios = new List<NegocioFacturaCargaViewModel>();

        if (itemsEnFactura.Count > 0)
        {
            SolicitarNegocios();
        }
        else
        {
            Debug.LogError("sin items para mostrar");
           
        }
    }


    /// <summary>
    /// Codigo.Value throws if an item has no Codigo, so every invoice item needs one before this
    /// request is built.
    /// </summary>
    public void SolicitarNegocios()
    {
       
        Titulo_Text.text = "Cargar precio para items en factura";
        
        FacturaPanel.SetActive(true);
        negociosDesdeFactura = true;
        NegociosAConsultar.IdSucursal = DataManager.Instance.sucursalActual.id;
        // Cleared first so ids from an earlier request never leak into this one, since
        // NegociosAConsultar is reused.
        NegociosAConsultar.IdProductos.Clear();
        foreach (var i in itemsEnFactura)
        {
            NegociosAConsultar.IdProductos.Add(i.Codigo.Value);
        }
      
        ApiController.Instance.ObtenerUltimosNegocios(NegociosAConsultar);
    }
    
    /// <summary>
    /// Unlike the invoice path, this clears the cache and shows the loading screen. On the
    /// empty-list exit it hides the loading screen again itself.
    /// </summary>
    public void SolicitarNegociosConProductosFiltrados()
    {
        OnCargaScreen.Raise();
        cacheFilas.Clear();
        Titulo_Text.text = "Cargar precio para Productos seleccionados";
      
        FacturaPanel.SetActive(false);
        negociosDesdeFactura = false;
        
        
        // 1. Validar si la lista de IDs de productos filtrados es nula o está vacía
        if (DataManager.Instance.productosFiltradosIds == null || DataManager.Instance.productosFiltradosIds.Count == 0)
        {
            Modal.Raise("No hay productos filtrados disponibles para solicitar negocios.");
            OffCargaScreen.Raise();
            return;
        }

        // 2. Inicializar el DTO para la consulta a la API
        NegociosAConsultar.IdSucursal = DataManager.Instance.sucursalActual.id;
        
        // Limpiar los IDs de productos antes de agregar los nuevos
        NegociosAConsultar.IdProductos.Clear();
        
        // 3. Iterar sobre la lista de IDs filtrados y añadirlos al DTO
        foreach (var idProducto in DataManager.Instance.productosFiltradosIds)
        {
            NegociosAConsultar.IdProductos.Add(idProducto);
        }

        // 4. Realizar la solicitud a la API
        ApiController.Instance.ObtenerUltimosNegocios(NegociosAConsultar);

        
 }

    /// <summary>
    /// Both branches rebuild pagination from page 1. The filtered branch first synthesizes Item
    /// objects from the ids, because there is no invoice to read them from.
    /// </summary>
    public void NegociosRecibidos()
    {
        if (negociosDesdeFactura)
        {
            InicializarPaginacion(itemsEnFactura.Count);
            ActualizarPagina();
        }
        else
        {
            itemsEnFactura =
                DataManager.Instance.productosFiltradosIds.Select(id => CrearItemDesdeProductoId(id)).ToList();
            InicializarPaginacion(itemsEnFactura.Count);
            ActualizarPagina();
        }
        
    }

    /// <summary>
    /// Save-then-rebuild: current rows are written to cacheFilas before they are destroyed, so
    /// switching pages keeps what the user typed. On the first call FilasUI is empty and nothing is
    /// cached.
    /// </summary>
    public void ActualizarPagina()
    {
        // Guardar datos ingresados en cache
        foreach (var f in FilasUI)
        {
            // Percentages are stored as float and amounts as decimal, matching DatosFilaCache.
            // Margin is parsed with the es-CL culture, and a value that will not parse is stored
            // as 0.
            var datos = new DatosFilaCache
            {
                Flete = f.GetFletePorcentaje(),
                FleteValor = f.GetFleteValor(),
                LeyRep = f.GetLeyRepPorcentaje(),
                LeyRepValor = f.GetLeyRepValor(),
                Credito = f.GetCreditoPorcentaje(),
                Variacion = f.GetVariacionPorcentaje(),
                Margen = float.TryParse(f.margen_Input.text, NumberStyles.Any, new CultureInfo("es-CL"), out var m) ? m : 0f,
                PrecioFinal = f.GetPrecioFinal(),
                Iva = f.GetIVA(),
                Neto = f.GetNeto(),
                PrecioUnitario = f.GetPrecioUnitario(),
                CostoTotal = f.GetCostoTotal(),
                Sugerido = f.sugerido_Input != null
                    ? decimal.Parse(f.sugerido_Input.text.Replace(".", "").Replace(",", ""))
                    : 0
            };
    
            // Keyed by product id, so two items sharing a Codigo share one cache entry and the
            // later row overwrites the earlier.
            cacheFilas[f.idProducto] = datos;
        }
        
        LimpiarLista(ItemsTransform);
        FilasUI.Clear();

        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        // The end index is clamped to the item count. If ObtenerIndiceFinal returned 150 for 120
        // items, the loop would stop at index 119 on the last page.
        for (int i = paginacion.ObtenerIndiceInicio(); i < Mathf.Min(paginacion.ObtenerIndiceFinal(), itemsEnFactura.Count); i++)
        {
            Item item = itemsEnFactura[i];
            int productoId = item.Codigo.Value;

            FilaNegocioFactura filaActual = Instantiate(filaNegocio, ItemsTransform);
            // Row numbers are 1-based and continuous across pages: the first row on page 2 with 50
            // per page shows 51.
            int index = i + 1;
            PopularDatosItem(filaActual, item, index);

            // This runs after PopularDatosItem, so cached user input overrides the values loaded
            // from the last deal.
            if (cacheFilas.TryGetValue(productoId, out var datos))
            {
                filaActual.SetFletePorcentaje((decimal)datos.Flete);
                filaActual.SetFleteValor(datos.FleteValor);
                filaActual.SetLeyRepPorcentaje((decimal)datos.LeyRep);
                filaActual.SetLeyRepValor(datos.LeyRepValor);
                filaActual.SetCreditoPorcentaje((decimal)datos.Credito);
                filaActual.SetVariacionPorcentaje((decimal)datos.Variacion);
                filaActual.precioFinal_Input.text = datos.PrecioFinal.ToString("N0", new CultureInfo("es-CL"));
                // The text is set first and then passed to updatePrecioFinal, so the row's own
                // recalculation runs from the restored value. Margin follows the same pattern
                // below.
                filaActual.updatePrecioFinal(filaActual.precioFinal_Input.text);
                filaActual.margen_Input.text = datos.Margen.ToString("N1", new CultureInfo("es-CL"));
                filaActual.updateMargen(filaActual.margen_Input.text);
                filaActual.PrecioUnitario_Input.text = datos.PrecioUnitario.ToString("N0", new CultureInfo("es-CL"));
                filaActual.CostoTotal_Input.text = datos.CostoTotal.ToString("N0", new CultureInfo("es-CL"));
                filaActual.sugerido_Input.text =  datos.Sugerido.ToString("N0", new CultureInfo("es-CL"));
            }
            filaActual.Handler = this;
            // Handler is assigned before AgregarNavegacion, and the row is added to FilasUI so the
            // bulk-apply methods and validation can reach it.
            filaActual.AgregarNavegacion();
            FilasUI.Add(filaActual);
        }

        ActualizarTextoPaginacion();
    }
    /// <summary>
    /// Child 0 is always kept, and only children from index 1 onward are destroyed. Unity's Destroy
    /// is deferred to the end of the frame, so childCount does not shrink while the loop runs.
    /// </summary>
    public void LimpiarLista(Transform content)
    {
        if (content.childCount > 1)
        {
            for (int i = 1; i < content.childCount; i++)
            {
                Destroy(content.GetChild(i).gameObject);
            }
        }
    }
    
    /// <summary>
    /// Fills a fresh row from the item, then from the first entry in negociosConsultados with the
    /// same product id. Without such a deal every percentage and value is zero and the margin is
    /// "0,0". AutoCalcularValor runs last, so derived fields use all values set above.
    /// </summary>
    private void PopularDatosItem(FilaNegocioFactura f, Item i, int index)
    {
        int id = i.Codigo.Value;
        f.SetId(id);
        f.idProducto = id;
        f.Number_Text.text = index.ToString();
        f.SetCodigoInterno(i.CodigoInterno);
        f.SetDescripcion(i.Descripcion);
        f.SetPrecioUnitario(i.PrecioUnitario);

        var negocio = DataManager.Instance.negociosConsultados.FirstOrDefault(n => n.IdProducto == id);
        if (negocio != null)
        {
            f.SetFletePorcentaje((decimal)negocio.FletePorcentaje.GetValueOrDefault());
            f.SetFleteValor(negocio.Flete);
            f.SetLeyRepPorcentaje((decimal)negocio.LeyRepPorcentaje.GetValueOrDefault());
            f.SetLeyRepValor(negocio.LeyRep);
            f.SetCreditoPorcentaje((decimal)negocio.CreditoPorcentaje.GetValueOrDefault());
            f.SetVariacionPorcentaje((decimal)negocio.VariacionPorcentaje.GetValueOrDefault());
            f.margen_Input.text = negocio.Margen.GetValueOrDefault().ToString("N1", new CultureInfo("es-CL"));
            f.updateMargen(f.margen_Input.text);

        }
        else
        {
            f.SetFletePorcentaje(0);
            f.SetFleteValor(0);
            f.SetLeyRepPorcentaje(0);
            f.SetLeyRepValor(0);
            f.SetCreditoPorcentaje(0);
            f.SetVariacionPorcentaje(0);
            f.margen_Input.text = "0,0";
            f.updateMargen("0,0");
        }

        // Shows the previous final price and the previous net invoice cost from DataManager next
        // to the new inputs for comparison.
        f.MostrarPrecioFinalActual(DataManager.Instance.ObtenerPrecioFinal(id));
        f.MostrarPrecioUnitarioAnterior(DataManager.Instance.ObtenerCostoFacturaNeto(id));
        f.AutoCalcularValor();
    }

    public void InicializarPaginacion(int total)
    {
        // Always restarts at page 1 with the configured elementosPorPagina (50 by default).
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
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


    /// <summary>
    /// Only the rows of the visible page change; other pages keep their cached values. The
    /// percentage and the fixed value are parsed independently with the current culture, and either
    /// one is skipped if its text will not parse.
    /// </summary>
    public void ApplyFleteToAll()
    {
        float Flete_porcentaje;
        if (float.TryParse(flete_porcentaje_Input.text,
                System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.CurrentCulture,
                out Flete_porcentaje))
        {
            foreach (FilaNegocioFactura f in FilasUI)
            {
                f.SetFletePorcentaje((decimal)Flete_porcentaje);
            }
        }

        float fleteValor;
        if (float.TryParse(Flete_field.GetValue(), System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.CurrentCulture,
                out fleteValor))
        {
            foreach (FilaNegocioFactura f in FilasUI)
            {
                f.SetFleteValor((decimal)fleteValor);
            }
        }
    }

    /// <summary>
    /// Same pattern as ApplyFleteToAll, applied to the LeyRep percentage and value on the visible
    /// page's rows only.
    /// </summary>
    public void ApplyLeyRepToAll()
    {
        float LeyRep_porcentaje;
        if (float.TryParse(leyRep_porcentaje_Input.text, System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.CurrentCulture,
                out LeyRep_porcentaje))
        {
            foreach (FilaNegocioFactura f in FilasUI)
            {
                f.SetLeyRepPorcentaje((decimal)LeyRep_porcentaje);
            }
        }

        float LeyRepValor;
        if (float.TryParse(LeyRep_field.GetValue(), System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.CurrentCulture,
                out LeyRepValor))
        {
            foreach (FilaNegocioFactura f in FilasUI)
            {
                f.SetLeyRepValor((decimal)LeyRepValor);
            }
        }
    }

    /// <summary>
    /// Sets the credit percentage on the visible rows; input that does not parse leaves every row
    /// untouched.
    /// </summary>
    public void ApplyCreditoToAll()
    {
        float Credito;
        if (float.TryParse(credito_porcentaje_Input.text, System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.CurrentCulture,
                out Credito))
        {
            foreach (FilaNegocioFactura f in FilasUI)
            {
                f.SetCreditoPorcentaje((decimal)Credito);
            }
        }
    }

    /// <summary>
    /// Writes the margin as es-CL text with two decimals and calls AutoCalcularValor, so each row
    /// recalculates from the new margin.
    /// </summary>
    public void ApplyMargenToAll()
    {
        float margen;
        if (float.TryParse(margen_porcentaje_Input.text, System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.CurrentCulture,
                out margen))
        {
            foreach (FilaNegocioFactura f in FilasUI)
            {
                f.margen_Input.text = margen.ToString("N2", new CultureInfo("es-CL"));
                f.AutoCalcularValor();
            }
        }
    }

    /// <summary>
    /// Delegates to each visible row; items on other pages are not affected.
    /// </summary>
    public void CargarSugeridoComoPrecioFinalEnTodos()
    {
        foreach (FilaNegocioFactura f in FilasUI)
        {
            f.CargarSugeridoComoPrecioFinal();
        }
    }


    /// <summary>
    /// Sets the variation percentage on the visible rows when the input parses with the current
    /// culture.
    /// </summary>
    public void ApplyVariacionToAll()
    {
        float variacion_porcentaje;
        if (float.TryParse(variacion_porcentaje_Input.text, System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.CurrentCulture,
                out variacion_porcentaje))
        {
            foreach (FilaNegocioFactura f in FilasUI)
            {
                f.SetVariacionPorcentaje((decimal)variacion_porcentaje);
            }
        }
    }

    /// <summary>
    /// Same removal as LimpiarLista, fixed to ItemsTransform and likewise keeping child 0.
    /// </summary>
    public void LimpiarListaItems()
    {
        if (ItemsTransform.childCount > 1)
        {
            for (int i = 1; i < ItemsTransform.childCount; i++)
            {
                Destroy(ItemsTransform.GetChild(i).gameObject);
            }
        }
    }
    
    
    /// <summary>
    /// On failure the warning's trailing spaces and dots are trimmed and one period is added. For
    /// example "... no puede ser 0. " becomes "... no puede ser 0." before the modal shows it, and
    /// the loading screen is hidden.
    /// </summary>
    public void CargarPreciosDeFacturaDeCompra()
    {
        
        
        if (ValidadCargaNegocio())
        {
            ApiController.Instance.CargarNegocioFactura(CargaDePrecios);
        }
        else
        {
            warning = warning.TrimEnd(' ', '.') + ".";
            Modal.Raise(warning);
            OffCargaScreen.Raise();
            

        }
    }
    /// <summary>
    /// Stops at the first failing product, so the warning names only one problem. A zero final
    /// price is checked before final price below total cost, and either one returns false with
    /// CargaDePrecios left partly filled.
    /// </summary>
    public Boolean ValidadCargaNegocio()
    {
        Boolean control = true;
        warning = "Revisar los siguientes valores : ";
        CargaDePrecios.Clear();
        foreach (FilaNegocioFactura f in FilasUI)
        {
            NegocioFacturaCargaViewModel c = new NegocioFacturaCargaViewModel();

            c.IdProducto = f.idProducto;
            c.IdSucursal = DataManager.Instance.sucursalActual.id;
            c.Flete = f.GetFleteValor();
            c.FletePorcentaje = f.GetFletePorcentaje();
            c.LeyRep = f.GetLeyRepValor();
            c.LeyRepPorcentaje = f.GetLeyRepPorcentaje();
            c.CreditoPorcentaje = f.GetCreditoPorcentaje();
            c.CostoFacturaNeto = f.GetPrecioUnitario();
            c.CostoTotal = f.GetCostoTotal();
            c.VariacionPorcentaje = f.GetVariacionPorcentaje();
            if(f.GetPrecioFinal() == 0)
            {
               warning = warning + " el precio de " + f.codigoInterno + " no puede ser 0. ";
               control = false;
               return control;
            }

            if (f.GetPrecioFinal() < f.GetCostoTotal())
            {
                warning = warning + " el precio final de " + f.codigoInterno + " no puede ser menor a su costo total. ";
                control = false;
                return control;
            }

            c.PrecioFinal = f.GetPrecioFinal();
            c.Iva = f.GetIVA();
            c.Neto = f.GetNeto();
            CargaDePrecios.Add(c);
        }

        // Los items de las otras páginas, con lo guardado en cache al cambiar de página
        foreach (Item item in itemsEnFactura.Where(i => FilasUI.All(f => f.idProducto != i.Codigo.Value)))
        {
            if (!cacheFilas.TryGetValue(item.Codigo.Value, out var datos) || datos.PrecioFinal == 0)
            {
                warning = warning + " el precio de " + item.CodigoInterno + " no puede ser 0. ";
                return false;
            }

            if (datos.PrecioFinal < datos.CostoTotal)
            {
                warning = warning + " el precio final de " + item.CodigoInterno + " no puede ser menor a su costo total. ";
                return false;
            }

            CargaDePrecios.Add(new NegocioFacturaCargaViewModel
            {
                IdProducto = item.Codigo.Value, IdSucursal = DataManager.Instance.sucursalActual.id,
                Flete = datos.FleteValor, FletePorcentaje = datos.Flete, LeyRep = datos.LeyRepValor,
                LeyRepPorcentaje = datos.LeyRep, CreditoPorcentaje = datos.Credito, CostoFacturaNeto = datos.PrecioUnitario,
                CostoTotal = datos.CostoTotal, VariacionPorcentaje = datos.Variacion, PrecioFinal = datos.PrecioFinal,
                Iva = datos.Iva, Neto = datos.Neto
            });
        }

        return control;
    }

    /// <summary>
    /// Fallbacks keep a row usable when DataManager lacks data: a missing code becomes "Producto
    /// &lt;id&gt;", a missing description becomes "Sin descripción", and a missing net cost becomes
    /// 0.
    /// </summary>
    private Item CrearItemDesdeProductoId(int idProducto)
    {
        string codigoInterno = DataManager.Instance.ObtenerCodigoInternoProductoPorId(idProducto) ??
                               $"Producto {idProducto}";
        string descripcion = DataManager.Instance.ObtenerDescripcionFacturaProductoPorId(idProducto) ??
                             "Sin descripción";
        decimal precioUnitario =
            DataManager.Instance.ObtenerCostoFacturaNeto(idProducto).GetValueOrDefault(0);

        return new Item
        {
            Codigo = idProducto,
            CodigoInterno = codigoInterno,
            Descripcion = descripcion,
            PrecioUnitario = precioUnitario
        };
    }
    
    /// <summary>
    /// Snapshot of one row's inputs and results, written on page change and read back both when
    /// restoring a row and when validating items off-screen.
    /// </summary>
    private class DatosFilaCache
    {
        public float Flete;
        public decimal FleteValor;
        public float LeyRep;
        public decimal LeyRepValor;
        public float Credito;
        public float Variacion;
        public float Margen;
        public decimal PrecioFinal;
        public decimal Iva;
        public decimal Neto;
        public decimal PrecioUnitario;
        public decimal CostoTotal;
        public decimal Sugerido;

    }
    private Dictionary<int, DatosFilaCache> cacheFilas = new();

    public TabNavigation navigation;

}
